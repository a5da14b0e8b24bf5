/*
 * Keeps per-category lists of multiplicative cost changes and applies them to prices. A change
 * stores a factor such as 0.1 for +10%, and the changes in one category compound, so costs scale
 * by the product of (1 + factor). LoadData replaces every list from saved data, and ToData hands
 * the same live lists back for saving. A "Tick" handler registered in the constructor prunes
 * expired station object changes, and OnDestroyInstance unregisters it.
 */
using System;
using System.Collections.Generic;
using App.BehaviourX;
using App.DB.Support;
using Common;
using Common.DI;
using UnityEngine;

namespace App.Game
{
    public class GameEconomyData
    {
        public List<GameEconomyCostChange> StationObjectSessionCostChanges;
        public List<GameEconomyCostChange> StationObjectCostChanges;
        /// <summary>
        /// These three start as empty lists while the first two stay null unless set; LoadData
        /// accepts either through its null-conditional calls.
        /// </summary>
        public List<GameEconomyCostChange> ViolatorAwardCostChanges = new List<GameEconomyCostChange>();
        public List<GameEconomyCostChange> ViolatorPenaltyCostChanges = new List<GameEconomyCostChange>();
        public List<GameEconomyCostChange> TechCostChanges = new List<GameEconomyCostChange>();
    }

    [Serializable]
    public class GameEconomyCostChange
    {
        public float Factor;
        public GameDate Date;
        /// <summary>
        /// An empty EndDate means the change is never pruned by Tick.
        /// </summary>
        public GameDate EndDate = GameDate.Empty;
    }

    public class GameEconomy: ILoadableData<GameEconomyData>, IDestroiable
    {
        public enum Category
        {
            STATION_OBJECTS,
            STATION_OBJECT_SESSIONS,
            VIOLATOR_AWARDS,
            VIOLATOR_PENALTY,
            TECHS,
        }

        private readonly List<GameEconomyCostChange> stationObjectCostChanges = new List<GameEconomyCostChange>();
        private readonly List<GameEconomyCostChange> stationObjectSessionCostChanges = new List<GameEconomyCostChange>();
        private readonly List<GameEconomyCostChange> violatorAwardCostChanges = new List<GameEconomyCostChange>();
        private readonly List<GameEconomyCostChange> violatorPenaltyCostChanges = new List<GameEconomyCostChange>();
        private readonly List<GameEconomyCostChange> techCostChanges = new List<GameEconomyCostChange>();

        public GameEconomy()
        {
            GameUniverse.Triggers.On("Tick", new SimpleTrigger(Tick));
        }

        public void OnDestroyInstance()
        {
            GameUniverse.Triggers.Off("Tick", new SimpleTrigger(Tick));
        }

        private void Tick()
        {
            var now = GameDate.Now;
            // Only station object changes expire here. A change is removed once its EndDate is set
            // and strictly earlier than the current game time; changes in the other categories
            // keep any EndDate but are never pruned.
            this.stationObjectCostChanges.RemoveAll(change => change.EndDate.IsNotEmpty() && change.EndDate.IsBefore(now));
        }

        public void LoadData(GameEconomyData data)
        {
            // Clearing first makes LoadData a full replacement: a null data object or a null list
            // leaves that category empty. Changes are added by reference.
            this.stationObjectCostChanges.Clear();
            this.stationObjectSessionCostChanges.Clear();
            this.violatorAwardCostChanges.Clear();
            this.violatorPenaltyCostChanges.Clear();
            this.techCostChanges.Clear();

            data?.StationObjectCostChanges?.ForEach(change => this.stationObjectCostChanges.Add(change));
            data?.StationObjectSessionCostChanges?.ForEach(change => this.stationObjectSessionCostChanges.Add(change));
            data?.ViolatorAwardCostChanges?.ForEach(change => this.violatorAwardCostChanges.Add(change));
            data?.ViolatorPenaltyCostChanges?.ForEach(change => this.violatorPenaltyCostChanges.Add(change));
            data?.TechCostChanges?.ForEach(change => this.techCostChanges.Add(change));
        }

        public void ApplyChangesToCost(Category category, GameResources resources)
        {
            // Multiplies the resources once per change. For example, factors 0.1 and -0.2 multiply
            // by 1.1 and then 0.8, which is 0.88 in total. A category with no list leaves the
            // resources unchanged.
            GetCostChanges(category)?.ForEach(change => resources
                .Mul(1f + change.Factor));
        }

        public int GetAppliedCost(Category category, int cost)
        {
            // Inflation is clamped at -0.99, so the multiplier is at least 0.01, and the result is
            // at least 1. For example, cost 100 with inflation 0.32 gives 132, and cost 10 with
            // inflation -0.99 gives 0.1, which rounds to 0 and is raised to 1.
            return Mathf.Max(Mathf.RoundToInt(cost * (1f + Mathf.Max(CalculateTotalInflation(category), -0.99f))), 1);
        }

        public float CalculateTotalInflation(Category category)
        {
            var costChanges = GetCostChanges(category);
            var factor = 1f;

            // Factors 0.1 and 0.2 give 1.1 × 1.2 = 1.32, so the method returns 0.32. An empty list
            // returns 0.
            foreach (var costChange in costChanges)
            {
                factor *= (1f + costChange.Factor);
            }

            return factor - 1f;
        }

        /// <summary>
        /// When no end date is passed it stays default(GameDate), which counts as empty, so the
        /// change never expires. Date records the current game time.
        /// </summary>
        public void AddCostChange(Category category, float factor, GameDate endDate = default)
        {
            GetCostChanges(category)?.Add(new GameEconomyCostChange
            {
                Factor = factor,
                Date = GameDate.Now,
                EndDate = endDate
            });
        }
        
        /// <summary>
        /// Returns the live list, so anything a caller adds to it changes the stored state. An enum
        /// value outside these cases gets null.
        /// </summary>
        private List<GameEconomyCostChange> GetCostChanges(Category category)
        {
            switch (category)
            {
                case Category.STATION_OBJECTS:
                    return this.stationObjectCostChanges;
                case Category.STATION_OBJECT_SESSIONS:
                    return this.stationObjectSessionCostChanges;
                case Category.VIOLATOR_AWARDS:
                    return this.violatorAwardCostChanges;
                case Category.VIOLATOR_PENALTY:
                    return this.violatorPenaltyCostChanges;
                case Category.TECHS:
                    return this.techCostChanges;
            }

            return null;
        }

        public GameEconomyData ToData()
        {
            // The data object shares these list instances, so later changes to the economy also
            // show in data taken earlier.
            return new GameEconomyData()
            {
                StationObjectCostChanges = this.stationObjectCostChanges,
                StationObjectSessionCostChanges = this.stationObjectSessionCostChanges,
                ViolatorAwardCostChanges = this.violatorAwardCostChanges,
                ViolatorPenaltyCostChanges = this.violatorPenaltyCostChanges,
                TechCostChanges = this.techCostChanges
            };
        }
    }
}
