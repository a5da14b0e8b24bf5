/*
 * Sends a persona to a ROOT block and, when the goal ends, marks the visit over with reason KICK.
 * Its huge weight and NoFee flag set it apart from ordinary goals.
 */
using static App.Game.GameSpaceStation;
using UnityEngine;

namespace App.Game.Visit.Goal {
  [CreateAssetMenu(fileName = "KICK_OUT", menuName = "Persona/Goals/KickOut")]
  public class KickOutFromStationGoal : AbstractStationGoal {
    public override bool NoFee => true;

    public override GoalNeed DeterminateNeedForBlock(GamePersonaVisit visit, StationBlockInfo blockInfo, int step, int distance) {
      if (blockInfo.Type.Kind != App.DataTypes.Story.StoryStationBlockKind.ROOT) return GoalNeed.NONE;
      return GoalNeed.ONE;
    }

    public override void End(GamePersonaVisit visit) {
      visit.ToOver(GameVisitOverReason.KICK);
      base.End(visit);
    }
    
    public override int Weight => 999999;
  }
}
