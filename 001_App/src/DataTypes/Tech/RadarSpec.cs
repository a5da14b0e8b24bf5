using System;
using App.BehaviourX;
using App.DataTypes.Story;
using UnityEngine;

namespace App.DataTypes.Tech
{
    /// <summary>
    /// The galactic radar's rules: the resource its search runs on, how much of it comes every
    /// hour, how much each search cycle needs and what a cycle awards.
    /// </summary>
    [CreateAssetMenu(fileName = "Radar", menuName = "Story/Radar", order = 31)]
    public class RadarSpec : ScriptableObject
    {
        [SerializeField] private StoryResource iterationResource;
        [SerializeField] private int baseHourIterationAmount = 1;
        /// <summary>
        /// Iterations needed by cycle 1, 2, …; later cycles need the last amount.
        /// </summary>
        [SerializeField] private int[] cycleIterationAmounts = { 100 };
        /// <summary>
        /// The award of a cycle finished without choosing a signal, grown by cycleAwardGrowth for
        /// each cycle after the first.
        /// </summary>
        [SerializeField] private GameResources cycleAwardWithoutChoose = new GameResources();
        [SerializeField] private float cycleAwardGrowth = 0.5f;
        /// <summary>
        /// Iterations one unit of each resource buys when spent on the radar every hour.
        /// </summary>
        [SerializeField] private GameResources iterationAmountPerResource = new GameResources();

        public StoryResource IterationResource => iterationResource;

        public int BaseHourIterationAmount => baseHourIterationAmount;

        /// <summary>
        /// Cycle numbers start at 1; 0 and below read as the first cycle.
        /// </summary>
        public int GetIterationAmountOf(int cycleNumber)
        {
            if (cycleIterationAmounts == null || cycleIterationAmounts.Length == 0) return 0;
            var index = Mathf.Clamp(cycleNumber - 1, 0, cycleIterationAmounts.Length - 1);
            return cycleIterationAmounts[index];
        }

        public bool IsSearched(int cycleNumber, int iterationAmount) =>
            iterationAmount >= GetIterationAmountOf(cycleNumber);

        /// <summary>
        /// A new set each call: with growth 0.5 cycle 3 awards twice the base.
        /// </summary>
        public GameResources GetCycleAwardWithoutChoose(int cycleNumber)
        {
            if (cycleAwardWithoutChoose == null) return new GameResources();
            return cycleAwardWithoutChoose.Muled(1f + cycleAwardGrowth * Math.Max(0, cycleNumber - 1));
        }

        /// <summary>
        /// The iterations the resource's amount buys; 0 for a resource the radar does not take.
        /// </summary>
        public int ConvertToIterationAmount(GameResource resource)
        {
            if (resource == null || iterationAmountPerResource == null) return 0;
            return iterationAmountPerResource.TryGet(resource.Type, out var rate) ? resource.Value * rate.Value : 0;
        }
    }
}
