/*
 * Holds a race's persona construction settings, all serialized by Unity: a configuration
 * GameObject, face and body part specs, body pieces and mouth animations. Conf lazily resolves the
 * GameObject's IPersonaConstructorConfiguration through Dispatcher.Apply, adding
 * PersonaConstructorConfigurationAuto when none is attached, and caches the result. GetSpecMax and
 * GetSpec let callers count specs and map an index onto the enabled ones. Spec supplies the shared
 * Disabled flag they both check.
 */
using App.DataTypes.Generator;
using Common;
using Common.Unity;
using DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace App.DataTypes
{
    //
    // Alien race persona constructor specs
    //
    [Serializable]
    public class AlienRaceConstructor
    {
        //
        // Configuration GameObject
        //
        private IPersonaConstructorConfiguration conf;

        //
        // Configuration GameObject
        //
        [Space]
        public GameObject Configuration;

        // Access to scene configuration.
        public IPersonaConstructorConfiguration Conf
        {
            get
            {
                // Once resolved, the configuration is reused.
                if (conf != null)
                {
                    return conf;
                }

                // With no Configuration object nothing is cached, so an object assigned later is
                // resolved on the next read.
                if (Configuration == null)
                {
                    return null;
                }

                conf = Dispatcher.Apply(() => 
                    Configuration.GetComponent<IPersonaConstructorConfiguration>() ?? 
                    Configuration.gameObject.AddComponent<global::View.PersonaConstructorConfigurationAuto>()
                );
                return conf;
            }
        }

        //
        // Configuration: mini head
        //
        public AlienRaceMiniHead MiniHead;

        //
        // Configuration: head images, eyes, brows, ears, noses, mouths, hairs, hair facials
        //
        public AlienRaceFaces Faces;
        public AlienRaceEyes Eyes;
        public List<AlienRaceEyes> EyesExtra;
        public AlienRaceBodyParts Brows;
        public AlienRaceBodyParts Ears;
        public List<AlienRaceBodyParts> EarsExtra;
        public AlienRaceBodyParts Noses;
        public AlienRaceBodyParts Mouths;
        public AlienRaceBodyParts Hairs;
        public AlienRaceBodyParts HairFacials;

        //
        // Configuration: body images
        //
        public AlienRaceBody Body;
        public AlienRaceMiniBody MiniBody;
        public AlienRaceBodyPieces[] Pieces;

        //
        // Mouth animation types
        //
        public enum MouthAnimationTypeSpec
        {
            // "Sprites" animation type uses sprite swapping (value 0)
            SPRITE,

            // "Shift" animation type uses position changing (value 1)
            SHIFT,
            /// <summary>
            /// ANIMATION takes value 2 from its position in the enum.
            /// </summary>
            ANIMATION
        }

        //
        // Mouth animations
        //
        public List<MouthAnimationSpec> MouthAnimations = new List<MouthAnimationSpec>();

        /// <summary>
        /// Counts the enabled specs: 5 specs with 2 disabled give 3, and an empty list gives 0.
        /// </summary>
        public int GetSpecMax<T>(List<T> specs) where T : Spec
        {
            if (specs.Count == 0)
            {
                return 0;
            }

            var max = specs.Count;
            foreach (var spec in specs)
            {
                if (spec.Disabled)
                {
                    max--;
                }
            }

            return max;
        }
        
        /// <summary>
        /// Picks the enabled spec at index, wrapping indexes at or past the enabled count; index
        /// must be non-negative. With specs [A, B(disabled), C] and index 4, the candidates are [A,
        /// C], and 4 % 2 = 0 selects A.
        /// </summary>
        public T GetSpec<T>(List<T> specs, int index) where T : Spec
        {
            if (specs.Count == 0)
            {
                return null;
            }

            var candidates = specs.FindAll(spec1 => !spec1.Disabled).ToArray();
            if (candidates.Length == 0)
            {
                // With every spec disabled, the first spec is the fallback.
                return specs[0];
            }

            if (index >= candidates.Length)
            {
                // Candidates is non-empty here, so the modulo always has a divisor.
                index %= candidates.Length;
            }

            var spec = candidates[index];
            if (spec == null || spec.Disabled)
            {
                // try to find the next enabled
                for (int i = 0; i < specs.Count; i++)
                {
                    // Scans the full specs list starting after index, wrapping past the end, for
                    // at most specs.Count steps. It returns the first non-null enabled entry, or
                    // specs[0] if none is found.
                    if (index + i + 1 >= specs.Count)
                    {
                        spec = specs[(index + i + 1) % specs.Count];
                    }
                    else
                    {
                        spec = specs[index + i + 1];
                    }

                    if (spec == null || spec.Disabled)
                    {
                        continue;
                    }

                    return spec;
                }

                if (specs.Count > 0)
                {
                    return specs[0];
                }

                return null;
            }
            else
            {
                return spec;
            }
        }

        [Serializable]
        public class Spec
        {
            /// <summary>
            /// Private serialized field behind Uid, so Unity stores it while code goes through the
            /// property.
            /// </summary>
            [SerializeField] private string uid;
            public string Uid { get => uid; set => uid = value; }

            /// <summary>
            /// GetSpecMax and GetSpec skip disabled specs, except as GetSpec's fallback when every
            /// spec is disabled.
            /// </summary>
            public bool Disabled;
            public float Female = 0.5f;
            public bool Asymmetric;
            public float Funny = .5f;
        }

        [Serializable]
        public class MouthAnimationSpec : Spec
        {
            /// <summary>
            /// New entries start with a maximum shift of (0, 4) and a shift duration of 0.2; both
            /// stay editable in the inspector.
            /// </summary>
            [SerializeField] Vector2Int shiftOffsetMax = new Vector2Int(0, 4);
            [SerializeField] float shiftDuration = 0.2f;
            [SerializeField] MouthAnimationTypeSpec type;
            [SerializeField] Sprite[] sprites;
            public Sprite[] Sprites { get => sprites; set => sprites = value; }
            public MouthAnimationTypeSpec Type { get => type; set => type = value; }
            public Vector2Int ShiftOffsetMax { get => shiftOffsetMax; set => shiftOffsetMax = value; }
            public float ShiftDuration { get => shiftDuration; set => shiftDuration = value; }
        }
    }
}
