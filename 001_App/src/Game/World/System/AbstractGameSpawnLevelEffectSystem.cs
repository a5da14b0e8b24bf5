/*
 * On each background tick, walks the station objects and then the people in the world. For each
 * one whose block has a nonzero level of the configured resource, and which holds that resource,
 * it schedules a Spawn call through the dispatcher. Block levels are cached per block for one
 * tick, and both caches are cleared when the tick starts. People also add their resource amount to
 * a per-block total and stop spawning once that total passes a cap scaled by block size.
 * Subclasses decide what Spawn produces.
 */
using System;
using System.Collections.Generic;
using App.BehaviourX;
using App.DataTypes.Story;
using App.Game.World.Component;
using App.View;
using Common.Unity;
using UnityEngine;

namespace App.Game.World.System {
    public abstract class AbstractGameSpawnLevelEffectSystem : GameWorldSystem {
        [SerializeField] protected StoryResource spawnResource;
        /// <summary>
        /// Cap, per unit of block size, on the resource amount summed from people during one tick.
        /// Station objects do not count toward it.
        /// </summary>
        [SerializeField] private int maxSpawnAmountPerBlockSize = 35;
        private readonly IDictionary<GameSpaceStation.StationBlockInfo, StoryResourceLevel> blockLevelCache = new Dictionary<GameSpaceStation.StationBlockInfo, StoryResourceLevel>();
        private readonly IDictionary<GameSpaceStation.StationBlockInfo, int> blockSpawnAmounts = new Dictionary<GameSpaceStation.StationBlockInfo, int>();

        public override GameWorldSystemKind TickKind => GameWorldSystemKind.GAME_BACKGROUND;

        protected override void Tick(GameWorld gameWorld) {
            if (spawnResource == null) {
                return;
            }

            // Cleared on every tick so levels and totals follow the current state. Station objects
            // fill the level cache first, and people then reuse it.
            blockLevelCache.Clear();
            blockSpawnAmounts.Clear();
            gameWorld.EachComponent<GameStationObject>(
                (component, entity) => EachStationObject(component, entity, gameWorld)
            );

            gameWorld.EachComponent<GamePerson>(
                (component, entity) => EachPerson(component, entity, gameWorld)
            );
        }

        private bool EachPerson(GamePerson component, GameWorldEntity entity, GameWorld gameWorld) {
            if (component.Visit.IsFree) {
                return true;
            }

            var block = component.Visit.StationBlock;
            if (block is null) {
                return true;
            }

            var kind = block.Type.Kind;
            if (kind is
                StoryStationBlockKind.ROOT or
                StoryStationBlockKind.GATEWAY
               ) {
                return true;
            }

            var miniPersonaView = component.Visit.Result?.MiniView;
            if (miniPersonaView == null) {
                return true;
            }

            if (component.Visit.Resources.TryGet(spawnResource, out var spawn)) {
                if (!blockLevelCache.TryGetValue(block, out var blockValueLevel)) {
                    blockLevelCache[block] = blockValueLevel = block.GetLevel(spawnResource);
                }

                if (blockValueLevel is null || blockValueLevel.Index == 0) {
                    return true;
                }

                var amount = 0;
                // The stored total includes this person's value, but the check below uses the
                // total from before it was added. Example: cap 35 × size 2 = 70 and values 60, 15,
                // 5. The second person sees 60 and still spawns, making the total 75, and the
                // third sees 75 and is skipped.
                if (blockSpawnAmounts.TryGetValue(block, out amount)) {
                    blockSpawnAmounts[block] = amount + spawn.Value;
                }
                else {
                    amount = blockSpawnAmounts[block] = spawn.Value;
                }

                if (amount > maxSpawnAmountPerBlockSize * block.Size) {
                    return true;
                }

                // The spawn runs later through the dispatcher. It gives up if it is not on the
                // main thread, or if the mini view has been deactivated by then.
                Dispatcher.InvokeAsync(() => {
                    if (!Dispatcher.IsMainThread) {
                        return;
                    }

                    if (!miniPersonaView.gameObject.activeSelf) {
                        return;
                    }

                    // Doubles the resource value and rounds it, then places the spawn just above
                    // the mini view's HUD position, within a much smaller radius than station
                    // objects use.
                    Spawn(
                        gameWorld,
                        blockValueLevel,
                        Mathf.RoundToInt(spawn.Value * 2f),
                        () => miniPersonaView.HudPosition + Vector2.up * 0.03f,
                        0.006f
                    );
                });
            }

            return true;
        }

        private bool EachStationObject(GameStationObject component, GameWorldEntity entity, GameWorld gameWorld) {
            if (component.Info.Disabled) {
                return true;
            }

            if (!component.Info.HasNormalState) {
                return true;
            }

            if (component.Info.View == null) {
                return true;
            }

            if (!blockLevelCache.TryGetValue(component.Info.Block, out var blockValueLevel)) {
                blockLevelCache[component.Info.Block] = blockValueLevel = component.Info.Block.GetLevel(spawnResource);
            }

            if (blockValueLevel is null || blockValueLevel.Index == 0) {
                return true;
            }

            if (component.Info.Resources.TryGet(spawnResource, out var spawn)) {
                // For a resource active as a level, the object must be able to work and not be
                // disabled. It needs a session visit if sessions are enabled or if it has owners.
                // It must not be waiting for a co-worker, and it must be producing if it has a
                // production time.
                if (spawnResource.AsLevelActive) {
                    var canSpawn =
                        component.Info
                            .IsAbleToWorking is var ok && ok
                        && component.Info
                            .Disabled is var disabled && !disabled
                        && (
                            !component.Info.Type.SessionSpec.Enabled ||
                            component.Info.SessionVisits.Count > 0
                        ) && (
                            component.Info.Owners.Count == 0 ||
                            component.Info.SessionVisits.Count > 0
                        ) && !component.Info.IsNeedCoWorkerAtNow
                        && (
                            component.Info.Type.ProductionSpec.ProductionTime <= 0 ||
                            component.Info.IsProducing()
                        );

                    if (!canSpawn) {
                        return true;
                    }
                }

                Dispatcher.InvokeAsync(() => {
                    if (!Dispatcher.IsMainThread) {
                        return;
                    }

                    // Passes the resource value unchanged. The position is read from the view
                    // center only when Spawn calls the delegate.
                    Spawn(
                        gameWorld,
                        blockValueLevel,
                        spawn.Value,
                        () => component.Info.View.CenterPosition,
                        1.5f
                    );
                });
            }

            return true;
        }

        protected abstract void Spawn(GameWorld gameWorld, StoryResourceLevel blockValueLevel, int value, Func<Vector3> getPosition, float maxRadius = 1.5f);
    }
}
