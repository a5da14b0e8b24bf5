/*
 * Plays a cutscene built from child objects, each driven by an Animator state and/or
 * DOTweenAnimation components, forward on open and backward on close. Completion is timed rather
 * than event-driven: each call starts a coroutine timeout that fires its callback after a set
 * duration. Current refers to the most recently awakened instance.
 */
using System;
using Common.Ext;
using DG.Tweening;
using UnityEngine;

namespace Systems
{
    public class CutScene : MonoBehaviour
    {
        [SerializeField] private float openDuration = 5f;
        [SerializeField] private float closeDuration = 5f;
        /// <summary>
        /// This holds the pending open callback; a non-null value means an opening has started but
        /// its callback has not fired yet.
        /// </summary>
        private Action OnOpen;

        private static CutScene current;
        [SerializeField] private GameObject[] destroyAfterLoad;
        private float time;
        
        public static CutScene Current => current;

        private void Awake()
        {
            // Each instance overwrites the static reference as it wakes, so Current points to the
            // last one awakened.
            current = this;
        }
        
        public void CleanUp()
        {
            foreach (var destroy in destroyAfterLoad)
            {
                DestroyImmediate(destroy);
            }
        }

        private static readonly int CloseTrigger = Animator.StringToHash("Close");
        private static readonly int OpenTrigger = Animator.StringToHash("Open");

        public void Open(Action onFinish = null)
        {
            OnOpen = onFinish;
            
            foreach (Transform child in transform)
            {
                if (child.TryGetComponent<Animator>(out var animator))
                {
                    animator.speed = 1;
                    animator.Play("OpenAnimation");
                }
                
                child
                    .GetComponents<DOTweenAnimation>()
                    .ForEach(tweenAnimation =>
                    {
                        // DORestart rewinds each tween to its start, so reopening replays it from
                        // the beginning.
                        tweenAnimation.DORestart();
                        tweenAnimation.DOPlay();
                    });
            }
            
            StartCoroutine(Utils.SetTimeout(() =>
            {
                OnOpen?.Invoke();
                // The callback is cleared after it fires, so whichever timeout runs second, from
                // Open or from Complete, finds nothing left to invoke.
                OnOpen = null;
            }, openDuration));
        }

        public void Close(Action onFinish = null)
        {
            foreach (Transform child in transform)
            {
                if (child.TryGetComponent<Animator>(out var animator))
                {
                    animator.speed = 1;
                    animator.Play("CloseAnimation");
                }

                child
                    .GetComponents<DOTweenAnimation>()
                    .ForEach(tweenAnimation =>
                    {
                        // Close plays the open tweens in reverse and leaves the pending open
                        // callback untouched.
                        tweenAnimation.DOPlayBackwards();
                    });
            }

            StartCoroutine(Utils.SetTimeout(() =>
            {
                onFinish?.Invoke();
            }, closeDuration));
        }

        public void Complete()
        {
            foreach (Transform child in transform)
            {
                if (child.TryGetComponent<Animator>(out var animator))
                {
                    // An effectively unbounded speed makes each Animator jump to the end of its
                    // current state.
                    animator.speed = int.MaxValue;
                }
            }
            
            // Complete gives the sped-up animators half a second, then fires the pending open
            // callback early unless it has already fired.
            StartCoroutine(Utils.SetTimeout(() =>
            {
                OnOpen?.Invoke();
                OnOpen = null;
            }, 0.5f));
        }

        public bool IsNotOpened()
        {
            // Returns true while an Open callback is still waiting to fire.
            return OnOpen != null;
        }
    }
}
