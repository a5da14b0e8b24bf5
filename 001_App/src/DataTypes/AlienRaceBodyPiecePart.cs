/*
 * Describes one serializable piece variant: a single sprite plus an optional frame sequence with a
 * frame time and flags for randomizing the start and the frame rate, all exposed read-only.
 */
using System;
using UnityEngine;

namespace DataTypes {
    [Serializable]
    public class AlienRaceBodyPiecePart {
        [Space]
        [SerializeField] private Sprite sprite;
        [SerializeField] private float frameTime = 0.1f;
        [SerializeField] private bool randomizeStart;
        [SerializeField] private bool randomizeFrameRate;
        [SerializeField] private Sprite[] sprites;

        public Sprite Sprite => sprite;
        public Sprite[] Sprites => sprites;
        public float FrameTime => frameTime;
        public bool RandomizeStart => randomizeStart;
        public bool RandomizeFrameRate => randomizeFrameRate;
    }
}
