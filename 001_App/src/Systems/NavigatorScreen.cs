/*
 * Serializable description of one navigator screen: its name, target, background audio and the
 * objects it toggles. Navigate activates the screen's objects and Leave deactivates them and then
 * runs OnLeave. Both loops run through RunSafe and skip destroyed or unset entries.
 */
using System;
using App.Support;
using Common.Audio;
using UnityEngine;

namespace App.Systems {

    [Serializable]
    public class NavigatorScreen {
        [Space]
        public string Name;

        public Transform Target;

        public SFX backgroundSFX;

        public SFX backgroundMusic;

        [Space]
        public string SFXSubGroup;
        /// <summary>
        /// These objects are activated by Navigate and deactivated by Leave.
        /// </summary>
        public GameObject[] Objects;
        public Action OnLeave;

        private void NavigateInEditor() {
            // Navigates the first Navigator found in the scene to this screen by its Name.
            var n = GameObject.FindObjectOfType<Navigator>();
            n.Navigate(Name);
        }

        public void Navigate() {
            Common.Execution.RunSafe(() => {
                // Show navigated screen.
                foreach (var o in Objects) {
                    if (o) {
                        Common.Unity.Ext.EditorDebug.Log("Set active screen object = "+o.name+", "+Name);
                        o.SetActive(true);
                    }
                }
            });
        }

        public void Leave() {
            // A null array is skipped, but OnLeave still runs afterwards.
            if (Objects != null) {
                Common.Execution.RunSafe(() => {
                    foreach (var o in Objects) {
                        if (o) {
                            Common.Unity.Ext.EditorDebug.Log("Set in-active screen object = "+o.name+", "+Name);
                            o.SetActive(false);
                        }
                    }
                });
            }

            OnLeave?.InvokeSafe();
        }
    }
}
