/*
 * Keeps a set of highlight elements registered through Add and Remove, and highlights them by
 * code, by tag or by a given GameObject. Most entry points first clear every current highlight, so
 * usually only one target is lit at a time. Completion flows back through callbacks that each
 * element invokes when its highlight finishes. Hightlight chains a list of steps, where each
 * element's completion callback starts the next step through the recursive local function Done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Ext;
using Common.Unity;
using UnityEngine;
using Utils = Common.Ext.Utils;

// ReSharper disable once CheckNamespace
namespace Common.View
{
    public class HighlightManager : AbstractComponent
    {
        /// <summary>
        /// Registered elements are held in a hash set, so adding one element twice keeps a single
        /// entry. The set has no defined order, so when several active elements share a code, which
        /// one Get returns is not fixed.
        /// </summary>
        private readonly ISet<HighlightElement> _elements = new HashSet<HighlightElement>();

        [SerializeField] private Sprite sprite;
        [SerializeField] private Color spriteColor;

        public Sprite Sprite
        {
            get => sprite;
            set => sprite = value;
        }

        public Color SpriteColor
        {
            get => spriteColor;
            set => spriteColor = value;
        }

        public void Each(Action<HighlightElement> onEach)
        {
            _elements.ForEach(onEach);
        }

        public void Add(HighlightElement element)
        {
            _elements.Add(element);
        }

        public void Remove(HighlightElement element)
        {
            _elements.Remove(element);
        }

        private void OnDestroy()
        {
            _elements.Clear();
        }

        /// <summary>
        /// Skips elements whose GameObject is inactive in the hierarchy, then returns the first
        /// case-insensitive code match, or null if there is none; "Start" matches an element coded
        /// "START".
        /// </summary>
        private HighlightElement Get(string code)
        {
            return _elements
                .Where(element => element.gameObject.activeInHierarchy)
                .FirstOrDefault(element => element.Code.Equals(code, StringComparison.OrdinalIgnoreCase));
        }

        // ReSharper disable once MethodOverloadWithOptionalParameter
        public void Hightlight(
            HighlightElementStep[] steps,
            Action<HighlightElementStep> onStepDone,
            Action onAllDone = null)
        {
            UnhighlightAll();

            // The index starts at -1 so that the first Done(null) call advances it to 0.
            var step = -1;

            void Done(HighlightElement element)
            {
                // Ends the chain after the last step: with 3 steps this fires when step is 2. With
                // an empty array, -1 equals Length - 1, so onAllDone fires at once.
                if (step == steps.Length - 1)
                {
                    onAllDone?.Invoke();
                    return;
                }

                HighlightElementStep it;

                it = steps[++step];

                // Code wins over Tag. The next step runs only when the highlighted element reports
                // done, so element callbacks drive the sequence rather than a loop.
                if (!string.IsNullOrEmpty(it.Code))
                {
                    HighlightByCode(it.Code, highlightElement =>
                    {
                        onStepDone?.Invoke(it);
                        Done(highlightElement);
                    });
                    return;
                }

                if (!string.IsNullOrEmpty(it.Tag))
                {
                    HightlightByTag(it.Tag, highlightElement =>
                    {
                        onStepDone?.Invoke(it);
                        Done(highlightElement);
                    });
                    return;
                }

                // A step with neither code nor tag completes immediately and recurses
                // synchronously, passing the previous element along.
                onStepDone?.Invoke(it);

                Done(element);
            }

            Done(null);
        }

        /// <summary>
        /// Highlights every active element carrying the tag at the same time. Each element's
        /// completion invokes onDone and then clears all highlights.
        /// </summary>
        public void HightlightByTag(string tag, Action<HighlightElement> onDone = null)
        {
            UnhighlightAll();

            _elements
                .Where(element => element.gameObject.activeInHierarchy)
                .Where(element => element.Tags.Contains(tag))
                .ForEach(element =>
                {
                    element.Highlight(highlightElement =>
                    {
                        onDone?.Invoke(highlightElement);
                        UnhighlightAll();
                    });
                });
        }

        // ReSharper disable once MethodOverloadWithOptionalParameter
        public HighlightElement Highlight(GameObject gObject, Action<HighlightElement> onDone)
        {
            // The completion callback clears all highlights, notifies the caller, unhighlights
            // this element and destroys only the HighlightElement component, not the GameObject.
            var h = gObject.GetComponentOrCreate<HighlightElement>();
            h.Highlight(element =>
            {
                UnhighlightAll();
                onDone?.Invoke(h);
                h.Unhighlight(false);
                Destroy(h);
            });

            return h;
        }

        // ReSharper disable once MethodOverloadWithOptionalParameter
        public HighlightElement HighlightByCode(string code, Action<HighlightElement> onDone = null,
            bool append = false)
        {
            // When append is true, existing highlights stay, and on completion only this element
            // is unhighlighted instead of all of them.
            if (!append)
                UnhighlightAll();

            var element = Get(code);

            // A Unity object tests false when it is null or destroyed. A missing code logs a
            // warning and returns null, and onDone is not called.
            if (element)
                element.Highlight(highlightElement =>
                {
                    if (append)
                        highlightElement.Unhighlight(false);
                    else
                        UnhighlightAll();
                    onDone?.Invoke(highlightElement);
                });
            else
                Debug.LogWarning($"Cannot hightlight '{code}', is not found");

            return element;
        }

        public void UnhighlightAll(float delay = 0f)
        {
            // Delays above 0.01 seconds are deferred through a coroutine that re-enters with no
            // delay. Smaller values, such as 0 or 0.005, clear at once.
            if (delay > 0.01f)
            {
                StartCoroutine(Utils.SetTimeout(() => { UnhighlightAll(); }, delay));
                return;
            }

            _elements.ForEach(element => { element.Unhighlight(false); });
        }
    }
}
