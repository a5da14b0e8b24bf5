/*
 * Serializable build parameters, a build time and cost resources, that can be merged from several
 * specs. Create starts from an empty spec and folds each input in through Append, which adds the
 * build times and sums the cost resources.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace App.DataTypes.Story.StationObject {
    /// <summary>
    /// Building params for story object
    /// </summary>
    [Serializable]
    public class StoryStationObjectBuildSpec {
        [SerializeField] int buildTime;
        [SerializeField] BehaviourX.GameResources costResources = new BehaviourX.GameResources();

        public int BuildTime => buildTime;
        public BehaviourX.GameResources CostResources => costResources;

        public void Append(StoryStationObjectBuildSpec other) {
            // Build time is added before the null check below, so a spec without a cost still
            // contributes its time: 5 and 7 give 12.
            this.buildTime += other.BuildTime;
            if (other.CostResources is null) {
                return;
            }

            // A null own cost is replaced by an empty set before the other spec's cost is added.
            if (this.costResources is null) {
                this.costResources = new BehaviourX.GameResources();
            }

            this.costResources.Inc(other.CostResources);
        }
        
        public void Append(IEnumerable<StoryStationObjectBuildSpec> others) {
            foreach (StoryStationObjectBuildSpec other in others) {
                Append(other);
            }
        }

        public static StoryStationObjectBuildSpec Create(IEnumerable<StoryStationObjectBuildSpec> others) {
            StoryStationObjectBuildSpec result = new StoryStationObjectBuildSpec();
            result.Append(others);

            return result;
        }
    }
}
