/*
 * Opens and closes a two-part Unity slot with DOTween. It moves topPart by +partTopOffset and
 * bottomPart by -partBottomOffset from rest positions captured in Start, then moves them back. A
 * single tween completion callback does all the state work: it calls the caller's callback and the
 * serialized event and updates _opened, and on opening it slides each queued object out. Objects
 * are queued through AddObject and are pulled once per completed open, after which the queue is
 * replaced.
 */
using System;
using System.Collections.Generic;
using Common.Audio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace App.BehaviourX.Table
{
    public class TableSlot : MonoBehaviour
    {
        [SerializeField] private Transform topPart;
        [SerializeField] private Transform bottomPart;
        /// <summary>
        /// Added to the top rest position while partBottomOffset is subtracted from the bottom one,
        /// so positive offsets push the halves apart.
        /// </summary>
        [SerializeField] private Vector2 partTopOffset = new(0f, 1f);
        [SerializeField] private Vector2 partBottomOffset = new(0f, 1f);

        [SerializeField] private Transform containPoint;
        /// <summary>
        /// Tween target for pulled objects; PullObject reads it without a null check, so it must be
        /// set whenever objects are queued.
        /// </summary>
        [SerializeField] private Transform pullOutPoint;

        [SerializeField] private float animationDuration = 0.5f;
        [SerializeField] private Ease animationEase = Ease.Linear;
        /// <summary>
        /// Pulled on the next completed open, then replaced by a new empty list.
        /// </summary>
        [SerializeField] private List<Transform> objects;

        [SerializeField] private SFX openingSFX;
        [SerializeField] private SFX closingSFX;

        [SerializeField] private SFX pullOutSFX;

        [SerializeField] private UnityEvent onOpened;
        [SerializeField] private UnityEvent onClosed;
        [SerializeField] private UnityEvent onOpening;
        [SerializeField] private UnityEvent onClosing;

        /// <summary>
        /// Changes only inside tween completion callbacks, so it stays false while opening animates
        /// and true while closing animates.
        /// </summary>
        public bool IsOpened => _opened;
        public UnityEvent OnOpened => onOpened;
        public UnityEvent OnClosed => onClosed;
        public UnityEvent OnOpening => onOpening;
        public UnityEvent OnClosing => onClosing;

        /// <summary>
        /// World-space rest positions stored as Vector2, so z is dropped and the tweens move the
        /// parts to z 0.
        /// </summary>
        private Vector2 _topPartPosition;
        private Vector2 _bottomPartPosition;

        /// <summary>
        /// Example: with top rest (2,3), bottom rest (2,1) and both offsets (0,1), the open
        /// positions are (2,4) and (2,0).
        /// </summary>
        private Vector2 _topPartOpenPosition => _topPartPosition + partTopOffset;
        private Vector2 _bottomPartOpenPosition => _bottomPartPosition - partBottomOffset;

        private bool _opened;

        /// <summary>
        /// A missing part keeps a rest position of (0,0) and is also skipped by the tweens.
        /// </summary>
        private void Start()
        {
            if (topPart)
            {
                _topPartPosition = topPart.position;
            }

            if (bottomPart)
            {
                _bottomPartPosition = bottomPart.position;
            }
        }

        public void AddObject(Transform obj)
        {
            objects.Add(obj);
        }

        /// <summary>
        /// Close only starts its animation and returns, so the list empties before the halves
        /// finish closing.
        /// </summary>
        public void Clear()
        {
            Close();
            objects.Clear();
        }

        public void Toggle()
        {
            Toggle(null);
        }

        public void Toggle(Action onDone)
        {
            if (!_opened)
            {
                Open(onDone);
            }
            else
            {
                Close(onDone);
            }
        }

        public void Open()
        {
            Open(null);
        }

        /// <summary>
        /// If the slot is already open, only the caller's callback runs, with no events, sound or
        /// pulling. The completion callback is attached to the top tween, or to the bottom tween
        /// when there is no top part, so it runs once; both tweens share duration and ease. With
        /// neither part assigned, no callback fires and _opened stays false.
        /// </summary>
        public void Open(Action onOpened)
        {
            if (!_opened)
            {
                onOpening?.Invoke();

                if (openingSFX)
                {
                    openingSFX.Play(gameObject);
                }

                // Runs the caller's callback, then the serialized event, then sets the flag, so
                // both callbacks still see IsOpened as false.
                TweenCallback callBack = () =>
                {
                    onOpened?.Invoke();
                    // this. selects the UnityEvent field, not the parameter of the same name.
                    this.onOpened?.Invoke();
                    _opened = true;
                    PullObjects();
                };

                if (topPart)
                {
                    topPart.DOMove(_topPartOpenPosition, animationDuration)
                        .SetEase(animationEase)
                        .OnComplete(callBack);
                }

                if (bottomPart)
                {
                    var tween = bottomPart.DOMove(_bottomPartOpenPosition, animationDuration)
                        .SetEase(animationEase);

                    if (!topPart)
                    {
                        tween.OnComplete(callBack);
                    }
                }
            }
            else
            {
                onOpened?.Invoke();
            }
        }

        public void Close()
        {
            Close(null);
        }

        /// <summary>
        /// Mirrors Open but targets the rest positions and pulls nothing; when already closed, only
        /// the caller's callback runs.
        /// </summary>
        public void Close(Action onClosed)
        {
            if (_opened)
            {
                onClosing?.Invoke();

                if (closingSFX)
                {
                    closingSFX.Play(gameObject);
                }

                TweenCallback callBack = () =>
                {
                    onClosed?.Invoke();
                    this.onClosed?.Invoke();
                    _opened = false;
                };

                if (topPart)
                {
                    topPart.DOMove(_topPartPosition, animationDuration)
                        .SetEase(animationEase)
                        .OnComplete(callBack);
                }

                if (bottomPart)
                {
                    var tween = bottomPart.DOMove(_bottomPartPosition, animationDuration)
                        .SetEase(animationEase);

                    if (!topPart)
                    {
                        tween.OnComplete(callBack);
                    }
                }
            }
            else
            {
                onClosed?.Invoke();
            }
        }

        /// <summary>
        /// For a SpriteRenderer, shows it only inside masks and gives it the top part's sorting
        /// layer with an order one lower, falling back to the bottom part and otherwise keeping its
        /// own; a top part at order 10 puts the object at 9.
        /// </summary>
        public void PullObject(Transform obj)
        {
            var onDone = new Action(() =>
            {
            });

            if (obj.TryGetComponent(out SpriteRenderer spriteRenderer))
            {
                spriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;

                int parentRenderOrder = spriteRenderer.sortingOrder;
                int orderLayer = spriteRenderer.sortingLayerID;

                if (topPart && topPart.TryGetComponent<SpriteRenderer>(out var topPartSpriteRenderer))
                {
                    orderLayer = topPartSpriteRenderer.sortingLayerID;
                    parentRenderOrder = topPartSpriteRenderer.sortingOrder - 1;
                }
                else if (bottomPart && bottomPart.TryGetComponent<SpriteRenderer>(out var bottomPartSpriteRenderer))
                {
                    orderLayer = bottomPartSpriteRenderer.sortingLayerID;
                    parentRenderOrder = bottomPartSpriteRenderer.sortingOrder - 1;
                }


                spriteRenderer.sortingLayerID = orderLayer;
                spriteRenderer.sortingOrder = parentRenderOrder;
            }

            if (containPoint)
            {
                obj.transform.position = containPoint.position;
            }

            // Fixed 0.75 seconds, independent of animationDuration.
            obj.transform.DOMove(pullOutPoint.position, 0.75f)
                .OnComplete(() => { onDone?.Invoke(); });
        }

        /// <summary>
        /// The sound plays once per batch and only if something was pulled; the list is replaced
        /// either way.
        /// </summary>
        public void PullObjects()
        {
            if (objects != null && objects.Count > 0)
            {
                foreach (var obj in objects)
                {
                    PullObject(obj);
                }

                if (pullOutSFX)
                {
                    pullOutSFX.Play(gameObject);
                }
            }

            objects = new List<Transform>();
        }
    }
}
