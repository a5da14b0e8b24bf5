using System.Collections;
using System.Collections.Generic;
using App.DB.Custom;
using Newtonsoft.Json;
using UnityEngine;

namespace App.BehaviourX
{
    /// <summary>
    /// Configured random ranges, one per resource type; each draw gives a concrete GameResources.
    /// </summary>
    [System.Serializable]
    [JsonConverter(typeof(GameResourceRangesCustomType))]
    public class GameResourceRanges : IEnumerable<GameResourceRange>
    {
        [SerializeField] List<GameResourceRange> ranges = new List<GameResourceRange>();

        public GameResourceRanges()
        {
        }

        public GameResourceRanges(IEnumerable<GameResourceRange> ranges)
        {
            if (ranges != null) this.ranges.AddRange(ranges);
        }

        public bool IsNotEmpty() => ranges.Count > 0;

        /// <summary>
        /// One random amount in min..max of each range.
        /// </summary>
        public GameResources GetRandom()
        {
            var result = new GameResources();
            foreach (var range in ranges) result.Inc(range.Type, range.Value.GetRandom());
            return result;
        }

        /// <summary>
        /// The upper bound of each range, the worst case of a cost.
        /// </summary>
        public GameResources GetMax()
        {
            var result = new GameResources();
            foreach (var range in ranges) result.Inc(range.Type, range.Value.max);
            return result;
        }

        public IEnumerator<GameResourceRange> GetEnumerator() => ranges.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
