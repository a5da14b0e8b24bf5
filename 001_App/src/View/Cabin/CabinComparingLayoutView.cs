/*
 * Plays an entry animation for a comparison layout. The fields container slides in on X, and each
 * weight field flickers through random numbers before settling on the faker's original weight for
 * the current visit. Deactivate does nothing.
 */
using Common.Unity.Attributes;
using App.BehaviourX.Table;
using App.Systems;
using Common;
using Common.DI;
using Common.Ext;
using Common.Unity;
using Common.Unity.Ext;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Game;

namespace App.View.Cabin {
    [UseInjectionOnlyInEditor]
    public class CabinComparingLayoutView : AbstractComponent {
        [SerializeField] [Member("Fields")]
        private RectTransform uiFields;

        public void Activate() {
            if (uiFields) {

                // Rewinding and killing first makes a repeated Activate restart the slide instead
                // of stacking tweens on the same transform.
                uiFields.DORewind();
                uiFields.DOKill();

                // SetInverted runs the move in reverse, so the fields travel from a local X of
                // -270 back to where they already sit.
                uiFields.DOLocalMoveX(-270, 0.6f)
                    .SetInverted()
                    .SetEase(Ease.OutQuart)
                    .Play();
                foreach (Transform child in uiFields) {
                    if (child.TryFindDeepChild("Value", out TMP_Text uiValue)) {
                        // Completing any earlier flicker first means originalValue reads the
                        // settled text and not a random number from the middle of that flicker.
                        uiValue.DOComplete();
                        string originalValue = uiValue.text;
                        if (child.TryGetComponent(out DocumentFieldRenderer renderer)) {
                            // Only WEIGHT fields are animated, and every other field keeps its
                            // text.
                            switch (renderer.StoryDocumentField.Method) {
                                case GameFakerMethod.WEIGHT: {
                                    Sequence sequence = DOTween.Sequence(uiValue.gameObject)
                                        .SetEase(Ease.Linear);
                                    // The flicker runs only when the text parses as an integer.
                                    // For a real value of 100, each step shows a random number
                                    // between 40 and 140 and holds it for about 0.033 to 0.1
                                    // seconds.
                                    if (int.TryParse(originalValue, out int realValue)) {
                                        int count = GameRandom.Default.Range(20, 30);
                                        for (int i = 0; i < count; i++) {
                                            sequence.AppendCallback(() =>
                                                uiValue.text = GameRandom.Default
                                                    .Range(
                                                        (int)(realValue * .4f),
                                                        (int)(realValue * 1.4f)
                                                    )
                                                    .ToString()
                                            )
                                                .AppendInterval(GameRandom.Default.Range(.033f, .1f));
                                        }

                                        sequence.AppendInterval(GameRandom.Default.Range(.033f, .1f));
                                        // The final text comes from the faker's ORIGINAL weight
                                        // for the current visit. If no GameInCabinController is
                                        // registered, the last random number stays on screen.
                                        sequence.AppendCallback(() => {
                                                if (Dependency.TryGet(out GameInCabinController gameInCabinController)) {
                                                    uiValue.text = Deps.Faker.GetOrDefault?
                                                        .Any(
                                                            GameFakerValueKind.ORIGINAL,
                                                            GameFakerMethod.WEIGHT,
                                                            gameInCabinController.CurrentVisit,
                                                            renderer.StoryDocumentField
                                                        )
                                                        .ToString();
                                                }
                                            }
                                        );
                                        sequence.Play();
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        public void Deactivate() {
        }
    }
}
