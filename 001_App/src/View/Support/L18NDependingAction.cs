/*
 * Invokes a scene-configured UnityEvent whenever the L18N version changes, letting arbitrary
 * actions react to a language switch.
 */
using Common.Ext;
using Common.Types;
using Common.Unity.Views;
using UnityEngine;
using UnityEngine.Events;

namespace App.View.Support {
    [AddComponentMenu(".L18N/L18N Depending Action")]
    public class L18NDependingAction : MonoBehaviour {
        [SerializeField] private UnityEvent onAction = new();
        
        ObservableValue<ulong> obsLanguage;

        public UnityEvent OnAction => onAction;

        private void Awake() {
            obsLanguage = L18N.VersionEffector(new ObservableOneValueChange<ulong>(value => {
                onAction?.Invoke();
            }));
        }

        /// <summary>
        /// The version is checked here each frame, so onAction runs from LateUpdate.
        /// </summary>
        private void LateUpdate() {
            obsLanguage?.Update();
        }
    }
}
