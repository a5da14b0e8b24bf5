/*
 * Holds a set of body part variants as an editor-created asset, together with placement and
 * sorting settings and a list of key–value options. Every option lookup goes through one private
 * filter that collects each entry whose key matches. The public getters differ only in how they
 * reduce that result: the first value, all values, or the first value parsed as an integer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DataTypes {
    [CreateAssetMenu(fileName = "Parts", menuName = "Alien Race/Body Parts", order = 31)]
    public class AlienRaceBodyParts : ScriptableObject {

        [SerializeField] private bool positionFactorEnabled = true;
        [SerializeField] [Range(0, 1)] private float positionFactorScale = 1;
        [SerializeField] [Range(0, 1)] private float positionFactorScaleY = 1;
        [SerializeField] private bool positionFactorYEnabled;
        [SerializeField] private bool customSortingOrderEnabled;
        [SerializeField] private int customSortingOrder;
        [SerializeField] private bool genderDependent;

        [SerializeField] private List<AlienRaceBodyOption> options = new List<AlienRaceBodyOption>();
        [SerializeField] private List<AlienRaceBodyPart> variants = new List<AlienRaceBodyPart>();

        public int Count => variants?.Count ?? 0;
        public List<AlienRaceBodyPart> Variants => variants;

        public bool PositionFactorEnabled => positionFactorEnabled;
        public float PositionFactorScale => positionFactorScale;

        public bool PositionFactorYEnabled => positionFactorYEnabled;
        public float PositionFactorScaleY => positionFactorScaleY;

        public bool CustomSortingOrderEnabled => customSortingOrderEnabled;
        public int CustomSortingOrder => customSortingOrder;

        public bool GenderDependent => genderDependent;

        /// <summary>
        /// Scans the whole option list in order with ordinal string equality. Duplicate keys are
        /// all kept, and their list order decides which one GetOption sees first.
        /// </summary>
        private AlienRaceBodyOption[] _GetOption(string key) {
            return options.FindAll(option => option.Key == key).ToArray();
        }

        public string GetOption(string key, string def = "") {
            var all = _GetOption(key);
            if (all == null || all.Length == 0) {
                return def;
            }

            return all[0].Value;
        }

        public string[] GetOptions(string key) {
            var all = _GetOption(key);
            if (all == null || all.Length == 0) {
                return Array.Empty<string>();
            }

            return all.Select(one => one.Value).ToArray();
        }

        /// <summary>
        /// Asks GetOption for null as the default, so a missing key and an unparsable value both
        /// fall back to def. For example, "12" gives 12, while "abc" or an absent key gives def.
        /// </summary>
        public int GetIntOption(string key, int def = 0) {
            var option = GetOption(key, null);
            if (option != null && int.TryParse(option, out var ret)) {
                return ret;
            }

            return def;
        }
    }
}
