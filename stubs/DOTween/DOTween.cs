// Stand-in for DOTween's static entry point: keeps the live tweens and steps them once a frame from the frame loop (by Time.deltaTime, or unscaled for tweens set to independent update).
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static bool hooked;

        internal static T Add<T>(T tween) where T : Tween
        {
            if (!hooked)
            {
                hooked = true;
                EngineLoop.AddFrameHook(Step);
            }
            tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween) => tweens.Remove(tween);

        private static void Step()
        {
            foreach (var tween in tweens.ToArray())
            {
                // Every tween steps from the one frame hook, by scaled or unscaled time; DOTween
                // also has late, fixed and manual update types, which this stub does not tell
                // apart.
                try { tween.Update(tween.independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    tween.Kill(false, false);
                }
            }
        }

        /// <summary>The live tweens with the given id, or with it as id or target.</summary>
        internal static List<Tween> Find(object targetOrId, bool byId = false) =>
            tweens.Where(t => t.active && (Equals(t.id, targetOrId) || !byId && Equals(t.target, targetOrId))).ToList();

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            Tweens.Make<Vector3, VectorOptions>(getter, setter, endValue, duration);

        /// <summary>A tween of a value that lives only in the tween, handed to the setter at each step.</summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            var value = startValue;
            return Tweens.Make<float, FloatOptions>(() => value, v => { value = v; setter(v); }, endValue, duration);
        }

        public static Sequence Sequence(object target) => Add(new Sequence { target = target });

        /// <summary>Kills the tweens with this target or id; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            var found = Find(targetOrId);
            foreach (var tween in found) tween.Kill(complete);
            return found.Count;
        }

        /// <summary>The live tweens with this id, or null when there are none.</summary>
        public static List<Tween> TweensById(object id)
        {
            var found = Find(id, true);
            return found.Count > 0 ? found : null;
        }
    }

    /// <summary>The ease equations: progress 0..1 in, eased progress out.</summary>
    internal static class EaseCurve
    {
        /// <summary>
        /// Back eases always use this overshoot in this stub; DOTween's default is the same
        /// 1.70158, but there a tween can set its own through SetEase.
        /// </summary>
        private const float Overshoot = 1.70158f;

        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - MathF.Cos(t * MathF.PI / 2f);
                case Ease.OutSine: return MathF.Sin(t * MathF.PI / 2f);
                case Ease.InOutSine: return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                // Unset always gives OutQuad in this stub, while DOTween uses its settable default
                // ease, which is OutQuad unless it has been changed.
                case Ease.Unset:
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - MathF.Pow(1f - t, 3);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return MathF.Pow(t, 4);
                case Ease.OutQuart: return 1f - MathF.Pow(1f - t, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                case Ease.InQuint: return MathF.Pow(t, 5);
                case Ease.OutQuint: return 1f - MathF.Pow(1f - t, 5);
                case Ease.InOutQuint: return InOut(t, 5);
                case Ease.InExpo: return t <= 0f ? 0f : MathF.Pow(2f, 10f * t - 10f);
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
                case Ease.InOutExpo: return t <= 0f ? 0f : t >= 1f ? 1f : t < 0.5f ? MathF.Pow(2f, 20f * t - 10f) / 2f : (2f - MathF.Pow(2f, -20f * t + 10f)) / 2f;
                case Ease.InCirc: return 1f - MathF.Sqrt(1f - t * t);
                case Ease.OutCirc: return MathF.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.InOutCirc: return t < 0.5f ? (1f - MathF.Sqrt(1f - 4f * t * t)) / 2f : (MathF.Sqrt(1f - MathF.Pow(-2f * t + 2f, 2)) + 1f) / 2f;
                case Ease.InElastic: return t <= 0f || t >= 1f ? t : -MathF.Pow(2f, 10f * t - 10f) * MathF.Sin((t * 10f - 10.75f) * (2f * MathF.PI / 3f));
                case Ease.OutElastic: return t <= 0f || t >= 1f ? t : MathF.Pow(2f, -10f * t) * MathF.Sin((t * 10f - 0.75f) * (2f * MathF.PI / 3f)) + 1f;
                case Ease.InOutElastic: return t < 0.5f ? Evaluate(Ease.InElastic, t * 2f) / 2f : 0.5f + Evaluate(Ease.OutElastic, t * 2f - 1f) / 2f;
                case Ease.InBack: return (Overshoot + 1f) * t * t * t - Overshoot * t * t;
                case Ease.OutBack: return 1f + (Overshoot + 1f) * MathF.Pow(t - 1f, 3) + Overshoot * MathF.Pow(t - 1f, 2);
                case Ease.InOutBack: return t < 0.5f ? Evaluate(Ease.InBack, t * 2f) / 2f : 0.5f + Evaluate(Ease.OutBack, t * 2f - 1f) / 2f;
                case Ease.InBounce: return 1f - Evaluate(Ease.OutBounce, 1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                case Ease.Flash: return Flash(t, 2);
                // Any ease without a case here runs linear in this stub, while DOTween gives each
                // of its eases its own curve.
                default: return t;
            }
        }

        private static float InOut(float t, int power) => t < 0.5f ? MathF.Pow(2f, power - 1) * MathF.Pow(t, power) : 1f - MathF.Pow(-2f * t + 2f, power) / 2f;

        private static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) return n * (t -= 1.5f / d) * t + 0.75f;
            if (t < 2.5f / d) return n * (t -= 2.25f / d) * t + 0.9375f;
            return n * (t -= 2.625f / d) * t + 0.984375f;
        }

        /// <summary>Goes to the end and back <paramref name="flashes"/> times: it ends at the end value for an odd count, at the start for an even one.</summary>
        private static float Flash(float t, int flashes)
        {
            if (t >= 1f) return flashes % 2 == 1 ? 1f : 0f;
            var step = t * flashes;
            var k = (int)step;
            var f = step - k;
            return k % 2 == 0 ? f : 1f - f;
        }
    }

    /// <summary>Sums, differences and blends of the values tweens move (float, Vector2, Vector3, Color).</summary>
    internal static class Arith
    {
        public static T Add<T>(T a, T b) => (object)a switch
        {
            float x => (T)(object)(x + (float)(object)b),
            Vector2 x => (T)(object)(x + (Vector2)(object)b),
            Vector3 x => (T)(object)(x + (Vector3)(object)b),
            Color x => (T)(object)(x + (Color)(object)b),
            _ => b
        };

        public static T Sub<T>(T a, T b) => (object)a switch
        {
            float x => (T)(object)(x - (float)(object)b),
            Vector2 x => (T)(object)(x - (Vector2)(object)b),
            Vector3 x => (T)(object)(x - (Vector3)(object)b),
            Color x => (T)(object)(x - (Color)(object)b),
            _ => default
        };

        public static T Scale<T>(T a, float by) => (object)a switch
        {
            float x => (T)(object)(x * by),
            Vector2 x => (T)(object)(x * by),
            Vector3 x => (T)(object)(x * by),
            Color x => (T)(object)(x * by),
            _ => a
        };

        public static T Lerp<T>(T a, T b, float t) => Add(a, Scale(Sub(b, a), t));

        public static float Distance<T>(T a, T b) => (object)a switch
        {
            float x => Math.Abs((float)(object)b - x),
            Vector2 x => Vector2.Distance(x, (Vector2)(object)b),
            Vector3 x => Vector3.Distance(x, (Vector3)(object)b),
            _ => 1f
        };
    }
}
