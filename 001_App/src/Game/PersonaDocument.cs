/*
 * Holds one generated document of a persona: a value per field name, each tagged with the faker
 * kind that produced it, plus the set of field names the player has marked as found invalid. A
 * field is invalid when its kind counts as fake under GameFakerValueKinds.IsFake. The reward is
 * the sum of the Award of every marked field that has a stored value and is known to the document
 * type.
 */
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.BehaviourX.Table;
using App.DataTypes.Story;
using Common.Ext;
using Common.Unity.Ext;
using Game;
using UnityEngine;

namespace App.Game
{
    public class PersonaDocumentValue
    {
        public readonly object Value;
        public readonly GameFakerValueKind ValueKind;

        /// <summary>
        /// Defaults to the ORIGINAL kind, so a value built without a kind counts as valid.
        /// </summary>
        public PersonaDocumentValue(object value = null, GameFakerValueKind valueKind = GameFakerValueKind.ORIGINAL)
        {
            Value = value;
            ValueKind = valueKind;
        }
    }

    public class PersonaDocumentRequest
    {
        public StoryDocument Type;
        public string Name;
    }

    public class PersonaDocument
    {
        public readonly PersonaResult Persona;
        public readonly StoryDocument Type;
        public TableItem View;
        public TableItem ViewSmall;

        /// <summary>
        /// Counts stored fields whose value kind is fake; fields never set are not counted.
        /// </summary>
        public int InvalidCount => values.Keys.Count(IsInvalid);
        public int FoundInvalidCount => foundInvalids.Count;

        private readonly Dictionary<string, PersonaDocumentValue> values = 
            new Dictionary<string, PersonaDocumentValue>();

        private readonly ISet<string> foundInvalids = new HashSet<string>();

        public PersonaDocument(StoryDocument type, PersonaResult persona)
        {
            Type = type;
            Persona = persona;
        }

        /// <summary>
        /// Marked fields are rewarded whether or not their value is actually fake, and marks for
        /// names without a stored value or unknown to Type add nothing.
        /// </summary>
        public GameResources CalculateReward()
        {
            GameResources result = new GameResources {AutoFix = false};
            GetTypedFields()
                .Where(it => IsFoundInvalid(it.name))
                .ForEach(field =>
                {
                    result.Inc(field.Award);
                });
            return result;
        }

        public void Clear()
        {
            values.Clear();
        }

        public bool IsFoundInvalid(string field)
        {
            return foundInvalids.Contains(field);
        }

        /// <summary>
        /// Returns true only when the set changed, so marking a field twice or unmarking an
        /// unmarked one returns false.
        /// </summary>
        public bool SetFoundInvalid(string field, bool found)
        {
            if (found)
            {
                return foundInvalids.Add(field);
            }
            else
            {
                return foundInvalids.Remove(field);
            }
        }

        /// <summary>
        /// Names that Type.GetField cannot resolve are left out, so this list can be shorter than
        /// GetFields.
        /// </summary>
        public List<StoryDocumentField> GetTypedFields()
        {
            return values.Keys
                .Select(it => Type.GetField(it))
                .Where(it => it != null)
                .ToList();
        }

        public List<string> GetFields()
        {
            return values.Keys.ToList();
        }

        public void SetValue(string name, PersonaDocumentValue value)
        {
            values[name] = value;
        }

        public PersonaDocumentValue GetValue(string name)
        {
            if (values.TryGetValue(name, out PersonaDocumentValue localValue))
            {
                return localValue;
            }
            // A missing field reads as an ORIGINAL null value rather than failing, which also
            // keeps it valid.
            return new PersonaDocumentValue(null, GameFakerValueKind.ORIGINAL);
        }

        public bool HasValue(string name)
        {
            return values.ContainsKey(name);
        }

        public bool IsAnyInvalid()
        {
            return values.Values.Any(value => GameFakerValueKinds.IsFake(value.ValueKind));
        }

        public bool IsInvalid(string name)
        {
            if (values.TryGetValue(name, out PersonaDocumentValue localValue) && 
                GameFakerValueKinds.IsFake(localValue.ValueKind)
            )
            {
                return true;
            }

            return false;
        }

        public bool IsInvalid(StoryDocumentField field)
        {
            return IsInvalid(field.name);
        }
    }
}
