/*
 * Gives persona traits to worker visits of particular races once a matching tech is opened.
 * Initialize builds an index from race to the serialized options, skipping entries without a tech
 * or a race. Tick walks all migration visits. For each worker whose race has options, it adds each
 * option's trait when that option's tech is opened and the visit lacks the trait. The HasTrait
 * test keeps a trait from being added again on later ticks.
 */
using System;
using System.Collections.Generic;
using App.DataTypes;
using App.DataTypes.Tech;
using App.DataTypes.Trait;
using Common.DI;
using UnityEngine;

namespace App.Game.World.System
{
    /// <summary>
    /// Links one tech and one race to the trait their workers receive.
    /// </summary>
    [Serializable]
    public class GameDroneUpgradeSystemOption
    {
        [SerializeField] private TechSpec tech;
        [SerializeField] private AlienRace alienRace;
        [SerializeField] private PersonaTrait personaTrait;

        public TechSpec Tech
        {
            get => this.tech;
            set => this.tech = value;
        }

        public AlienRace AlienRace
        {
            get => this.alienRace;
            set => this.alienRace = value;
        }

        public PersonaTrait PersonaTrait
        {
            get => this.personaTrait;
            set => this.personaTrait = value;
        }
    }

    [CreateAssetMenu(fileName = "GameDroneUpgradeSystem", menuName = "GameWorld/System/GameDroneUpgradeSystem")]
    public class GameDroneUpgradeSystem : GameWorldSystem
    {
        // [filter] race -> upgrade
        [SerializeField] private GameDroneUpgradeSystemOption[] upgradeOptions;
        /// <summary>
        /// Filled in Initialize; it is cleared first, so running Initialize again does not
        /// duplicate entries.
        /// </summary>
        private readonly IDictionary<AlienRace, List<GameDroneUpgradeSystemOption>> upgradeOptionsByRace = new Dictionary<AlienRace, List<GameDroneUpgradeSystemOption>>();

        public override GameWorldSystemKind TickKind => GameWorldSystemKind.GAME_BACKGROUND_LOW_PRIORITY;

        protected override void Initialize()
        {
            base.Initialize();

            this.upgradeOptionsByRace.Clear();
            foreach (var option in this.upgradeOptions)
            {
                // Entries without a tech or a race never enter the index; the trait itself is not
                // checked.
                if (option.Tech == null)
                    continue;
                
                if (option.AlienRace == null)
                    continue;

                // A race can have several options, kept in serialized order.
                if (this.upgradeOptionsByRace.TryGetValue(option.AlienRace, out var list) == false)
                {
                    list = new List<GameDroneUpgradeSystemOption>();
                    this.upgradeOptionsByRace.Add(option.AlienRace, list);
                }
                
                list.Add(option);
            }
        }

        protected override void Tick(GameWorld gameWorld)
        {
            // If the universe or its migration is missing, visits is null and the tick does
            // nothing.
            var visits = Deps.Universe.GetOrDefault?.Migration?.Visits;
            if (visits != null)
            {
                // Read only after GetOrDefault has returned a universe.
                var universe = Deps.Universe.Get;
                foreach (var visit in visits)
                {
                    if (visit.IsWorker && this.upgradeOptionsByRace.TryGetValue(visit.Race, out var upgradeOptionsOfRace))
                    {
                        for (var optionIndex = 0; optionIndex < upgradeOptionsOfRace.Count; optionIndex++)
                        {
                            var option = upgradeOptionsOfRace[optionIndex];
                            if (universe.IsOpened(option.Tech) && visit.Nature.HasTrait(option.PersonaTrait) == false)
                            {
                                visit.Nature.AddTrait(option.PersonaTrait, visit, 0);
                            }
                        }
                    }
                }
            }
        }
    }
}
