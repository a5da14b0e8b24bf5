/*
 * Shows a StoryMovie by loading the movie scene additively behind a camera transition; the scene's
 * MovieController reads CurrentMovie in its Awake. While a movie shows, hot keys are locked and
 * the universe is paused under the key "Movie". When MovieFinish fires, the scene unloads behind
 * another transition, onFinished runs, the state resets, and the hot keys and pause are released.
 */
using System.Collections.Generic;
using App.DataTypes.Story;
using App.Game;
using Common.Audio;
using Common.DI;
using Common.Ext;
using Common.Input;
using Common.Unity.Ext;
using Common.View;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Utils = Common.Ext.Utils;

namespace App.Systems {

    public class MovieDirector : MonoBehaviour {
        
        [SerializeField]
        private Camera screenCamera;

        [SerializeField]
        private string movieScene;

        /// <summary>
        /// Set before the scene loads so MovieController.Awake can pick it up, and reset to null
        /// once the movie finishes.
        /// </summary>
        private StoryMovie _currentMovie;

        public StoryMovie CurrentMovie => _currentMovie;

        public Camera ScreenCamera {
            get => screenCamera;
            set => screenCamera = value;
        }

        private bool showing;

        public bool IsShowing => showing;

        public bool IsSkipped { get; private set; }

        protected void Awake() {
            if (!screenCamera) {
                if (!Dependency.TryGet(out screenCamera)) {
                    screenCamera = Camera.main;
                }
            }
        }

        public void Show(StoryMovie movie, System.Action onFinished = null) {
            showing = true;
            
            // Skipped is reset here; MovieController.Finish sets it to true when the viewer skips.
            movie.Skipped = false;
            _currentMovie = movie;
            
            GameController.LockHotKeys("Movie");
            // With no universe available the result is null, so nothing is paused and nothing
            // needs undoing later.
            var disposeUnpause = Deps.Universe.GetOrDefault?.PauseAndUnpauseAction("Movie");
            screenCamera.Transit(() => {
                SceneManager.LoadScene(movieScene, LoadSceneMode.Additive);
            }, null, false);
            // The handler runs when MovieController raises the generic MovieFinish event.
            GM.AfterTrigger("MovieFinish", o => {
                screenCamera.Transit(() => {
                    SceneManager.UnloadSceneAsync(movieScene);
                    onFinished?.Invoke();
                    showing = false;
                    _currentMovie = null;
                    GameController.UnlockHotKeys("Movie");
                    // The pause is released only once a universe instance exists.
                    Deps.Universe.OnExists((instance => {
                        disposeUnpause?.Invoke();
                    }));
                }, null, false);
            });

        }

        private List<string> GetScenes() {
            return new List<string>();
        }

        private bool showFirst = true;
    }
}
