/*
 * Shows a speech bubble whose text types itself out character by character, optionally after a
 * delay and stacked below a parent bubble, and later removes it with a fade or a timed destroy.
 * Assigning Text wraps it into lines of about 50 characters. Start shows the bubble right away
 * when AutoShow is set; otherwise the bubble stays inactive until Show is called. ShowDuration and
 * ReadTime estimate how long typing and reading take. FadeOut fades every child image and text
 * before raising the done callbacks and destroying the object.
 */
using System;
using System.Linq;
using Common.Ext;
using Common.Unity.Ext;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace App.View.Space
{
    public class SpeechBubbleView : MonoBehaviour
    {
        [SerializeField]
        private UnityEvent onDone = new UnityEvent();

        [SerializeField]
        private UnityEvent onShowed = new UnityEvent();

        public string Text
        {
            get => text;
            set => text = SplitText(value);
        }

        public UnityEvent OnDone => onDone;
        public UnityEvent OnShowed => onShowed;
        public bool Dequeued;
        public long Index;

        [SerializeField]
        private string text;

        [SerializeField]
        private float readWordDuration = 0.75f;

        [SerializeField]
        private float showDelay = 0.0f;

        [SerializeField]
        private float showCharDuration = 0.035f;

        [SerializeField]
        private float fadeOutDuration = 1f;

        [SerializeField]
        private TextMeshProUGUI uiText;

        public SpeechBubbleView Parent { get => parent; set => parent = value; }
        public bool AutoShow { get => autoShow; set => autoShow = value; }
        public float ShowDelay { get => showDelay; set => showDelay = value; }
        public bool IsShowed => showed;
        public float ReadTime => GetReadTime();
        /// <summary>
        /// Typing time counts only letters and digits: 20 of them at 0.035 seconds each take 0.7
        /// seconds.
        /// </summary>
        public float ShowDuration => text.ToCharArray().Count(c => Char.IsLetter(c) || Char.IsDigit(c)) * showCharDuration;

        /// <summary>
        /// Multiplies the preferred text height by the line count, which is the number of newlines
        /// plus one.
        /// </summary>
        public float Height => uiText.GetPreferredValues().y * (text.Count(c => c == '\n') + 1);

        private SpeechBubbleView parent;

        [SerializeField]
        private bool autoShow = true;

        private bool showed = false;

        private float GetReadTime()
        {
            // Each word is costed as follows: one character costs nothing, fewer than 3 costs half
            // the base, more than 10 costs one and a half times the base, and any other length
            // costs the base. "hi there friend" gives 0.375 + 0.75 + 0.75 = 1.875 seconds, and the
            // total is never below readWordDuration.
            return Mathf.Max(text.Split(' ')
                .Select(s => s.Length == 1 ? 0 : s.Length < 3 ? readWordDuration * 0.5f : s.Length > 10 ? readWordDuration * 1.5f : readWordDuration)
                .Sum(), readWordDuration);
        }

        private void Start()
        {
            if (autoShow)
            {
                Show();
            }
            else
            {
                // Without AutoShow the bubble waits hidden for an explicit Show call.
                gameObject.SetActive(false);
            }
        }

        public void Show(Action onEnd = null)
        {
            // Empty text shows nothing and schedules no destroy.
            if (text != String.Empty)
            {
                if (showDelay > 0)
                {
                    // The delay follows the game's time scale, since ignoreTimeScale is passed as
                    // false.
                    DOVirtual.DelayedCall(showDelay, () =>
                    {

                        gameObject.SetActive(true);

                        if (parent != null)
                        {
                            var v = parent.uiText.GetPreferredValues();
                            v.y += 8;


                            var pos = parent.transform.position;

                            // Places this bubble below the parent by the parent's text height plus
                            // 8 pixels, converted to relative units.
                            pos.y -= v.PixelToRelative().y;

                            transform.position = pos;
                        }

                        Show(text, onEnd);
                    }, false);
                }
                else
                {
                    gameObject.SetActive(true);

                    if (parent != null)
                    {
                        var v = parent.uiText.GetPreferredValues();
                        v.y += 8;


                        var pos = parent.transform.position;

                        pos.y -= v.PixelToRelative().y;

                        transform.position = pos;
                    }

                    Show(text, onEnd);
                }

                // The bubble is destroyed 12 seconds after it is due to appear, whether or not
                // FadeOut has run.
                Destroy(gameObject, showDelay + 12);
            }
        }

        private string SplitText(string text)
        {
            var charCount = 0;
            var maxLineLength = 50;
            var lines = text.Split(' ').GroupBy(w => (charCount += w.Length + 1) / maxLineLength).Select(g => string.Join(" ", g));
            return string.Join("\n", lines);
        }

        public void Show(string text, Action onEnd = null)
        {
            OnShowed?.Invoke();

            showed = true;

            // Starts from a blank so that DOText types the whole string from the beginning.
            uiText.text = " ";

            // Text already stored through the setter is used as is, and any other string is
            // wrapped first. The duration always comes from the stored text, even when a different
            // string is passed.
            uiText.DOText(text == this.text ? text : SplitText(text), ShowDuration).SetEase(Ease.Linear).OnComplete(() =>
            {
                onEnd?.Invoke();
            });
        }

        public void FadeOut(float delay, Action onDone = null)
        {
            if (gameObject.activeSelf)
            {
                GetComponentsInChildren<Image>().ForEach(image => image.DOFade(0, fadeOutDuration).SetDelay(delay).SetEase(Ease.Linear));
                GetComponentsInChildren<TextMeshProUGUI>().ForEach(txt => txt.DOFade(0, fadeOutDuration).SetDelay(delay).SetEase(Ease.Linear));

                // The extra 0.1 seconds lets the fades finish before the passed callback, the
                // onDone event and the destroy run, in that order.
                this.StartCoroutine(Utils.SetTimeout(() =>
                {
                    onDone?.Invoke();
                    this.onDone?.Invoke();
                    Destroy(gameObject);
                }, delay + fadeOutDuration + 0.1f));
            }
        }
    }
}
