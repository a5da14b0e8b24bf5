/*
 * Shows a translated string on a TMP_Text, Tooltip or InteractiveObject2D on the same object.
 * Awake removes competing font components, resolves which kind of target to write, and takes the
 * term from that target's current text when none is set. It then subscribes to the L18N version.
 * Render translates the term, or evaluates it as an expression, applies the optional format, and
 * writes the result. For TMP_Text it also applies the current language's font and material.
 * Because the version observer is polled in LateUpdate, a language change re-renders there.
 */
using System;
using App.Systems.Components;
using Common;
using Common.Ext;
using Common.Types;
using Common.UX;
using Common.Unity.Views;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace App.View.Support {
    [AddComponentMenu(".L18N/L18N Component")]
    public class L18NComponent : MonoBehaviour {
        [SerializeField] private string term;
        [SerializeField] private string fallbackText;
        [SerializeField] private Component target;
        /// <summary>
        /// Wraps the translation through string.Format with the translation as {0}; for example,
        /// "{0}:" turns "Speed" into "Speed:". It is ignored in expression mode.
        /// </summary>
        [SerializeField, Space] private string format = "";
        [SerializeField] private object[] objects = Array.Empty<object>();
        /// <summary>
        /// When set, the term goes to L18N.Expr instead of Translate, and fallbackText, objects and
        /// format are not used.
        /// </summary>
        [SerializeField, Space] private bool expression;
        /// <summary>
        /// Observes the L18N version and calls Render when it changes; it is polled in LateUpdate.
        /// </summary>
        ObservableValue<ulong> obsL18NVersion;

        TMP_Text uiText;
        Tooltip uiTooltip;
        InteractiveObject2D interactiveObject2D;

        /// <summary>
        /// Setting the term re-renders at once. Before Awake no target is resolved, so only the
        /// translation runs and nothing is written.
        /// </summary>
        public string Term {
            get => term;
            set {
                term = value;
                Render();
            }
        }

        public object[] Objects {
            get => objects;
            set {
                objects = value;
                Render();
            }
        }

        public string FallbackText {
            get => fallbackText;
            set => fallbackText = value;
        }

        public bool Expression {
            get => expression;
            set => expression = value;
        }

        /// <summary>
        /// Read only in Awake, so assigning it later does not change which component receives the
        /// text.
        /// </summary>
        public Component Target {
            get => target;
            set => target = value;
        }

        private void Awake() {
            // Removes sibling FontCustomizer and L18NFontAdapter components, so Render is left as
            // the one that sets the font.
            if (TryGetComponent(out FontCustomizer fontCustomizer)) {
                fontCustomizer.enabled = false;
                DestroyImmediate(fontCustomizer);
            }

            if (TryGetComponent(out L18NFontAdapter l18NAdapter)) {
                l18NAdapter.enabled = false;
                DestroyImmediate(l18NAdapter);
            }
            
            // The explicit target decides which kind is written. An unsupported type is logged and
            // leaves all three unset, which falls through to the local lookup below.
            if (target != null) {
                if (target is TMP_Text text) {
                    uiText = text;
                }
                else if (target is Tooltip tooltip) {
                    uiTooltip = tooltip;
                }
                else if (target is InteractiveObject2D interactiveObject) {
                    interactiveObject2D = interactiveObject;
                }
                else {
                    Debug.LogError("Unknown component type for l18n: " + target.GetType().FullName);
                }
            }

            // Looks up local components only when the explicit target set none. The Tooltip lookup
            // runs only if no TMP_Text was found.
            if (uiText == null && uiTooltip == null && interactiveObject2D == null) {
                uiText = GetComponent<TMP_Text>();
                if (uiText == null) uiTooltip = GetComponent<Tooltip>();
                if (uiText == null && uiTooltip == null) interactiveObject2D = GetComponent<InteractiveObject2D>();
            }

            // With no term set, the target's authored text becomes the term, so text typed in the
            // scene is what gets translated.
            if (string.IsNullOrWhiteSpace(term)) {
                if (uiText != null) {
                    term = uiText.text;
                }
                else if (uiTooltip != null) {
                    term = uiTooltip.Text;
                }
                else if (interactiveObject2D != null) {
                    term = interactiveObject2D.Title;
                }
            }
            // Without a fallback, the term itself is passed to Translate as the fallback.
            if (string.IsNullOrEmpty(fallbackText)) {
                fallbackText = term;
            }
            
            // Render is also called right away, so the target shows translated text before any
            // version change.
            obsL18NVersion = L18N.VersionEffector(new ObservableOneValueChange<ulong>(version => Render()));
            
            Render();
        }

        private void Render() {
            // Expression mode passes the term untrimmed; translation uses the trimmed term
            // together with fallbackText and objects.
            var rendered = expression 
                    ? L18N.Expr(term)
                    : L18N.Translate(term.Trim(), fallbackText, objects);
            if (!expression && !string.IsNullOrEmpty(format)) {
                rendered = string.Format(format, rendered);
            }
            // Only the first resolved target receives the text. For TMP_Text, the font and shared
            // material are applied before the text.
            if (uiText != null) {
                var currentFont = L18N.GetCurrentFont();
                // Font and material are compared first, so unchanged values are not reassigned on
                // every render.
                if (uiText.font != currentFont) {
                    uiText.font = currentFont;
                }

                var currentFontMaterial = L18N.GetCurrentFontMaterial();
                if (uiText.fontSharedMaterial != currentFontMaterial) {
                    uiText.fontSharedMaterial = currentFontMaterial;
                }
                
                uiText.text = rendered;
            } else if (uiTooltip != null) {
                uiTooltip.Text = rendered;
            } else if (interactiveObject2D != null) {
                interactiveObject2D.Title = rendered;
            }
        }

        private void LateUpdate() {
            obsL18NVersion?.Update();
        }
    }
}
