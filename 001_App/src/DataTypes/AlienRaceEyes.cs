/*
 * Configures a race's eyes as an editor-created asset. AlienRaceEyes carries race-wide settings
 * (view prefab, seed, maximum distance, flip and position flags, default pupil and lid sprites,
 * color data) and a list of AlienRaceEye variants. Each variant bundles its open, half-closed and
 * closed sprites, its mask, pupil and lid sprites, its flip flags and two frame animations.
 */
using System;
using System.Collections.Generic;
using static App.DataTypes.AlienRace;
using App.View;
using UnityEngine;

namespace DataTypes {
    [Serializable]
    public class AlienRaceEye {
        [SerializeField] private Sprite sprite;

        [SerializeField] private Sprite halfClosedSprite;
        [SerializeField] private Sprite closedSprite;
        [SerializeField] private Sprite mask;
        [SerializeField] private Sprite pupil;
        [SerializeField] private Sprite lid;
        [SerializeField] private Sprite lidFull;
        [SerializeField] private bool gfxFlipped;
        [SerializeField] private bool gfxFlippedY;

        /// <summary>
        /// The idle and blink animations each pair a sprite array with its own frame time; the idle
        /// default of 0.2 is twice the blink default of 0.1.
        /// </summary>
        [SerializeField] private Sprite[] idleAnimationSprites;
        [SerializeField] private float idleAnimationFrameTime = 0.2f;

        [SerializeField] private Sprite[] blinkAnimationSprites;
        [SerializeField] private float blinkAnimationFrameTime = 0.1f;

        public Sprite Sprite => sprite;
        public Sprite HalfClosedSprite => halfClosedSprite;
        public Sprite ClosedSprite => closedSprite;
        public Sprite Mask => mask;
        public Sprite Pupil => pupil;
        public Sprite Lid => lid;
        public Sprite LidFull => lidFull;
        public bool GfxFlipped => gfxFlipped;
        public bool GfxFlippedY => gfxFlippedY;

        public Sprite[] IdleAnimationSprites => idleAnimationSprites;
        public float IdleAnimationFrameTime => idleAnimationFrameTime;
        public Sprite[] BlinkAnimationSprites => blinkAnimationSprites;
        public float BlinkAnimationFrameTime => blinkAnimationFrameTime;
    }

    [CreateAssetMenu(fileName = "Eyes", menuName = "Alien Race/Eyes", order = 31)]
    public class AlienRaceEyes : ScriptableObject {
        [SerializeField] private FaceEyeView view;
        [SerializeField] private bool reverted;
        [SerializeField] private AlienRaceEyeSeed seed;
        /// <summary>
        /// Integer limit, 5 unless it is set otherwise in the inspector.
        /// </summary>
        [SerializeField] private int maxDistance = 5;
        [SerializeField] private bool positionFactorEnabled = true;
        [SerializeField] private bool flippable = true;
        [SerializeField] private List<AlienRaceEye> variants = new List<AlienRaceEye>();
        /// <summary>
        /// Race-wide pupil and lid sprites, kept apart from the Pupil, Lid and LidFull of each
        /// variant.
        /// </summary>
        [SerializeField] private Sprite defaultPupil;
        [SerializeField] private Sprite defaultLid;
        [SerializeField] private Sprite defaultLidFull;
        
        [Space]
        [SerializeField] private bool pupilFlippedX;
        [SerializeField] private bool pupilFlippedY;
        
        /// <summary>
        /// These use the same color types as the costume's ColorIn and ColorVariants: plain colors
        /// and SkinSpec entries from AlienRace.
        /// </summary>
        [SerializeField] private List<Color> colorIn;
        [SerializeField] private List<SkinSpec> colors;

        /// <summary>
        /// Counts through the Variants property; because of the list's initializer, a fresh
        /// instance reports 0.
        /// </summary>
        public int Count => Variants.Count;
        public FaceEyeView View => view;
        public List<AlienRaceEye> Variants => variants;
        public Sprite DefaultPupil => defaultPupil;
        public Sprite DefaultLid => defaultLid;
        public Sprite DefaultLidFull => defaultLidFull;
        public int MaxDistance => maxDistance;
        public bool PositionFactorEnabled => positionFactorEnabled;
        public AlienRaceEyeSeed Seed => seed;
        public List<Color> ColorIn => colorIn;
        public List<SkinSpec> Colors => colors;
        public bool Reverted => reverted;
        public bool Flippable => flippable;
        public bool PupilFlippedX => pupilFlippedX;
        public bool PupilFlippedY => pupilFlippedY;
    }
}
