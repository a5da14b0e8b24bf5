using System.Collections.Generic;
using DataTypes.Story;
using UnityEngine;

namespace App.DataTypes.Story
{
    /// <summary>
    /// A day's visitors: the queued items, filler visitors on top of them, and the share of
    /// visitors whose documents are flawed.
    /// </summary>
    [CreateAssetMenu(fileName = "Visit Pattern", menuName = "Story/Visit Pattern", order = 9)]
    public class StoryVisitPattern : ScriptableObject
    {
        [SerializeField] private List<StoryVisitQueueItem> queue = new List<StoryVisitQueueItem>();
        [SerializeField] private int additionalVisitorCount;
        /// <summary>
        /// A fraction of all the day's visitors, from 0 to 1: 0.5 flaws every second one.
        /// </summary>
        [SerializeField] private float invalidFactor = 0.5f;

        public List<StoryVisitQueueItem> Queue => queue;

        /// <summary>
        /// Random visitors added after the queue, of the queued races when there are any.
        /// </summary>
        public int AdditionalVisitorCount => additionalVisitorCount;

        public float InvalidFactor
        {
            get => invalidFactor;
            set => invalidFactor = value;
        }
    }
}
