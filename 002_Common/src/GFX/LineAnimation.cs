/*
 * Draws a polyline one segment at a time. Each segment gets a child object with a copy of this
 * object's LineRenderer, and its end point is tweened with DOTween from start to end. The finished
 * tween calls AddNextLine for the following segment. Total Duration is split between segments in
 * proportion to their length. Start must run before Animate or StopAnimation, since both use the
 * LineRenderer it finds or adds.
 */
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.Events;

namespace Common.GFX
{
    public class LineAnimation : MonoBehaviour
    {
        [SerializeField] private Vector2[] points;
        [SerializeField] private Vector2 offset;
        [SerializeField] private float duration = 5;
        [SerializeField] private float delay;
        [SerializeField] private Ease ease = Ease.Linear;
        [SerializeField] private bool playAtStart;
        [SerializeField] private UnityEvent onComplete;

        /// <summary>
        /// One child per drawn segment, so the count is also the index of the next segment's start
        /// point.
        /// </summary>
        private readonly List<GameObject> lines = new();
        private LineRenderer lineRenderer;
        private TweenerCore<Vector3, Vector3, VectorOptions> tweenerCore;
        /// <summary>
        /// Total polyline length, used to share Duration between segments.
        /// </summary>
        private float distance;

        public Vector2[] Points
        {
            get => points;
            set => points = value;
        }

        public UnityEvent OnComplete => onComplete;

        public bool PlayAtStart
        {
            get => playAtStart;
            set => playAtStart = value;
        }

        /// <summary>
        /// The offset applies to all points
        /// </summary>
        public Vector2 Offset
        {
            get => offset;
            set => offset = value;
        }

        public float Duration
        {
            get => duration;
            set => duration = value;
        }

        public float Delay
        {
            get => delay;
            set => delay = value;
        }

        private void Start()
        {
            if (!TryGetComponent(out lineRenderer))
            {
                lineRenderer = gameObject.AddComponent<LineRenderer>();
            }

            // The object's own renderer draws nothing; it serves only as a template for the
            // segment copies.
            lineRenderer.positionCount = 0;

            if (playAtStart)
            {
                Animate();
            }
        }

        public void Animate()
        {
            // Clears any earlier run, including a pending delayed start, before restarting from
            // the first point.
            StopAnimation();
            distance = 0;
            // Points (0,0), (3,0), (3,4) give a distance of 3 + 4 = 7.
            for (var i = 1; i < points.Length; i++)
            {
                distance += Vector2.Distance(points[i - 1], points[i]);
            }

            if (delay > 0)
            {
                // The delayed start is scheduled by method name so that StopAnimation can cancel
                // it.
                Invoke(nameof(AddNextLine), delay);
            }
            else
            {
                AddNextLine();
            }
        }

        public void StopAnimation()
        {
            CancelInvoke(nameof(AddNextLine));
            if (tweenerCore != null)
            {
                tweenerCore.Kill();
                tweenerCore = null;
            }

            lineRenderer.positionCount = 0;
            foreach (var line in lines)
            {
                Destroy(line);
            }

            lines.Clear();
        }

        private void AddNextLine()
        {
            // Finished once there are points.Length - 1 segments; with fewer than two points,
            // onComplete fires at once.
            if (lines.Count + 1 >= points.Length)
            {
                onComplete?.Invoke();
                return;
            }

            var start = points[lines.Count];
            var end = points[lines.Count + 1];
            start += offset;
            end += offset;

            var lineGo = new GameObject($"[line #{lines.Count + 1}]");
            lineGo.transform.parent = transform;

            // CopyComponent copies only public fields, while LineRenderer settings are properties,
            // so the ones that matter are copied explicitly.
            var subLineRenderer = CopyComponent(lineRenderer, lineGo);
            subLineRenderer.textureMode = lineRenderer.textureMode;
            subLineRenderer.materials = lineRenderer.materials;
            subLineRenderer.widthMultiplier = lineRenderer.widthMultiplier;
            subLineRenderer.widthCurve = lineRenderer.widthCurve;
            subLineRenderer.sortingLayerID = lineRenderer.sortingLayerID;
            subLineRenderer.sortingOrder = lineRenderer.sortingOrder;
            subLineRenderer.positionCount = 2;
            subLineRenderer.SetPosition(0, start);
            // Both ends start at the start point, so the segment grows from zero length as the
            // tween moves point 1.
            subLineRenderer.SetPosition(1, start);

            // Example: a 3-unit segment of a 7-unit line with Duration 5 gets 5 × 3 / 7 ≈ 2.14 s.
            var lineDuration = Vector2.Distance(start, end) * duration / distance;
            lines.Add(lineGo);
            // The tween is kept so StopAnimation can kill it; its completion callback chains to
            // the next segment.
            tweenerCore = DOTween.To(() => subLineRenderer.GetPosition(1), value => subLineRenderer.SetPosition(1, value), end, lineDuration)
                .SetEase(ease)
                .OnComplete(() =>
                {
                    // Cleared before chaining so that the next tween's handle replaces it.
                    tweenerCore = null;
                    AddNextLine();
                })
                .Play();
        }

        /// <summary>
        /// Adds a component of the original's runtime type to destination and copies the public
        /// instance fields returned by Type.GetFields through reflection.
        /// </summary>
        private T CopyComponent<T>(T original, GameObject destination) where T : Component
        {
            System.Type type = original.GetType();
            var copy = destination.AddComponent(type);
            var fields = type.GetFields();
            foreach (var field in fields)
            {
                field.SetValue(copy, field.GetValue(original));
            }

            return copy as T;
        }

        public void Clear()
        {

        }
    }
}
