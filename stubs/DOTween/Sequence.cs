// Stand-in for DOTween's Sequence: a timeline of intervals and callbacks, played as one tween.
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private readonly List<(float at, TweenCallback callback)> callbacks = new List<(float, TweenCallback)>();
        private float time = -1f;
        private int lastLoop;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        internal Sequence AppendCallback(TweenCallback callback)
        {
            callbacks.Add((duration, callback));
            return this;
        }

        /// <summary>Runs the timeline to the time at this eased progress: the callbacks passed going forward are called.</summary>
        internal override void Apply(float eased, int loop)
        {
            var previous = loop != lastLoop ? -1f : time;
            lastLoop = loop;
            time = eased * duration;
            if (time > previous)
                foreach (var (at, callback) in callbacks.ToArray())
                    if (at > previous && at <= time) callback();
            if (time <= 0f) time = -1f;
        }
    }
}
