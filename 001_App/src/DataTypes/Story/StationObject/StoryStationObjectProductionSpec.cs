/*
 * Serializable production parameters for a station object: timing, flags, resource effects on the
 * object and on protagonists, session effects, visitor spawning and an icon. Create merges several
 * specs by folding each into a fresh one through Append. Merging keeps the longest production time
 * and sums both effect sets. Flags, spawn settings, session effects and the icon stay at their
 * defaults in a merged result.
 */
using System;
using System.Collections.Generic;
using App.BehaviourX;
using UnityEngine;

namespace App.DataTypes.Story.StationObject {
    /// <summary>
    /// Producing params for station object
    /// </summary>
    [Serializable]
    public class StoryStationObjectProductionSpec {
        [SerializeField] int productionTime;
        [SerializeField] bool consumingAlways;
        [SerializeField] bool productionOnDestroying;
        [SerializeField] GameResources resourceEffects = new GameResources();
        [SerializeField] GameResources protagonistsResourceEffects = new GameResources();
        [SerializeField] List<StoryResource> sessionProductionEffects;
        [SerializeField] AlienRace[] spawnVisitRace;
        /// <summary>
        /// One visitor spawn by default.
        /// </summary>
        [SerializeField] int spawnVisitCount = 1;
        [SerializeField] int spawnVisitMaxCount = -1;
        [SerializeField] Sprite icon;

        public bool ProductionOnDestroying => productionOnDestroying;
        public int ProductionTime => productionTime;
        public GameResources ResourceEffects => resourceEffects;
        public GameResources ProtagonistsResourceEffects => protagonistsResourceEffects;
        public AlienRace[] SpawnVisitRace => spawnVisitRace;
        public int SpawnVisitCount => spawnVisitCount;
        public int SpawnVisitMaxCount => spawnVisitMaxCount;
        public Sprite Icon => icon;
        public List<StoryResource> SessionProductionEffects => sessionProductionEffects;
        public bool ConsumingAlways => consumingAlways;


        public void Append(StoryStationObjectProductionSpec other) {
            // Takes the maximum rather than the sum: merging specs with 5 and 8 gives 8. A fresh
            // spec starts at 0, so Create yields the largest input time.
            if (other.ProductionTime > productionTime) {
                productionTime = other.productionTime;
            }

            if (other.ResourceEffects != null) {
                // A null own effect set is replaced by an empty one so Inc has a target, while a
                // null set on the other spec is skipped.
                if (this.resourceEffects is null) {
                    this.resourceEffects = new GameResources();
                }

                this.resourceEffects.Inc(other.ResourceEffects);
            }
            
            if (other.ProtagonistsResourceEffects != null) {
                if (this.protagonistsResourceEffects is null) {
                    this.protagonistsResourceEffects = new GameResources();
                }

                this.protagonistsResourceEffects.Inc(other.protagonistsResourceEffects);
            }
        }

        public void Append(IEnumerable<StoryStationObjectProductionSpec> others) {
            foreach (StoryStationObjectProductionSpec other in others) {
                Append(other);
            }
        }

        public static StoryStationObjectProductionSpec Create(IEnumerable<StoryStationObjectProductionSpec> others) {
            StoryStationObjectProductionSpec result = new StoryStationObjectProductionSpec();
            result.Append(others);

            return result;
        }
    }
}
