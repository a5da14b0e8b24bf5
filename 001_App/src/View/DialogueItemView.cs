/*
 * Shows one dialogue bubble: a text label in a horizontal layout whose alignment picks the side,
 * resized when the text changes and faded through its CanvasGroup. Animate wraps and sets the
 * text, then fades in and returns a UniTask that completes when the fade ends.
 */
using System;

using Common.Types;
using Common.Unity;
using Common.Unity.Attributes;
using Common.UX;

using Cysharp.Threading.Tasks;

using DG.Tweening;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace App.View
{
    [UseInjectionOnlyInEditor]
    public class DialogueItemView : AbstractComponent
    {
        [SerializeField]
        [Autowired(Required = true)]
        private HorizontalLayoutGroup layoutGroup = null;

        [SerializeField]
        [Autowired(Required = true)]
        private RectTransform rectTransform = null;

        [SerializeField]
        [Member("Text", Required = true)]
        private TMP_Text text = null;

        [SerializeField]
        [Autowired]
        private CanvasGroup canvasGroup = null;

        public String Text
        {
            get => text == null ? null : text.text;
            set
            {
                // Initialize is called before any serialized reference is used, here and in the
                // other members.
                Initialize();

                text.text = RichTexts.Quote(value);
                // Rebuilds the layout at once, so Size reports the new text's bounds in the same
                // frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
            }
        }

        public Boolean Right
        {
            get => layoutGroup && layoutGroup.childAlignment == TextAnchor.UpperRight;
            set
            {
                Initialize();

                layoutGroup.childAlignment = value ? TextAnchor.LowerRight : TextAnchor.UpperLeft;
            }
        }

        public Vector2 Size
        {
            get
            {
                Initialize();
                return rectTransform.rect.size;
            }
        }

        public void FadeOut(Single duration = 1.0f)
        {
            canvasGroup.DOFade(0.0f, duration).Play();
        }

        public UniTask Animate(String text, Single duration, Action onDone = null)
        {
            UniTaskCompletionSource task = new UniTaskCompletionSource();

            Text = text.WordWrapped(55);
            // The fade starts from 0.01 alpha; the task completes before onDone runs.
            this.canvasGroup.alpha = 0.01f;

            this.canvasGroup.DOFade(1.0f, duration).OnComplete(() =>
            {
                task.TrySetResult();
                onDone?.Invoke();
            }).Play();

            return task.Task;
        }
    }
}
