/*
 * Keeps a vertical stack of message views: Push clones a hidden template into the layout and
 * animates its text, and Pull removes the oldest by sliding the container up, then restoring its
 * position and destroying the view. A pulling flag makes calls that arrive mid-slide retry every
 * quarter second, and Timelife values drive a chain of timed pulls.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using App.Game;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace App.View {
    
    public class DialogueView : AbstractComponent
    {
        [Member("Messages", Required = true)]
        VerticalLayoutGroup messages;
        
        [Member("Messages.Item", Required = true)]
        DialogueItemView messageItemTemplate;

        /// <summary>
        /// Parallel queues: itemViews[i] displays items[i], and every add and remove touches both
        /// so their counts stay equal.
        /// </summary>
        readonly LinkedList<DialogueItemView> itemViews = new();
        readonly LinkedList<DialogueMessage> items = new();

        /// <summary>
        /// Set for the whole of a Pull; while it is set, Push and Pull defer themselves instead of
        /// touching the lists.
        /// </summary>
        bool pulling;

        protected override void Awake() {
            base.Awake();
            Clear();
        }

        /// <summary>
        /// Destroys all children except the hidden template and resets state; Awake calls it so the
        /// view starts empty.
        /// </summary>
        public void Clear() {
            Initialize();
            messageItemTemplate.gameObject.SetActive(false);
            messages.transform.Clear(tr => messageItemTemplate.transform != tr);
            itemViews.Clear();
            items.Clear();
            pulling = false;
        }
        
        public UniTask Push(DialogueMessage message, bool animated = true, Action onDone = null)
        {
            var task = new UniTaskCompletionSource();

            // Without a template or container, the task is cancelled rather than left pending.
            if (messageItemTemplate == null || messages == null)         
            {
                task.TrySetCanceled();
                return task.Task;
            }

            if (pulling)
            {
                // The retry is a new Push whose onDone completes this task, so callers await one
                // task across all retries.
                GM.AfterSeconds(.25f, () => Push(message, animated, () =>
                                                               {
                                                                   task.TrySetResult();
                                                                   onDone?.Invoke();
                                                               }));
                return task.Task;
            }
            
            // Caps the stack at 12; the unanimated Pull runs its callback synchronously, so
            // pulling is false again before the new view is made.
            if (items.Count >= 12) {
                Pull(null, false);
            }

            var view = Instantiate(messageItemTemplate, messages.transform);
            view.Right = message.Right;
            view.gameObject.SetActive(true);
            
            // Forces layout now so the new view is sized before it animates.
            LayoutRebuilder.ForceRebuildLayoutImmediate(messages.GetComponent<RectTransform>());
            
            message.OnShow?.Invoke();

            if (animated) {
                view.Animate(message.Text, 1f, () =>
                {
                    task.TrySetResult();
                    onDone?.Invoke();
                    LayoutRebuilder.ForceRebuildLayoutImmediate(messages.GetComponent<RectTransform>());
                    message.OnShown?.Invoke();
                });
            }
            else {
                task.TrySetResult();
                onDone?.Invoke();
            }
            itemViews.AddLast(view);

            items.AddLast(message);
            
            // Only a first message starts the timer; later ones are timed by the reschedule in
            // Pull's callback.
            if (items.Count == 1 && message.Timelife.HasValue) {
                GM.AfterSeconds(message.Timelife.Value, () => Pull(null, true));
            }

            return task.Task;
        }

        public UniTask<DialogueItemView> Pull(Action<DialogueItemView> onDone = null, bool animated = true) 
        {
            var task = new UniTaskCompletionSource<DialogueItemView>();        
            
            if (pulling) {
                GM.AfterSeconds(.25f, () => Pull(onDone: view => {
                                                          task.TrySetResult(view);
                                                          onDone?.Invoke(view);
                                                      }, true));
                return task.Task;
            }
            
            if (itemViews.Count == 0) {
                task.TrySetResult(null);
                onDone?.Invoke(null);
            } else {
                pulling = true;
                
                var first = itemViews.First.Value;
                var message = items.First.Value;
                
                itemViews.RemoveFirst();
                items.RemoveFirst();

                // Lift equals the view's height plus one layout gap, which is the space the view
                // occupies.
                var lift = first.Size.y + messages.spacing;
                
                var messageRectTransform = messages.GetComponent<RectTransform>();
                var initialPosition = messageRectTransform.anchoredPosition;
                
                if (animated) {
                    first.FadeOut(1f);
                    messageRectTransform
                        .DOAnchorPosY(lift, 1f)
                        .SetRelative()
                        .OnComplete(Callback);
                }
                else {
                    Callback();
                }

                void Callback() {
                    // Restoring the offset as the view is destroyed leaves the remaining views
                    // where the slide put them.
                    messageRectTransform.anchoredPosition = initialPosition;
                    task.TrySetResult(first);
                    onDone?.Invoke(first);
                    message.OnHide?.Invoke();
                    DestroyImmediate(first.gameObject);

                    if (items.Count > 0 && items.First.Value.Timelife.HasValue) {
                        var timelife = items.First.Value.Timelife.Value;
                        var count = items.Count;
                        // Shortens the delay as the backlog grows: with a Timelife of 4s, 10 or
                        // more remaining gives 0.2s, 7–9 gives 0.6s, 4–6 gives 1.2s, and fewer
                        // keeps 4s.
                        if (count >= 7) {
                            if (count >= 10)
                                timelife *= .05f;
                            else 
                                timelife *= .15f;
                        }
                        else if (count >= 4) {
                            timelife *= .3f;            
                        }
                        GM.AfterSeconds(timelife, () => Pull(null, true));
                    }
                    
                    // Cleared last, so a Push or Pull issued from onDone or OnHide still defers a
                    // quarter second.
                    pulling = false;
                }
            }

            return task.Task;
        }
    }
}
