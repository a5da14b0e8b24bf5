/*
 * Keeps an on/off flag for a clickable table object. A click plays an optional sound and flips the
 * flag, and each real change fires the matching UnityEvent.
 */
using Common.Audio;
using Common.Ext;
using Common.Unity;
using Common.Unity.Components;
using UnityEngine;
using UnityEngine.Events;

namespace App.View.Table {
    public class TableCheckerView : MonoBehaviour {
        private bool activated;
        [SerializeField] private SFX clickSFX;
        [SerializeField] private UnityEvent onActivated;
        [SerializeField] private UnityEvent onDeactivated;

        public bool IsActivated => activated;

        /// <summary>
        /// Adds a MouseListener, or reuses one already there, so the object shows a hand cursor and
        /// toggles on click.
        /// </summary>
        private void Start() {
            var mouseListener = this.gameObject.GetComponentOrCreate<MouseListener>();
            mouseListener.CursorKind = CursorKind.Hand;
            mouseListener.WhenClick.AddListener(() => {
                if (clickSFX != null) {
                    clickSFX.PlayOnce();
                }
                Toggle();
            });
        }

        public void Activate() {
            // Returns early when already on, so onActivated fires only on an actual off-to-on
            // change; Deactivate mirrors this for onDeactivated.
            if (activated) return;
            activated = true;
            onActivated?.Invoke();
        }

        public void Deactivate() {
            if (!activated) return;
            activated = false;
            onDeactivated?.Invoke();
        }

        public void Toggle() {
            if (activated) {
                Deactivate();
            }
            else {
                Activate();
            }
        }
    }
}
