/*
 * Narrows the escape-block filter by resource level. A candidate is rejected if it is the visit's
 * current block. It is also rejected when the current target's argument names a known resource and
 * the candidate's level for that resource has a higher index than the current block's. Otherwise
 * the parent's gateway check decides.
 */
using App.DataTypes.Story;
using UnityEngine;

namespace App.Game.Visit.Goal
{
    [CreateAssetMenu(menuName = "Persona/Goals/EscapeFromLeveledBlock", fileName = "ESCAPE_FROM_LEVELED_BLOCK")]
    public class EscapeFromLeveledBlockStationGoal : EscapeFromBlockStationGoal
    {
        protected override bool IsAppliedBlock(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo newBlockInfo)
        {
            if (visit.StationBlock == newBlockInfo)
            {
                return false;
            }
            // A null argument or an unknown resource name skips the level comparison entirely.
            var resourceName = visit.CurrentTarget?.Argument;
            if (resourceName != null)
            {
                var resource = StoryResource.ByName(resourceName);
                if (resource != null)
                {
                    var visitLevel = visit.StationBlock.GetLevel(resource);
                    var blockLevel = newBlockInfo.GetLevel(resource);
                    if (blockLevel.Index > visitLevel.Index)
                    {
                        return false;
                    }
                }
            }
            return base.IsAppliedBlock(visit, newBlockInfo);
        }
    }
}
