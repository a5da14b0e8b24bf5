/*
 * Defines an editor-created asset for one kind of body piece. It holds the prefab to spawn, its
 * location, the sprite layer it uses and whether it sits above it, flip behavior, optional X and Y
 * position factors with their scales, and a list of piece variants. Every setting is read-only
 * through a property.
 */
using System.Collections.Generic;
using App.Systems;
using UnityEngine;

namespace DataTypes {
    [CreateAssetMenu(fileName = "Pieces", menuName = "Alien Race/Body Pieces", order = 31)]
    public class AlienRaceBodyPieces : ScriptableObject {

        [SerializeField] private GameObject prefab;
        [SerializeField] private AlienRaceBodyPieceLocation location;
        [SerializeField] private PersonaSpawnerSpriteLayer layer = PersonaSpawnerSpriteLayer.BODY;
        [SerializeField] private bool layerAbove;
        [SerializeField] private bool flippable;
        [SerializeField] private bool flippableInverted;
        [SerializeField] private bool xPositionFactor;
        /// <summary>
        /// Both position factor scales default to 1 and are exposed separately from the flags that
        /// enable them.
        /// </summary>
        [SerializeField] private float xPositionFactorScale = 1;
        [Space]
        [SerializeField] private bool yPositionFactor;
        [SerializeField] private float yPositionFactorScale = 1;

        [SerializeField] private List<AlienRaceBodyPiecePart> variants = new List<AlienRaceBodyPiecePart>();

        public GameObject Prefab => prefab;
        public List<AlienRaceBodyPiecePart> Variants => variants;
        public AlienRaceBodyPieceLocation Location => location;
        public PersonaSpawnerSpriteLayer Layer => layer;
        public bool LayerAbove => layerAbove;

        public bool Flippable => flippable;
        public bool FlippableInverted => flippableInverted;

        public bool XPositionFactor => xPositionFactor;
        public float XPositionFactorScale => xPositionFactorScale;

        public bool YPositionFactor => yPositionFactor;
        public float YPositionFactorScale => yPositionFactorScale;
    }
}
