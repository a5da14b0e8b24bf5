/*
 * Sends a visitor away from a block that holds a visitor of whoRace. Availability first rolls a
 * chance read from the visit's data under a key built from the race name, falling back to
 * probability, and only then scans the current block for that race. DeterminateTarget walks the
 * block chain left, then right, counting that race's visits per block, and targets the block with
 * the lowest count it found. When no block qualifies, the visitor targets its own block.
 */
using System;
using App.DataTypes;
using Common;
using Common.Types;
using Newtonsoft.Json;
using UnityEngine;
using App.Game.Visit.Support;

namespace App.Game.Visit.Goal
{

    [CreateAssetMenu(fileName = "RUN_AWAY_FROM_SOMEONE", menuName = "Persona/Goals/RunAwayFromSomeone")]
    public class RunAwayFromSomeoneGoal : AbstractStationGoal
    {
        [SerializeField] private AlienRace whoRace;
        [SerializeField] private float probability = 0.33f;

        /// <summary>
        /// Order matters: the left direction is walked first with no cap, and its cumulative count
        /// becomes the cap for the right direction.
        /// </summary>
        private readonly Func<GameSpaceStation.StationBlockInfo, GameSpaceStation.StationBlockInfo>[] nextOptions = {
            NextLeftBlock, 
            NextRightBlock
        };

        public override int Weight => 32767;

        public override bool IsAvailableNowFor(GamePersonaVisit visit)
        {
            float passProbability = visit.GetDataFloat(
                "RunAwayFromSomeoneGoal." + whoRace.Name + ".Probability", 
                probability
            );
            if (GameRandom.Default.IsTrue(passProbability))
            {
                if (visit.StationBlock != null)
                {
                    foreach (GamePersonaVisit otherVisit in visit.StationBlock.FindVisits())
                    {
                        if (otherVisit.Race == whoRace) return true;
                    }
                }
            }
            return false;
        }

        private static GameSpaceStation.StationBlockInfo NextLeftBlock(GameSpaceStation.StationBlockInfo it) => it.LeftBlock;

        private static GameSpaceStation.StationBlockInfo NextRightBlock(GameSpaceStation.StationBlockInfo it) =>
            it.RightBlock;
        
        public override GamePersonaTarget DeterminateTarget(GamePersonaVisit visit)
        {
            GameSpaceStation.StationBlockInfo bestBlock = null!;
            var visitToCall = new System.Collections.Generic.List<GamePersonaVisit>();
            int minVisitCount = int.MaxValue;
            
            foreach (var nextOption in nextOptions)
            {
                GameSpaceStation.StationBlockInfo block = visit.StationBlock!;
                // Only blocks with fewer than 3 visits of the race can become the best block in a
                // direction.
                int maxWhoVisits = 3;
                int whoVisitsCount = 0;
                GameSpaceStation.StationBlockInfo bestBlockInDirection = null!;
                int minWhoVisits = maxWhoVisits;

                while (block != null)
                {
                    block = nextOption(block);
                    if (block! == null) break;
                    int currentWhoVisitsCount = 0;
                    visitToCall.Clear();
                    block.ExtractVisits(visitToCall);
                    for (int i = 0; i < visitToCall.Count; i++)
                    {
                        var v = visitToCall[i];
                        if (v.Race == whoRace)
                        {
                            currentWhoVisitsCount++;
                            whoVisitsCount++;
                        }
                    }

                    // Stops a direction once its running total exceeds the total the previous
                    // direction reached. Example: left neighbours with counts 1 then 0, and a
                    // right neighbour with 2. The left walk picks the 0 block with total 1; on the
                    // right, the total 2 exceeds 1, the walk stops, and the left block is kept.
                    if (whoVisitsCount > minVisitCount)
                    {
                        break;
                    }
                    maxWhoVisits = currentWhoVisitsCount;

                    // A block replaces the direction's best only with a strictly lower count, so
                    // ties keep the nearer block.
                    if (currentWhoVisitsCount < minWhoVisits)
                    {
                        minWhoVisits = maxWhoVisits;
                        bestBlockInDirection = block;
                    }
                }

                if (bestBlockInDirection != null && whoVisitsCount < minVisitCount)
                {
                    bestBlock = bestBlockInDirection;
                }

                if (bestBlockInDirection != null)
                {
                    minVisitCount = whoVisitsCount;
                }
                else
                {
                    // A direction that found no block leaves no cap for the next one.
                    minVisitCount = int.MaxValue;
                }
            }

            if (bestBlock == null)
            {
                bestBlock = visit.StationBlock!;
            }

            return new GamePersonaTarget(bestBlock, GoalNeed.ONE, this) { Important = true };
        }
    }
}
