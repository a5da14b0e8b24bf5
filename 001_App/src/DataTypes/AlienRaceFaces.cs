/*
 * Lists the face variants for a race. Each face has a sprite, a bald flag and its own list of body
 * part variants, and the asset adds an optional custom sorting order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DataTypes {
    [System.Serializable]
    public class AlienRaceFace {
        [SerializeField] private Sprite sprite;
        /// <summary>
        /// Public as well as serialized, so it can be set directly; Bald returns the same value.
        /// </summary>
        [SerializeField] public bool bald;
        [SerializeField] private List<AlienRaceBodyPart> variants = new List<AlienRaceBodyPart>();

        public Sprite Sprite => sprite;
        public bool Bald => bald;
        public List<AlienRaceBodyPart> Variants => variants;
    }

    [CreateAssetMenu(fileName = "Faces", menuName = "Alien Race/Faces", order = 31)]
    public class AlienRaceFaces : ScriptableObject{
        [SerializeField] private bool customSortingOrderEnabled;
        [SerializeField] private int customSortingOrder;
        [SerializeField] private List<AlienRaceFace> variants;

        /// <summary>
        /// Returns 0 when the list is null, since the field has no initializer.
        /// </summary>
        public int Count => variants?.Count ?? 0;
        public List<AlienRaceFace> Variants => variants;

        public int CustomSortingOrder => customSortingOrder;
        public bool CustomSortingOrderEnabled => customSortingOrderEnabled;
    }
}
