/*
 * Serializable list of resources a storage station object holds, mergeable from several specs,
 * with a lazily built hash set for membership tests. Append and Create clear the cached set, and
 * Has rebuilds it from the list on the next call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static App.Game.GameSpaceStation;
using UnityEngine;

namespace App.DataTypes.Story.StationObject {
    /// <summary>
    /// The specification for storage station objects
    /// Storage station object stores a specified set of product resources
    /// </summary>
    [Serializable]
    public class StoryStationObjectStorageSpec {
        [SerializeField] List<StoryResource> resources = new List<StoryResource>();
        
        /// <summary>
        /// Private without SerializeField, so it is not serialized and starts null after loading;
        /// Has builds it on first use.
        /// </summary>
        private ISet<StoryResource> resourceSet;

        public List<StoryResource> Resources => resources;
        
        public void Append(StoryStationObjectStorageSpec other) {
            if (other.Resources != null) {
                if (this.resources is null) {
                    this.resources = new List<StoryResource>();
                }

                // Duplicates across specs stay in the list, and the set collapses them for Has.
                this.resources.AddRange(other.Resources);
                this.resourceSet = null;
            }
        }
        
        public void Append(IEnumerable<StoryStationObjectStorageSpec> others) {
            foreach (StoryStationObjectStorageSpec other in others) {
                Append(other);
            }
            
            this.resourceSet = null;
        }
        
        public static StoryStationObjectStorageSpec Create(IEnumerable<StoryStationObjectStorageSpec> others) {
            StoryStationObjectStorageSpec result = new StoryStationObjectStorageSpec();
            result.Append(others);
            result.resourceSet = null;

            return result;
        }

        public bool Has(StoryResource resource) {
            if (this.resourceSet is null) {
                // Later edits made directly through the Resources list are not seen by Has until
                // an Append clears the cache.
                this.resourceSet = new HashSet<StoryResource>(this.resources);
            }

            return this.resourceSet.Contains(resource);
        }
    }
}
