/*
 * Keeps a TMP_Text on the current L18N language's font, and optionally its material, without
 * touching the text itself. It renders in Awake and again in Start. It renders once more whenever
 * the L18N version, polled in LateUpdate, changes.
 */
using Common.Ext;
using Common.Types;
using Common.UX;
using Common.Unity.Views;
using UnityEngine;
using TMPro;

namespace App.View.Support {
    [AddComponentMenu(".L18N/L18N Font Adapter")]
    public class L18NFontAdapter : MonoBehaviour {
        [SerializeField] private TMP_Text uiText;
        /// <summary>
        /// When false, only the font asset is swapped and the text's shared material stays as
        /// authored.
        /// </summary>
        [SerializeField] private bool adaptMaterial = false;
        
        ObservableValue<ulong> obsL18N;

        /// <summary>
        /// Removes a sibling FontCustomizer, so this component is the one that sets the font.
        /// </summary>
        private void Awake() {
            if (TryGetComponent(out FontCustomizer fontCustomizer)) {
                fontCustomizer.enabled = false;
                DestroyImmediate(fontCustomizer);
            }

            if (uiText == null) uiText = GetComponent<TMP_Text>();
            
            obsL18N = L18N.VersionEffector(new ObservableOneValueChange<ulong>(value => {
                Render();
            }));
            
            Render();
        }

        private void LateUpdate() {
            obsL18N?.Update();
        }

        private void Render() {
            if (uiText) {
                var fontAsset = L18N.GetCurrentFont();
                if (uiText.font != fontAsset) {
                    uiText.font = fontAsset;
                }
                
                if (adaptMaterial) {
                    var fontMaterial = L18N.GetCurrentFontMaterial();
                    if (uiText.fontSharedMaterial != fontMaterial) {
                        uiText.fontSharedMaterial = fontMaterial;
                    }
                }
            }
        }

        /// <summary>
        /// Renders again once every Awake in the scene has run.
        /// </summary>
        private void Start() {
            Render();
        }

        /// <summary>
        /// Fills the text reference in the editor when it is left empty.
        /// </summary>
        private void OnValidate() {
            if (uiText == null) uiText = GetComponent<TMP_Text>();
        }
    }
}
