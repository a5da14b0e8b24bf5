// Stand-in for DOTween's chained settings and controls of a tween (SetEase, SetLoops, OnComplete, AppendCallback, Play, Kill…).
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops < 0 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.independentUpdate = isIndependentUpdate; return t; }
        /// <summary>
        /// The updateType argument is dropped in this stub, and only the time-scale flag is kept.
        /// DOTween uses it to choose whether the tween runs in the normal, late, fixed or manual
        /// update.
        /// </summary>
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween { t.independentUpdate = isIndependentUpdate; return t; }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { if (!t.started) t.relative = isRelative; return t; }
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween { if (!t.started) t.speedBased = isSpeedBased; return t; }
        public static T SetInverted<T>(this T t, bool inverted = true) where T : Tween { t.inverted = inverted; return t; }
        public static T SetId<T>(this T t, object id) where T : Tween { t.id = id; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { t.onPlay = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
        public static Sequence AppendInterval(this Sequence s, float interval) => s.AppendInterval(interval);
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) => s.AppendCallback(callback);
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween { t.Play(); return t; }
        public static void Kill(this Tween t, bool complete = false) => t.Kill(complete);
        public static void Complete(this Tween t) => t.Complete();
        /// <summary>
        /// withCallbacks is ignored here, so this does exactly what the overload above does. In
        /// DOTween, it controls whether a sequence's internal callbacks fire on completion.
        /// </summary>
        public static void Complete(this Tween t, bool withCallbacks) => t.Complete();
        public static void Rewind(this Tween t, bool includeDelay = true) => t.Rewind(includeDelay);
        public static bool IsActive(this Tween t) => t != null && t.active;
    }

    public static class DOVirtual
    {
        /// <summary>An empty timeline of this length that calls back at its end.</summary>
        public static Sequence DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true) =>
            DOTween.Sequence(null).AppendInterval(delay).OnComplete(callback).SetUpdate(ignoreTimeScale);
    }
}
