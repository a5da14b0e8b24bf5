/*
 * Describes a race's emotional expressions as data. AlienRaceEmotionality holds five fixed
 * emotions. Each AlienRaceEmotion has an optional mouth part with its enabling flag, a list of
 * per-eye settings and an eye sprite array. Each AlienRaceEmotionEye pairs a look-at offset with a
 * lid state from FaceEyeView.
 */
using System;
using System.Collections.Generic;
using App.View;
using UnityEngine;

namespace DataTypes {
    [Serializable]
    public class AlienRaceEmotionEye {
        /// <summary>
        /// Integer offset that starts at zero when it is not set in the inspector.
        /// </summary>
        [SerializeField] private Vector2Int lookAt = Vector2Int.zero;
        [SerializeField] private FaceEyeView.LidState lidState;

        public FaceEyeView.LidState LidState => lidState;
        public Vector2Int LookAt => lookAt;
    }

    [Serializable]
    public class AlienRaceEmotion {
        [SerializeField] private bool mouthEnabled;
        [SerializeField] private AlienRaceBodyPart mouth;
        
        [SerializeField] private List<AlienRaceEmotionEye> eyes = new List<AlienRaceEmotionEye>();
        [SerializeField] private Sprite[] eyeSprites;

        public bool MouthEnabled => mouthEnabled;
        public AlienRaceBodyPart Mouth => mouth;
        public List<AlienRaceEmotionEye> Eyes => eyes;
        public Sprite[] EyeSprites => eyeSprites;
    }

    [CreateAssetMenu(fileName = "Emotionality", menuName = "Alien Race/Emotionality", order = 31)]
    public class AlienRaceEmotionality : ScriptableObject{
        /// <summary>
        /// Each emotion is created at construction, so all five properties are non-null on a fresh
        /// instance before any asset data is loaded.
        /// </summary>
        [SerializeField] private AlienRaceEmotion idleEmotion = new AlienRaceEmotion();
        [SerializeField] private AlienRaceEmotion angryEmotion = new AlienRaceEmotion();
        [SerializeField] private AlienRaceEmotion joyEmotion = new AlienRaceEmotion();
        [SerializeField] private AlienRaceEmotion discontentEmotion = new AlienRaceEmotion();
        [SerializeField] private AlienRaceEmotion suspicionEmotion = new AlienRaceEmotion();
       
        public AlienRaceEmotion IdleEmotion => idleEmotion;
        public AlienRaceEmotion AngryEmotion => angryEmotion;
        public AlienRaceEmotion JoyEmotion => joyEmotion;
        public AlienRaceEmotion DiscontentEmotion => discontentEmotion;
        public AlienRaceEmotion SuspicionEmotion => suspicionEmotion;
    }
}
