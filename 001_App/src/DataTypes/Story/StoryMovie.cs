/*
 * Unity asset describing a playable movie: an ordered list of steps, an optional teller of a given
 * race and seed, and what to do when it ends. The ending can name a scene or another movie to
 * chain to.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.DataTypes.Story {
    [CreateAssetMenu(fileName = "Movie", menuName = "Story/Movie", order = 66)]
    public class StoryMovie : ScriptableObject {
        [SerializeField] private bool skipAvailable = true;
        [SerializeField] private StoryMovieStep[] steps = null;

        [SerializeField][Space] private bool tellerEnabled = false;
        [SerializeField] private AlienRace tellerRace;
        [SerializeField] private uint tellerSeed = 0;

        [SerializeField] [Space] private StoryMoveFinishAction finishAction;
        [SerializeField] private string finishScene = null;
        [SerializeField] private StoryMovie finishMovie = null;

        public StoryMovieStep[] Steps => steps;

        public StoryMoveFinishAction FinishAction => finishAction;

        public StoryMovie FinishMovie => finishMovie;
        
        public string FinishScene => finishScene;

        public bool TellerEnabled => tellerEnabled;

        public AlienRace TellerRace => tellerRace;

        public uint TellerSeed => tellerSeed;

        public bool SkipAvailable => skipAvailable;

        /// <summary>
        /// This auto-property is not marked SerializeField, so Unity does not save it with the
        /// asset. It is runtime state on the loaded instance, shared by every reference to this
        /// movie.
        /// </summary>
        public bool Skipped { get; set; }

        private List<string> GetScenes() => new List<string>();
    }
}
