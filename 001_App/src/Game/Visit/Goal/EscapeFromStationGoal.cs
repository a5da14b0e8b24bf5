/*
 * Makes a persona leave the station once the violator manager holds it as wanted in the FOUND
 * state. The root block gets need ONE and other blocks use the base rule. On End the visit is
 * marked over with reason ESCAPE before base cleanup runs.
 */
using App.DataTypes.Story;
using App.Game.Violation;
using Common.DI;
using UnityEngine;
using App.Game.Visit.Support;

namespace App.Game.Visit.Goal
{
    [CreateAssetMenu(menuName = "Persona/Goals/EscapeFromStation", fileName = "ESCAPE_FROM_STATION")]
    public class EscapeFromStationGoal : AbstractStationGoal
    {
        /// <summary>
        /// This is 10000 below GoToIsolationGoal's weight, and that goal uses the same FOUND
        /// availability check.
        /// </summary>
        public override int Weight => int.MaxValue - 30000;

        public override bool IsAvailableNowFor(GamePersonaVisit visit)
        {
            // Without a violator manager the fallback false keeps the goal unavailable.
            return Deps.ViolatorManager.Apply(new DependencyExistsApplyHandle<bool, GameViolatorManager>((it) =>
            {
                var wanted = it.FindWanted(visit);
                return wanted?.State == GameViolatorWantedState.FOUND;
            }), false);
        }

        public override GoalNeed DeterminateNeedForBlock(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo, int step, int distance)
        {
            if (blockInfo.Type.Kind == StoryStationBlockKind.ROOT)
            {
                return GoalNeed.ONE;
            }
            return base.DeterminateNeedForBlock(visit, blockInfo, step, distance);
        }

        public override void End(GamePersonaVisit visit)
        {
            visit.ToOver(GameVisitOverReason.ESCAPE);
            base.End(visit);
        }

        public override int GetSessionTimeFor(GamePersonaVisit visit, GamePersonaTarget target)
        {
            return 1; // почти сразу
        }
    }
}
