/*
 * Spawns and removes a bluemite spawner object in regular station blocks, based on who is visiting
 * them. Each tick, each regular block is searched for its first spawner. If that spawner is in its
 * normal state, its destruction is requested. If the block has no spawner, the visitors of the
 * configured guest types are weighed by the cause resource. When their total reaches the per-block
 * threshold, a roll against spawnProbability decides whether a new spawner is added to the hall
 * and finished.
 */
using System.Collections.Generic;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using Common;
using Common.DI;
using Common.Types;
using Common.Unity;
using UnityEngine;

namespace App.Game.World.System
{
    [CreateAssetMenu(fileName = "GameBluemiteSystem", menuName = "GameWorld/System/GameBluemiteSystem")]
    public class GameBluemiteSystem : GameWorldSystem
    {
        /// <summary>
        /// Chance per tick for each block that has reached the threshold.
        /// </summary>
        [SerializeField] private float spawnProbability = 0.25f;
        [SerializeField] private StoryStationObject bluemiteSpawner;
        [SerializeField] private StoryEvent.GuestType[] visitCauseGuestTypes = new StoryEvent.GuestType[1];
        [SerializeField] private StoryResource visitCauseResource;
        /// <summary>
        /// Total cause-resource weight of matching visitors a block needs before a spawn roll.
        /// </summary>
        [SerializeField] private int visitCauseResourceValuePerBlock = 25;

        /// <summary>
        /// Buffer reused for every block and cleared before each fill.
        /// </summary>
        private readonly List<GamePersonaVisit> visits = new List<GamePersonaVisit>(100);

        public override GameWorldSystemKind TickKind => GameWorldSystemKind.GAME_BACKGROUND_LOW_PRIORITY;

        protected override void Tick(GameWorld gameWorld)
        {
            if (Deps.SpaceStation.Try(out var spaceStation))
            {
                foreach (var blockInfo in spaceStation.AllBlocks)
                {
                    if (blockInfo.Type.Kind != StoryStationBlockKind.REGULAR)
                        continue;
                    
                    // find existing spawner object
                    GameSpaceStation.StationObjectInfo createHiveStationObject = null;
                    foreach(var objectInfo in blockInfo.Objects)
                    {
                        if (objectInfo.Type != this.bluemiteSpawner) 
                            continue;
                        createHiveStationObject = objectInfo;
                        // A spawner not in its normal state is left as it is; in both cases the
                        // block counts as having a spawner, so it is not rolled for a new one this
                        // tick.
                        if (!objectInfo.HasNormalState) 
                            break;
                        
                        Dispatcher.Invoke(() =>
                        {
                            objectInfo.RequireDestroy(true);
                        });
                        break;
                    }
                    
                    if (createHiveStationObject == null)
                    {
                        this.visits.Clear();
                        blockInfo.ExtractVisits(this.visits);

                        // counting visitors of the cause guest types
                        var visitCount = this.visits.Count;

                        var totalCauseResourceAmount = 0;
                        if (visitCount >= 0)
                        {
                            for (var i = 0; i < visitCount; i++)
                            {
                                var visit = this.visits[i];
                                if (visit.Race.Species.Data.IsGuestType(this.visitCauseGuestTypes) == false)
                                    continue;

                                // Each matching visitor weighs at least 1, replaced by its
                                // resource value when that is positive; visitors with 10, 0 and
                                // none give 10 + 1 + 1 = 12, short of a threshold of 25.
                                var resourceAmount = 1;
                                if (visit.Resources.TryGet(this.visitCauseResource, out var resource))
                                {
                                    if (resource.Value > 0)
                                        resourceAmount = resource.Value;
                                }

                                totalCauseResourceAmount += resourceAmount;
                            }
                        }

                        if (totalCauseResourceAmount >= this.visitCauseResourceValuePerBlock)
                        {
                            if (GameRandom.Default.IsTrue(this.spawnProbability))
                            {
                                // The new spawner is not tracked here; later ticks find it by its
                                // object type.
                                Dispatcher.InvokeAsync(() =>
                                {
                                    createHiveStationObject = blockInfo.AddFreeObjectToHall(this.bluemiteSpawner);
                                    createHiveStationObject.EndBuild();
                                });
                            }
                        }
                    }
                }
            }
        }
    }
}
