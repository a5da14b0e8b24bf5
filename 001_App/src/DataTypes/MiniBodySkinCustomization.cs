/*
 * Holds per-race mini body data. One type is a skin customization rule that matches a result's
 * costume or head index against a list of options and carries output colors. The other is a named
 * animation state with a mutable frame time and frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using static App.DataTypes.AlienRace;
using UnityEngine;

namespace DataTypes {
    [Serializable]
    public class AlienRaceMiniBodySkinCustomization {
        [SerializeField] public AlienRaceMiniBodySkinCustomizationBasedType BasedType;
        [SerializeField] public int[] Options;
        [SerializeField] public List<UnityEngine.Color> Out = new List<UnityEngine.Color>();

        /// <summary>
        /// Returns false for a null or empty option list, or for any other based type. Otherwise it
        /// checks membership: for example, Options {2, 5} with COSTUME and costume 5 gives true,
        /// while costume 3 gives false.
        /// </summary>
        public bool IsFit(PersonaResultParams resultParams) {
            if (Options == null) return false;
            if (Options.Length == 0) return false;
            switch (BasedType) {
                case AlienRaceMiniBodySkinCustomizationBasedType.COSTUME:
                    return Options.Contains(resultParams.costume);
                case AlienRaceMiniBodySkinCustomizationBasedType.HEAD:
                    return Options.Contains(resultParams.head);
            }

            return false;
        }
    }

    [Serializable]
    public class AlienRaceMiniBodyCustomState {
        [SerializeField] private string name;
        [SerializeField] private float frameTime = 0.1f;
        [SerializeField] private Sprite[] frames = Array.Empty<Sprite>();

        public string Name {
            get => name;
            set => name = value;
        }

        public float FrameTime {
            get => frameTime;
            set => frameTime = value;
        }

        public Sprite[] Frames {
            get => frames;
            set => frames = value;
        }
    }
}
