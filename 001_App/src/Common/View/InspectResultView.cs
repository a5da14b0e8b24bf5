/*
 * Shows a popup with a game result's text and a close button, optionally sliding the window in and
 * typing the text out with DOTween. Show stores a close callback, resets leftover tweens and UI
 * state, applies the result's close label and icon, and then reveals the button; Close hides the
 * view and runs the stored callback.
 */
using System;
using App.Game.World.Component;
using Common.GFX;
using Common.Unity;
using Common.Types;
using Common.Unity.Attributes;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Common.View
{
    /// <summary>
    /// Used to inspect any usable object.
    /// </summary>
    [UseInjectionOnlyInEditor]
    public class InspectResultView : AbstractComponent
    {
        [SerializeField] [Member("Value")] private TMP_Text valueText;
        [SerializeField] [Member("CloseButton")] private Button closeButton;
        [SerializeField] [Member("CloseButton.Text")] private TMP_Text closeButtonText;
        [SerializeField] [Member("CloseButton.Icon")] private Image closeButtonIcon;
        [SerializeField] [Member("Window")] private RectTransform window;
        
        /// <summary>
        /// Each Show call sets this and replaces the previous value; it runs the caller's callback
        /// first, then the result's own OnComplete.
        /// </summary>
        private Action onClose { get; set; }

        /// <summary>
        /// Used to open this view from any object.
        /// </summary>
        /// <param name="result">Game result object for show</param>
        /// <param name="animated">Is text must be animated</param>
        /// <param name="onComplete">Call function after close</param>
        public void Show(GameInspectResult result, bool animated = false, Action onComplete = null)
        {
            onClose = () =>
            {
                onComplete?.Invoke();
                result.OnComplete?.Invoke();
            };

            try
            {
                // The button stays hidden until the text is fully shown, so the popup cannot be
                // closed partway through the animation.
                closeButton.gameObject.SetActive(false);
                valueText.text = "";
                // Finishing and then killing any running text and window tweens keeps a repeated
                // Show from mixing with an unfinished earlier animation.
                valueText.DOComplete();
                valueText.DOKill();
                
                window.DORewind();
                window.DOKill();
                
                gameObject.SetActive(true);
                closeButtonText.text = L18N.T("button.close");
                closeButtonIcon.sprite = IconPacks.Get("check-mark");
                
                // A blank or whitespace-only value keeps the localized default label and the
                // check-mark icon.
                if (!string.IsNullOrWhiteSpace(result.CompleteText))
                {
                    closeButtonText.text = result.CompleteText;
                }
                
                if (!string.IsNullOrWhiteSpace(result.CompleteIcon))
                {
                    closeButtonIcon.sprite = IconPacks.Get(result.CompleteIcon);
                    closeButtonIcon.SetNativeSize();
                }

                if (animated)
                {
                    // On the animated path the window starts 350 units low and rises over 0.5
                    // seconds, then the text types out over one second, and only then does the
                    // button appear.
                    window.anchoredPosition = new Vector2(0, -350);
                    
                    window.DOLocalMoveY(0, 0.5f)
                        .SetEase(Ease.OutBack)
                        .OnComplete(() =>
                        {
                            valueText
                                .DOText(result.Text, 1)
                                .OnComplete(() =>
                                {
                                    closeButton.gameObject.SetActive(true);
                                });
                        });
                }
                else
                {
                    valueText.text = result.Text;
                    closeButton.gameObject.SetActive(true);
                }
            }
            catch (Exception e)
            {
                // If setup fails, the close callback still runs, so callers waiting on completion
                // still get called back.
                Debug.LogError(e.Message);
                Debug.LogException(e);
                onClose?.Invoke();
            }
        }

        [OnAction("CloseButton")]
        public void Close()
        {
            // The view hides first and then runs the stored callback; nothing clears that
            // callback, so calling Close twice runs it twice.
            gameObject.SetActive(false);
            onClose?.Invoke();
        }
    }
}
