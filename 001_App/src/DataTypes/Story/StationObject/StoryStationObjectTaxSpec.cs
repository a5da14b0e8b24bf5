/*
 * Serializable tax resources for a station object, mergeable from several specs. Create folds each
 * input into a fresh spec through Append, which sums their resources. Append skips inputs whose
 * resources are null and first replaces its own null set with an empty one.
 */
using System;
using System.Collections.Generic;
using App.BehaviourX;
using UnityEngine;

namespace App.DataTypes.Story.StationObject {
    /// <summary>
    /// Getting tax params for resources 
    /// </summary>
    [Serializable]
    public class StoryStationObjectTaxSpec {
        [SerializeField] GameResources resources = new GameResources();

        public GameResources Resources => resources;

        public void Append(StoryStationObjectTaxSpec other) {
            if (other.resources != null) {
                if (this.resources is null) {
                    this.resources = new GameResources();
                }

                this.resources.Inc(other.resources);
            }
        }
        
        public void Append(IEnumerable<StoryStationObjectTaxSpec> others) {
            foreach (StoryStationObjectTaxSpec other in others) {
                Append(other);
            }
        }

        public static StoryStationObjectTaxSpec Create(IEnumerable<StoryStationObjectTaxSpec> others) {
            StoryStationObjectTaxSpec result = new StoryStationObjectTaxSpec();
            result.Append(others);

            return result;
        }
    }
}
