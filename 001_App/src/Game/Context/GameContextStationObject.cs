/*
 * Counts station objects matching the filters and compares the total with Count. When Inventory is
 * set, the count is the summed stack size of station-object items in the inventory, filtered only
 * by type and NeedCoWorker. Otherwise it counts placed objects in the universe's space station,
 * filtered by state, co-worker need, the consume, produce, storage and contain resource lists, and
 * type. A universe is required in both modes.
 */
using System;
using System.Linq;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Inventory;
using Common;
using Common.DI;
using UnityEngine;

namespace App.Game.Context {
    [Serializable]
    public class GameContextStationObject : IGameContextCondition {
        public GameContextCompareKind Compare;
        public int Count;
        public string[] Types;
        public GameSpaceStation.StationObjectInfoState? State;
        public string[] ConsumeResources;
        public string[] ProduceResources;
        public string[] StorageResources;
        public string[] ContainResources;
        public bool? NeedCoWorker;
        public bool Inventory;

        public bool IsTrue(object source = null) {
            if (!Deps.Universe.Exists) {
                return false;
            }

            // Type names are resolved into a set of StoryStationObject. A null Types, or an absent
            // story universe, leaves the set null, and a null set means no type filter.
            var objectTypes = Types == null ? null : Deps.StoryUniverse.Apply(new DependencyExistsApplyHandle<System.Collections.Generic.IEnumerable<StoryStationObject>, StoryUniverse>(
                it => Types.Select(it.GetStationObject)), null)?.ToHashSet();

            var value = 0;
            if (Inventory) {
                if (!Deps.Inventory.Exists) {
                    return false;
                }

                // State and the resource lists are ignored in this branch.
                foreach (GameInventoryItem item in Deps.Inventory.Get) {
                    if (item.IsType<StoryStationObject>()) {
                        var type = item.GetObjectOf<StoryStationObject>();
                        if (objectTypes == null || objectTypes.Contains(type)) {
                            if (NeedCoWorker != null && type.WorkSpec.Enabled != NeedCoWorker) {
                                continue;
                            }

                            // Item counts are added, so one item stack of 3 adds 3.
                            value += item.Count;
                        }
                    }
                }
            } else {
                value = Deps.Universe.Apply(new DependencyExistsApplyHandle<int, GameUniverse>(instance => {
                    // The filters are chained lazily and run at the final Count inside Apply,
                    // while the story universe fetched just below is available.
                    var items = instance.SpaceStation.AllObjects.Where(it => !State.HasValue || State.Value == it.State);
                    var storyUniverse = Deps.StoryUniverse.Get;

                    if (NeedCoWorker != null) {
                        items = items.Where(it => it.Type.WorkSpec.Enabled == NeedCoWorker);
                    }

                    if (ConsumeResources != null && ConsumeResources.Length > 0) {
                        // Each object must consume every listed resource, not just one of them.
                        // The same all-of rule applies to produce, storage and contain.
                        items = items.Where(info => ConsumeResources.All(s => info.IsConsumerFor(storyUniverse.GetResource(s))));
                    }

                    if (ProduceResources != null && ProduceResources.Length > 0) {
                        items = items.Where(info => ProduceResources.All(s => info.IsProducerFor(storyUniverse.GetResource(s))));
                    }

                    if (StorageResources != null && StorageResources.Length > 0) {
                        items = items.Where(info => StorageResources.All(s => info.IsStorageFor(storyUniverse.GetResource(s))));
                    }

                    if (ContainResources != null && ContainResources.Length > 0) {
                        items = items.Where(info => ContainResources.All(s => info.Resources.Has(storyUniverse.GetResource(s))));
                    }

                    return items.Count(it => objectTypes == null || objectTypes.Contains(it.Type));
                }), 0);
            }

            // For example, Count 1 with LE_EQ is true when no object matches, since 0 <= 1. EQ and
            // unknown kinds test equality.
            switch (Compare) {
                case GameContextCompareKind.GT:
                    return value > Count;
                case GameContextCompareKind.GT_EQ:
                    return value >= Count;
                case GameContextCompareKind.LE:
                    return value < Count;
                case GameContextCompareKind.LE_EQ:
                    return value <= Count;
                case GameContextCompareKind.EQ:
                default:
                    return value == Count;
            }
        }
    }
}
