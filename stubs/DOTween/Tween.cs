// Stand-in for DOTween's tweens: a tween keeps its own clock (delay, loops, ease, direction), is stepped by the frame loop through DOTween, applies its eased value through its setter and calls its callbacks.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce, Flash
    }

    public enum LoopType { Restart, Yoyo, Incremental }
    public enum UpdateType { Normal }
    public enum ScrambleMode { None, All }

    public delegate void TweenCallback();

    public abstract class Tween
    {
        public float timeScale = 1f;
        internal object id;
        internal object target;

        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool relative, speedBased, independentUpdate, inverted, from, autoKill = true;
        internal TweenCallback onPlay, onUpdate, onComplete, onKill;
        internal bool active = true, playing = true, started, complete, backwards;
        private bool playCalled;
        private float elapsedDelay;

        /// <summary>Time run since the start, delay left out: 0 at the start, <see cref="FullDuration"/> at the end.</summary>
        internal float position;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        /// <summary>Called when the tween first runs, after its delay: start values are read here.</summary>
        internal virtual void Startup() => started = true;

        /// <summary>Sets the target to the value at this eased progress of the given loop (counted from 0).</summary>
        internal abstract void Apply(float eased, int loop);

        /// <summary>One frame of this tween, by the frame's delta time.</summary>
        internal void Update(float dt)
        {
            if (!active || !playing) return;
            if (target is UnityEngine.Object o && !o)
            {
                Kill(false, false);
                return;
            }
            dt *= timeScale;
            if (!backwards && elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            EnsureStarted();
            if (!playCalled)
            {
                playCalled = true;
                onPlay?.Invoke();
            }
            MoveTo(backwards ? position - dt : position + dt);
        }

        internal void EnsureStarted()
        {
            if (!started) Startup();
        }

        /// <summary>Goes to a time, applies the value there and calls the update and end callbacks.</summary>
        internal void MoveTo(float to)
        {
            if (!active) return;
            var full = FullDuration;
            position = Mathf.Clamp(to, 0f, full);
            complete = position >= full;
            Render();
            onUpdate?.Invoke();
            if (!active) return;
            if (complete && !backwards)
            {
                playing = false;
                onComplete?.Invoke();
                if (autoKill && active) Kill(false, true);
            }
            else if (backwards && position <= 0f) playing = false;
        }

        private int LoopOf(float time)
        {
            if (duration <= 0f) return 0;
            var loop = (int)Math.Floor(time / duration);
            return loops >= 0 && loop >= loops ? loops - 1 : loop;
        }

        private void Render()
        {
            var loop = LoopOf(position);
            var local = duration <= 0f ? 1f : Mathf.Clamp01((position - loop * duration) / duration);
            if (complete) local = 1f;
            if (loopType == LoopType.Yoyo && loop % 2 == 1) local = 1f - local;
            var eased = EaseCurve.Evaluate(ease, local);
            if (inverted) eased = 1f - eased;
            Apply(eased, loop);
        }

        internal void Play()
        {
            if (!active || playing || (backwards ? started && position <= 0f : complete)) return;
            playing = true;
            playCalled = false;
        }

        internal void Pause() => playing = false;

        internal void Kill(bool complete, bool callbacks = true)
        {
            if (!active) return;
            if (complete) Complete();
            if (!active) return;
            active = false;
            playing = false;
            DOTween.Remove(this);
            if (callbacks) onKill?.Invoke();
        }

        internal void Complete()
        {
            if (!active || loops < 0 || complete) return;
            EnsureStarted();
            backwards = false;
            MoveTo(FullDuration);
        }

        internal void Rewind(bool includeDelay = true)
        {
            if (!active) return;
            playing = false;
            playCalled = false;
            if (includeDelay) elapsedDelay = 0f;
            if (started) MoveTo(0f);
            complete = false;
        }

        internal void Restart()
        {
            Rewind();
            backwards = false;
            Play();
        }

        internal void PlayBackwards()
        {
            backwards = true;
            Play();
        }
    }

    public abstract class Tweener : Tween { }
}

namespace DG.Tweening.Plugins.Options
{
    public struct VectorOptions { }
    public struct FloatOptions { }
    public struct ColorOptions { }

    /// <summary>How a text tween types: tags kept whole, and what fills the part not typed yet.</summary>
    public struct StringOptions
    {
        public bool richTextEnabled;
        public ScrambleMode scrambleMode;
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>A tween of a value read through a getter and written through a setter, from a start value to an end value.</summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        internal T2 startValue;
        internal T2 endValue;
        internal readonly DOGetter<T1> getter;
        internal readonly DOSetter<T1> setter;

        /// <summary>The getter's value as a start value.</summary>
        internal Func<T1, T2> capture;

        /// <summary>The value at an eased progress from a start to an end value.</summary>
        internal Func<T2, T2, float, T1> evaluate;

        /// <summary>Length of the way from a start to an end value, for speed-based tweens.</summary>
        internal Func<T2, T2, float> distance;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
        }

        internal override void Startup()
        {
            base.Startup();
            startValue = capture(getter());
            if (relative) endValue = Arith.Add(startValue, endValue);
            if (from) (startValue, endValue) = (endValue, startValue);
            if (speedBased) duration = duration > 0f && distance != null ? distance(startValue, endValue) / duration : 0f;
        }

        internal override void Apply(float eased, int loop)
        {
            var from = startValue;
            var to = endValue;
            if (loop > 0 && loopType == LoopType.Incremental)
            {
                var shift = Arith.Scale(Arith.Sub(endValue, startValue), loop);
                from = Arith.Add(from, shift);
                to = Arith.Add(to, shift);
            }
            setter(evaluate(from, to, eased));
        }
    }
}
