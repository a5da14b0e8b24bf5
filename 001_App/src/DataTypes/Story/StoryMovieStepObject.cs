/*
 * Component that shows or hides its GameObject, fading UI objects and toggling others at once,
 * then calling a callback.
 */
using System;
using Common.Ext;
using Common.Unity;
using DG.Tweening;
using UnityEngine;

namespace App.DataTypes.Story {
    public class StoryMovieStepObject : AbstractComponent {
        /// <summary>
        /// UI objects get alpha 0 before activation so they never flash fully opaque, then fade to
        /// 1 over 0.75 seconds. Other objects activate and call onDone synchronously.
        /// </summary>
        public virtual void Show(Action onDone) {
            if (GetComponent<RectTransform>() != null) {
                CanvasGroup canvasGroup = gameObject.GetComponentOrCreate<CanvasGroup>();
                
                canvasGroup.alpha = 0f;
                gameObject.SetActive(true);
                canvasGroup.DOFade(1f, 0.75f).SetEase(Ease.Linear).OnComplete(() => {
                    onDone?.Invoke();
                });
            } else {
                gameObject.SetActive(true);
                onDone?.Invoke();
            }
        }

        /// <summary>
        /// When fading, onDone runs before deactivation, so the callback still sees the object
        /// active. Otherwise deactivation comes first.
        /// </summary>
        public virtual void Hide(Action onDone) {
            if (GetComponent<RectTransform>() != null) {
                CanvasGroup canvasGroup = gameObject.GetComponentOrCreate<CanvasGroup>();

                canvasGroup.DOFade(0f, 0.75f).SetEase(Ease.Linear).OnComplete(() => {
                    onDone?.Invoke();
                    gameObject.SetActive(false);
                });
            } else {
                gameObject.SetActive(false);
                onDone?.Invoke();
            }
        }
    }
}
