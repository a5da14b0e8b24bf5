/*
 * Builds transient on-screen messages by cloning a registered source object and stacking the
 * clones upward as they appear. Create clones the source under the same parent and marks the
 * clone. Fluent calls (WithText, WithFlashingText, OnClick, AutoDone) configure the clone before
 * Show activates it, plays its descendant tweens, runs the queued onShow handlers and raises it by
 * 17 units per message already shown. The static counters are shared by every instance. When the
 * last counted clone is destroyed, both counters reset and the next message starts at the base
 * position.
 */
using System;
using System.Collections.Generic;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.UX;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Components;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils = Common.Ext.Utils;

namespace App.View.UX
{
    [UseInjectionOnlyInEditor]
    public class FocusMessage : AbstractComponent
    {
        [Member("Text", Required = true)][SerializeField] private TMP_Text text;
        [Member("ClosePane")][SerializeField] private Button closeButton;
        [SerializeField][Autowired(AutowiredType.Self)] private RectTransform _rectTransform;
        [SerializeField][Autowired(AutowiredType.Descendant)] private List<DOTweenAnimation> animations;

        /// <summary>
        /// Set only by Create. The source stays false, so its Awake deactivates it and its
        /// OnDestroy leaves the counters alone; clones of an inactive source run Awake only once
        /// Show activates them, after this is already true.
        /// </summary>
        private bool _cloned;
        /// <summary>
        /// Messages shown since the stack last emptied; multiplies the 17-unit upward offset in
        /// Show.
        /// </summary>
        private static int shownCount;
        /// <summary>
        /// Rises in Show and falls when a clone is destroyed; reaching zero resets both counters.
        /// </summary>
        private static int count;
        
        /// <summary>
        /// Filled by WithFlashingText and run in Show after activation, so tweens start on a
        /// visible object.
        /// </summary>
        private Action onShow;
        private Action onClick;

        protected override void Awake()
        {
            base.Awake();
            if (!_cloned) gameObject.SetActive(false);
            
            // A click anywhere on the message runs the OnClick callback first and then closes it;
            // the close button only closes.
            Common.Ext.Utils.GetComponentOrCreate<UIMouseListener>(gameObject).WhenClick.AddListener(_ =>
            {
                onClick?.Invoke();
                Done();
            });
        }

        public FocusMessage WithText(string text)
        {
            Initialize();
            this.text.text = text;
            return this;
        }

        public FocusMessage WithFlashingText(string flashingText)
        {
            // A null prefix makes the whole string type in from empty.
            return WithFlashingText(null, flashingText);
        }
        
        public FocusMessage WithFlashingText(string beforeText, string flashingText)
        {
            Initialize();
            // Sets the prefix at once so the text is right before Show; the handler below replays
            // the typing on each Show.
            WithText(beforeText);
            onShow += () =>
            {
                // Handlers accumulate with +=, so killing the running text tween keeps a later
                // handler from fighting an earlier one.
                text.DOKill();
                text.text = string.IsNullOrEmpty(beforeText) ? " " : beforeText;
                // Types over 40% of the flashing part's read time; SetUpdate(..., true) ignores
                // Time.timeScale, so it still animates while the game is paused.
                text.DOText(beforeText + flashingText, flashingText.GetReadTime() * 0.4f)
                    .SetEase(Ease.Linear)
                    .SetUpdate(UpdateType.Normal, true);
            };
            return this;
        }

        public void Show()
        {
            Initialize();


            if (_rectTransform)
            {
                // Only x is reset; y is kept, and the stacking offset below is added to it.
                _rectTransform.anchoredPosition = new Vector2(0, _rectTransform.anchoredPosition.y);
            }

            if (closeButton)
            {
                // Removing before adding keeps exactly one Done listener when Show runs more than
                // once.
                closeButton.onClick.RemoveListener(Done);
                closeButton.onClick.AddListener(Done);
            }

            gameObject.SetActive(true);
            animations.ForEach(tweenAnimation => tweenAnimation.DOPlay());
            onShow?.Invoke();

            // Example: with two messages already counted, shownCount is 2, so this one rises 2 ×
            // 17 = 34 units.
            _rectTransform.anchoredPosition += Vector2.up * shownCount * 17f;
            shownCount++;
            count++;
        }
        
        private void OnDestroy()
        {
            gameObject.SetActive(false);
            if (_cloned)
            {
                count--;
                // The stack is empty, so the next message starts again at offset 0.
                if (count <= 0)
                {
                    shownCount = 0;
                    count = 0;
                }
            }
        }

        public void Done()
        {
            // An inactive message, such as one never shown, is not destroyed here.
            if (gameObject.activeSelf) Destroy(gameObject);
        }

        /// <summary>
        /// Destroys the message after the delay, 3 seconds unless given, as most messages do.
        /// </summary>
        public FocusMessage AutoDone(float delay = 3f)
        {
            // The timer starts at this call, not at Show.
            Destroy(gameObject, delay);
            return this;
        }

        public static FocusMessage Create()
        {
            FocusMessage prefab = Dependency.Get<FocusMessage>();
            // Parenting the clone beside the source gives it the same layout container.
            var frm = Instantiate(prefab, prefab.transform.parent);
            frm._cloned = true;
            return frm;
        }

        public FocusMessage OnClick(Action onClick)
        {
            // The pointing-hand cursor appears only while a click handler is set; passing null
            // restores the default.
            Utils.GetComponentOrCreate<UICursorChanger>(gameObject)
                .CursorKind = onClick != null ? CursorKind.HandToPoint : CursorKind.Default;

            this.onClick = onClick;
            return this;
        }
    }
}
