// Stand-in for DOTween's shortcuts (DOMove, DOScale, DOFade, DOText, DOShakePosition, DOKill…): each makes a tween of a property of its target, or controls the tweens of that target.
using System;
using System.Text;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>Builds the tweens the shortcuts return.</summary>
    internal static class Tweens
    {
        public static TweenerCore<T, T, TOptions> Make<T, TOptions>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, object target = null)
            where TOptions : struct =>
            DOTween.Add(new TweenerCore<T, T, TOptions>(getter, setter, endValue, duration)
            {
                target = target, capture = v => v, evaluate = Arith.Lerp, distance = Arith.Distance
            });

        /// <summary>A vector tween that moves one axis (0 x, 1 y, 2 z) and leaves the others as they are, or all with axis -1.</summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> Vector(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, object target, int axis, bool snapping)
        {
            var t = Make<Vector3, VectorOptions>(getter, setter, endValue, duration, target);
            t.evaluate = (a, b, e) =>
            {
                var v = Vector3.LerpUnclamped(a, b, e);
                if (axis >= 0)
                {
                    var current = getter();
                    current[axis] = v[axis];
                    v = current;
                }
                return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
            };
            if (axis >= 0) t.distance = (a, b) => Mathf.Abs(b[axis] - a[axis]);
            return t;
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> Vector2(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration, object target, int axis, bool snapping)
        {
            var t = Make<Vector2, VectorOptions>(getter, setter, endValue, duration, target);
            t.evaluate = (a, b, e) =>
            {
                var v = a + (b - a) * e;
                if (axis >= 0)
                {
                    var current = getter();
                    current[axis] = v[axis];
                    v = current;
                }
                return snapping ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : v;
            };
            if (axis >= 0) t.distance = (a, b) => Mathf.Abs(b[axis] - a[axis]);
            return t;
        }

        /// <summary>A colour tween of the alpha alone.</summary>
        public static TweenerCore<Color, Color, ColorOptions> Fade(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration, object target)
        {
            var t = Make<Color, ColorOptions>(getter, setter, new Color(0f, 0f, 0f, endValue), duration, target);
            t.evaluate = (a, b, e) =>
            {
                var c = getter();
                c.a = a.a + (b.a - a.a) * e;
                return c;
            };
            return t;
        }

        /// <summary>A tween through offsets from the start value (0 at both ends), for shakes and punches.</summary>
        public static Tweener Offsets(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3[] offsets, float duration, object target, bool snapping)
        {
            var t = Make<Vector3, VectorOptions>(getter, setter, Vector3.zero, duration, target);
            t.relative = true;
            t.evaluate = (a, b, e) =>
            {
                var at = Mathf.Clamp01(e) * (offsets.Length - 1);
                var i = Math.Min((int)at, offsets.Length - 2);
                var v = a + Vector3.LerpUnclamped(offsets[i], offsets[i + 1], at - i);
                return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
            };
            return t;
        }

        public static Vector3[] ShakeOffsets(float duration, Vector3 strength, int vibrato, float randomness, bool fadeOut)
        {
            var count = Math.Max(2, (int)(vibrato * duration));
            var offsets = new Vector3[count + 1];
            var angle = UnityEngine.Random.Range(0f, 360f);
            for (var i = 1; i < count; i++)
            {
                var decay = fadeOut ? 1f - (float)i / count : 1f;
                angle += 180f + UnityEngine.Random.Range(-randomness, randomness);
                var r = angle * Mathf.Deg2Rad;
                offsets[i] = new Vector3(Mathf.Cos(r) * strength.x, Mathf.Sin(r) * strength.y, UnityEngine.Random.Range(-1f, 1f) * strength.z) * decay;
            }
            return offsets;
        }

        public static Vector3[] PunchOffsets(Vector3 punch, float duration, int vibrato, float elasticity)
        {
            var count = Math.Max(2, (int)(vibrato * duration));
            var offsets = new Vector3[count + 1];
            for (var i = 1; i < count; i++)
            {
                var decay = 1f - (float)(i - 1) / count;
                offsets[i] = (i % 2 == 1 ? punch : -punch * Mathf.Clamp01(elasticity)) * decay;
            }
            return offsets;
        }

        /// <summary>The end text typed in over the start text: the first characters of the end text (tags kept whole
        /// when rich text is on), then the start text past as many shown characters, or scrambled characters.</summary>
        public static string Type(string from, string to, float progress, StringOptions options)
        {
            if (progress >= 1f) return to;
            var visible = Visible(to, options.richTextEnabled);
            var count = Mathf.RoundToInt(visible * Mathf.Clamp01(progress));
            var result = new StringBuilder();
            var shown = 0;
            for (var i = 0; i < to.Length && shown <= count; i++)
            {
                if (options.richTextEnabled && to[i] == '<' && to.IndexOf('>', i) is var close && close > i)
                {
                    result.Append(to, i, close - i + 1);
                    i = close;
                    continue;
                }
                if (shown == count) break;
                result.Append(to[i]);
                shown++;
            }
            if (options.scrambleMode != ScrambleMode.None)
                for (var i = count; i < visible; i++) result.Append(ScrambleChars[UnityEngine.Random.Range(0, ScrambleChars.Length)]);
            else
            {
                var start = 0;
                for (var skipped = 0; start < from.Length && skipped < count; start++)
                {
                    if (options.richTextEnabled && from[start] == '<' && from.IndexOf('>', start) is var close && close > start) start = close;
                    else skipped++;
                }
                result.Append(from, start, from.Length - start);
            }
            return result.ToString();
        }

        public static int Visible(string text, bool richText)
        {
            if (!richText) return text.Length;
            var count = 0;
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '<' && text.IndexOf('>', i) is var close && close > i) i = close;
                else count++;
            }
            return count;
        }

        public static readonly char[] ScrambleChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789".ToCharArray();
    }

    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Tweens.Vector(() => target.position, v => target.position = v, endValue, duration, target, -1, snapping);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            Tweens.Vector(() => target.position, v => target.position = v, new Vector3(endValue, 0f, 0f), duration, target, 0, snapping);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Tweens.Vector(() => target.position, v => target.position = v, new Vector3(0f, endValue, 0f), duration, target, 1, snapping);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false) =>
            Tweens.Vector(() => target.position, v => target.position = v, new Vector3(0f, 0f, endValue), duration, target, 2, snapping);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Tweens.Vector(() => target.localPosition, v => target.localPosition = v, endValue, duration, target, -1, snapping);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            Tweens.Vector(() => target.localPosition, v => target.localPosition = v, new Vector3(endValue, 0f, 0f), duration, target, 0, snapping);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) =>
            Tweens.Vector(() => target.localPosition, v => target.localPosition = v, new Vector3(0f, endValue, 0f), duration, target, 1, snapping);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
            Tweens.Vector(() => target.localScale, v => target.localScale = v, endValue, duration, target, -1, false);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleY(this Transform target, float endValue, float duration) =>
            Tweens.Vector(() => target.localScale, v => target.localScale = v, new Vector3(0f, endValue, 0f), duration, target, 1, false);

        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true) =>
            target.DOShakePosition(duration, new Vector3(strength, strength, 0f), vibrato, randomness, snapping, fadeOut);

        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true) =>
            Tweens.Offsets(() => target.localPosition, v => target.localPosition = v, Tweens.ShakeOffsets(duration, strength, vibrato, randomness, fadeOut), duration, target, snapping);

        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false) =>
            Tweens.Offsets(() => target.localPosition, v => target.localPosition = v, Tweens.PunchOffsets(punch, duration, vibrato, elasticity), duration, target, snapping);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Tweens.Vector2(() => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, target, -1, snapping);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            Tweens.Vector2(() => target.anchoredPosition, v => target.anchoredPosition = v, new Vector2(endValue, 0f), duration, target, 0, snapping);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false) =>
            Tweens.Vector2(() => target.anchoredPosition, v => target.anchoredPosition = v, new Vector2(0f, endValue), duration, target, 1, snapping);

        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration) =>
            Tweens.Make<float, FloatOptions>(() => target.alpha, v => target.alpha = v, endValue, duration, target);

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration) =>
            Tweens.Fade(() => target.color, c => target.color = c, endValue, duration, target);

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration) =>
            Tweens.Fade(() => target.color, c => target.color = c, endValue, duration, target);

        /// <summary>Types the text in over the duration (or at this many characters a second when speed-based).</summary>
        public static TweenerCore<string, string, StringOptions> DOText(this TMP_Text target, string endValue, float duration, bool richTextEnabled = true, ScrambleMode scrambleMode = ScrambleMode.None, string scrambleChars = null)
        {
            // The scrambleChars argument is never read: any ScrambleMode other than None draws
            // from the one fixed letter-and-digit set in Tweens.ScrambleChars. DOTween instead
            // picks the characters by mode (uppercase, lowercase, numerals or all) and uses
            // scrambleChars for the custom mode.
            var options = new StringOptions { richTextEnabled = richTextEnabled, scrambleMode = scrambleMode };
            var t = Tweens.Make<string, StringOptions>(() => target.text, v => target.text = v, endValue ?? "", duration, target);
            t.evaluate = (a, b, e) => Tweens.Type(a ?? "", b, e, options);
            t.distance = (a, b) => Tweens.Visible(b, richTextEnabled);
            return t;
        }

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        /// <summary>
        /// withCallbacks is ignored in this stub, and each found tween just gets Complete(). In
        /// DOTween, this flag decides whether a sequence's internal callbacks fire when it is
        /// completed.
        /// </summary>
        public static int DOComplete(this Component target, bool withCallbacks = false)
        {
            var found = DOTween.Find(target);
            foreach (var tween in found) tween.Complete();
            return found.Count;
        }

        public static int DORewind(this Component target, bool includeDelay = true)
        {
            var found = DOTween.Find(target);
            foreach (var tween in found) tween.Rewind(includeDelay);
            return found.Count;
        }
    }
}
