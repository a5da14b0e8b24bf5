// Stand-in for DOTween's Sequence: a timeline of tweens and callbacks, played as one tween.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private readonly List<(float at, Tween tween)> tweens = new List<(float, Tween)>();
        private readonly List<(float at, TweenCallback callback)> callbacks = new List<(float, TweenCallback)>();
        private float lastInsert;
        private float time = -1f;
        private int lastLoop;

        internal IEnumerable<Tween> Children
        {
            get { foreach (var (_, tween) in tweens) yield return tween; }
        }

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        /// <summary>Takes the tween out of the frame loop and runs it on this timeline from the given time.</summary>
        internal Sequence Insert(float at, Tween t)
        {
            if (t == null || !t.active || t.parent != null) return this;
            DOTween.Remove(t);
            t.parent = this;
            at += t.delay;
            t.delay = 0f;
            if (t.loops < 0) t.loops = 1;
            tweens.Add((at, t));
            lastInsert = at;
            duration = Mathf.Max(duration, at + t.FullDuration);
            return this;
        }

        internal Sequence Append(Tween t) => Insert(duration, t);
        internal Sequence Join(Tween t) => Insert(lastInsert, t);

        internal Sequence Prepend(Tween t)
        {
            if (t == null || !t.active || t.parent != null) return this;
            var shift = t.delay + t.FullDuration;
            Shift(shift);
            Insert(0f, t);
            return this;
        }

        internal Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        internal Sequence InsertCallback(float at, TweenCallback callback)
        {
            callbacks.Add((at, callback));
            duration = Mathf.Max(duration, at);
            return this;
        }

        private void Shift(float by)
        {
            for (var i = 0; i < tweens.Count; i++) tweens[i] = (tweens[i].at + by, tweens[i].tween);
            for (var i = 0; i < callbacks.Count; i++) callbacks[i] = (callbacks[i].at + by, callbacks[i].callback);
            duration += by;
        }

        /// <summary>Runs the timeline to the time at this eased progress: tweens go to their own time, callbacks passed forward are called.</summary>
        internal override void Apply(float eased, int loop)
        {
            var previous = loop != lastLoop ? -1f : time;
            lastLoop = loop;
            time = eased * duration;
            foreach (var (at, tween) in tweens.ToArray())
            {
                if (!tween.active || time < at && !tween.started) continue;
                tween.EnsureStarted();
                tween.MoveTo(time - at);
            }
            if (time > previous)
                foreach (var (at, callback) in callbacks.ToArray())
                    if (at > previous && at <= time) callback();
            if (time <= 0f) time = -1f;
        }

        internal override void Startup()
        {
            base.Startup();
            time = -1f;
            lastLoop = 0;
        }

        internal void KillChildren()
        {
            foreach (var (_, tween) in tweens) tween.Kill(false);
        }
    }
}
