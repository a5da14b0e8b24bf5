/*
 * One serializable step of a StoryMovie, stored inline in its steps array. It holds a kind plus
 * the content it may use: a prefab, a single image, a frame sequence with a frame time, a
 * cut-scene name or text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace App.DataTypes.Story {
    [Serializable]
    public class StoryMovieStep {
        [SerializeField][Space] private StoryMovieStepKind kind;
        [SerializeField] private GameObject prefab = null;
        [SerializeField] private Sprite image = null;
        
        [SerializeField] private Sprite[] frames = null;
        [SerializeField] private float frameTime = 0.2f;
        
        [SerializeField] private string cutScene;
        [SerializeField] private string text;

        public StoryMovieStepKind Kind => kind;

        public Sprite Image => image;
        
        public GameObject Prefab => prefab;
        
        public string CutScene => cutScene;
        
        public string Text => text;

        /// <summary>
        /// Only Frames and FrameTime have setters, so code can swap the animation after load. The
        /// change lands on the data of the asset that embeds this step.
        /// </summary>
        public Sprite[] Frames {
            get => frames;
            set => frames = value;
        }

        public float FrameTime {
            get => frameTime;
            set => frameTime = value;
        }

        private List<string> GetScenes() => new List<string>();
    }
}
