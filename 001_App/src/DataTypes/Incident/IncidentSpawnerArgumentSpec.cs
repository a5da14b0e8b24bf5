/*
 * Describes one named incident argument, holding its candidate values in typed arrays, and turns a
 * single value into display text. GetValueFormatted tests the runtime type of the value in a fixed
 * order: resources, float, int, string array, bool, then null. Only floats and ints consult
 * Format, and only string arrays and other leftover values consult L18n. Any other value falls
 * back to localizing or evaluating its string form.
 */
using System;
using System.Linq;
using App.BehaviourX;
using App.Game.Context;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.DataTypes.Incident {
    /// <summary>
    /// Spec of the incident argument
    /// </summary>
    [Serializable]
    public class IncidentSpawnerArgumentSpec {
        public IncidentSpawnerArgumentKind Kind;
        public string Name;
        public string Title;
        public string Format;
        public bool L18n;
        public GameContext Context;

        public float[] ValueFloat;
        public bool[] ValueBool;
        public int[] ValueInt;
        public string[] ValueString;
        public string[][] ValueStrings;
        public GameResourceRanges ValueResources;

        public string GetValueFormatted(object value) {
            if (value is GameResources resources) {
                return RichTexts.Links(resources);
            }
            
            if (value is float floatValue) {
                switch (Format) {
                    case "percent":
                        // The cast truncates toward zero, so 0.25 gives "25%" and 0.259 also gives
                        // "25%".
                        return $"{(int) (floatValue * 100)}%";
                    case "percent_sign":
                        // Only values above 0.001 get a plus sign; negatives keep the minus from
                        // the number itself, so -0.1 gives "-10%" and 0.0005 gives "0%".
                        string signStr = floatValue > 0.001 ? "+" : "";
                        return $"{signStr}{(int) (floatValue * 100)}%";
                    default:
                        // Up to two decimals with trailing zeros dropped: 1.5 gives "1.5", 2.0
                        // gives "2" and 0.126 gives "0.13".
                        return $"{floatValue:0.##}";
                }
            }
            
            if (value is int intValue) {
                if (Format == "sign") {
                    // Zero gets no sign: 3 gives "+3", 0 gives "0" and -2 gives "-2".
                    return $"{(intValue > 0 ? "+" : "")}{intValue}";
                }
                return $"{value}";
            }

            if (value is string[] valueStrings) {
                if (L18n) {
                    return string.Join(", ", valueStrings.Select(s => L18N.T(s)));
                }
                return string.Join(", ", valueStrings);
            }

            if (value is bool boolValue) {
                if (!boolValue) {
                    return L18N.T("button.no");
                }
                
                return L18N.T("button.yes");
            }

            if (value is null) {
                return "";
            }

            // Leftover values such as plain strings or enums are localized as keys when L18n is
            // set, and otherwise passed to L18N.Expr.
            if (L18n) {
                return L18N.T(value.ToString());
            }

            return L18N.Expr(value.ToString());
        }
    }
}
