/*
 * Queues text bubbles, shows them one at a time as a vertical stack, and hides them oldest first
 * after a reading delay. Say splits text into phrases and enqueues one child bubble per phrase. A
 * repeating Cycle shows the head of the pending queue below the earlier bubbles and schedules its
 * hide. Hiding slides the remaining bubbles up and shrinks the stored stack height once the fade
 * ends. An optional linked view shares stack height, busy state and read time, so two views can
 * stack together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Ext;
using Common.Unity.Ext;
using DG.Tweening;
using UnityEngine;

namespace App.View.Space {
    public class SpeechView : MonoBehaviour {
        [SerializeField]
        private SpeechBubbleView speechBubbleView;

        [SerializeField]
        private SpeechView dependencySpeechView;

        [SerializeField]
        private float space = 8;

        /// <summary>
        /// Bubbles from Say that are not yet shown; the second queue holds shown bubbles waiting to
        /// hide, oldest at the head.
        /// </summary>
        private readonly Queue<SpeechBubbleView> speechBubbles = new Queue<SpeechBubbleView>();
        private readonly Queue<SpeechBubbleView> showedSpeechBubbles = new Queue<SpeechBubbleView>();

        /// <summary>
        /// Stays true while a show animation runs; it blocks shows here and delays hides here and
        /// in any view linked to this one.
        /// </summary>
        private bool busy;

        private long lastIndex;

        public float ReadTime {
            get {
                // For example, shown bubbles with read times 2 and 3 plus a linked one with 1 give
                // 6 seconds.
                var readTime = showedSpeechBubbles.Where(view => view != null && view.IsShowed).Select(view => view.ReadTime)
                   .Sum();
                if (dependencySpeechView) {
                    readTime += dependencySpeechView.showedSpeechBubbles.Where(view => view != null && view.IsShowed)
                        .Select(view => view.ReadTime).Sum();
                }

                return readTime;
            }
        }

        /// <summary>
        /// Pixel height of the bubbles now stacked, which is where the next bubble goes.
        /// </summary>
        private float heightAllSpeech;

        private void Start() {
            InvokeRepeating(nameof(Cycle), 0.25f, 0.5f);
        }

        public void ClearAll(bool withDepenedency = true) {
            heightAllSpeech = 0;
            GetComponentsInChildren<SpeechBubbleView>().ForEach(view => { DestroyImmediate(view.gameObject); });
            speechBubbles.Clear();
            showedSpeechBubbles.Clear();
            // Passing false stops the linked view from clearing this view back, so two mutually
            // linked views don't recurse forever.
            if (withDepenedency && dependencySpeechView) {
                dependencySpeechView.ClearAll(false);
            }
        }

        private void OnDestroy() {
            CancelInvoke(nameof(Cycle));
        }

        public void Say(string text, Action<string> onShowed = null, Action<string> onHide = null,
            Action<string> onSay = null) {
            SpeechBubbleView lastBubble = null;
            // Each '|'-separated piece becomes its own bubble.
            var phrases = text.Split('|');
            for (var i = 0; i < phrases.Length; i++) {
                var phrase = phrases[i];
                lastIndex++;
                var bubbleView = lastBubble = Instantiate(speechBubbleView, transform.position, Quaternion.identity,
                    transform);
                // For example, the third phrase here with a linked counter of 5 gets index 8.
                bubbleView.Index = lastIndex + (dependencySpeechView ? dependencySpeechView.lastIndex : 0);
                bubbleView.Text = phrase;
                bubbleView.AutoShow = false;
                bubbleView.OnShowed?.AddListener(() => { onSay?.Invoke(phrase); });
                speechBubbles.Enqueue(bubbleView);
            }

            // Whole-text callbacks go on the last phrase only, so they fire when the final piece
            // is shown or done.
            if (onShowed != null && speechBubbleView && lastBubble) {
                lastBubble.OnShowed.AddListener(() => { onShowed?.Invoke(text); });
            }

            if (onHide != null && speechBubbleView && lastBubble) {
                lastBubble.OnDone.AddListener(() => { onHide?.Invoke(text); });
            }
        }

        private bool ShowSpeechBubble(SpeechBubbleView speechBubble) {
            if (busy || !speechBubble)
                return false;
            busy = true;
            // Places the bubble below the stack: with space 8, a first bubble 20 pixels high grows
            // the stack to 28, so the next bubble moves down 28.
            speechBubble.transform.position -= new Vector3(0, heightAllSpeech).PixelToRelative();
            speechBubble.transform.SnapToPixel();
            heightAllSpeech += speechBubble.Height + space;
            if (dependencySpeechView) {
                dependencySpeechView.heightAllSpeech += speechBubble.Height + space;
            }

            // busy clears only when the show animation reports completion.
            speechBubble.Show(() => { busy = false; });
            return true;
        }

        private bool HideSpeechBubble(SpeechBubbleView bubbleView) {
            if (!bubbleView)
                return true;
            // While either view is showing, the hide retries every 0.5 seconds and returns false.
            if (busy || (dependencySpeechView != null && dependencySpeechView.busy)) {
                StartCoroutine(this.SetTimeout(() => { HideSpeechBubble(bubbleView); }, 0.5f));
                return false;
            }

            foreach (var speechBubbleView in showedSpeechBubbles) {
                if (speechBubbleView && !speechBubbleView.Dequeued) {
                    // Each remaining bubble slides up by the hidden bubble's height plus space
                    // over one second.
                    speechBubbleView.transform.DOMove(new Vector2(0, bubbleView.Height + space).PixelToRelative()
                            .SnapToPixel(), 1)
                        .SetRelative()
                        .SetEase(Ease.Linear);
                }
            }

            if (dependencySpeechView) {
                foreach (var speechBubbleView in dependencySpeechView.showedSpeechBubbles) {
                    if (speechBubbleView && !speechBubbleView.Dequeued) {
                        speechBubbleView.transform.DOMove(new Vector2(0, bubbleView.Height + space).PixelToRelative()
                                .SnapToPixel(), 1)
                            .SetRelative()
                            .SetEase(Ease.Linear);
                    }
                }
            }

            // Marking the dequeued bubble keeps later hides from moving it.
            var dequeued = showedSpeechBubbles.Dequeue();
            if (dequeued != null) {
                dequeued.Dequeued = true;
                bubbleView.FadeOut(0, () => {
                    // The stack height drops only after the fade ends and is clamped at zero, so
                    // bubbles shown during the fade still go below it.
                    heightAllSpeech -= bubbleView.Height + space;
                    if (heightAllSpeech < 0) {
                        heightAllSpeech = 0;
                    }

                    if (dependencySpeechView) {
                        dependencySpeechView.heightAllSpeech -= bubbleView.Height + space;
                        if (dependencySpeechView.heightAllSpeech < 0) {
                            dependencySpeechView.heightAllSpeech = 0;
                        }
                    }
                });
            }

            return true;
        }

        public void Cycle() {
            if (speechBubbles.Count <= 0 || busy)
                return;
            var bubbleView = speechBubbles.Peek();
            if (!ShowSpeechBubble(bubbleView))
                return;
            speechBubbles.Dequeue();
            showedSpeechBubbles.Enqueue(bubbleView);
            // ReadTime is read when the bubble is shown, so a bubble shown while others are
            // visible waits for their read times too.
            StartCoroutine(this.SetTimeout(() => { HideSpeechBubble(bubbleView); }, ReadTime));
        }
    }
}
