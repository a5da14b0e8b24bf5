/*
 * Hunting goal that draws a persona toward blocks on its own floor that hold visitors. It stays
 * relevant only while the target visit is in a hall on that same floor. Its weight is 100 above
 * the base weight.
 */
using App.DataTypes.Story;
using UnityEngine;
using Common.Unity;
using App.Game.Visit.Support;

namespace App.Game.Visit.Goal
{
    [CreateAssetMenu(menuName = "Persona/Goals/Hunt", fileName = "HUNT")]
    public class HuntStationGoal : AbstractStationGoal
    {
        public override int Weight => base.Weight + 100;

        public override GoalNeed DeterminateNeedForBlock(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo, int step, int distance)
        {
            // Blocks on other floors, or when the visit has no block, fall through to the base
            // need rule.
            if (visit.StationBlock?.Floor == blockInfo.Floor)
            {
                var visitCount = blockInfo.FindVisitCount(it => it.IsVisitor);
                if (visitCount > 0)
                {
                    // Need falls off with distance. For example, 2 visitors at distance 4 gives
                    // 500 / 4^1.5 = 500 / 8 = 62.5, which is cast to 62. Distance 0 counts as 1,
                    // and the result is never below 1.
                    return new GoalNeed()
                    {
                        Weight = (int)Mathf.Max(250 * visitCount / Mathf.Pow(Mathf.Max(distance, 1), 1.5f), 1)
                    };
                }
            }
            return base.DeterminateNeedForBlock(visit, blockInfo, step, distance);
        }

        public override bool IsRelevant(GamePersonaVisit visit)
        {
            // A missing target visit also fails this check, because its null place does not equal
            // HALL.
            if (visit.CurrentTarget?.Visit?.StationPlaceWhere != GameStationPlaceWhere.HALL)
            {
                return false;
            }
            if (visit.CurrentTarget?.Visit?.StationBlock.Floor != visit.StationBlock.Floor)
            {
                return false;
            }
            return base.IsRelevant(visit);
        }
    }
}
