/*
 * A manually triggered goal for a target whose block holds SEAT_NEAR objects; all SEAT_NEAR
 * objects in that block are treated as one shared session. The session time is the longest among
 * them, and cost and resource effects are summed over them. Each of them gets the visit added on
 * start and removed on end, around the base handling of the target object.
 * InteractStationObjectGoal.GetOverridedTargetAtFind sends seat targets here.
 */
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Support;
using App.Game.Visit.Support;
using Common;
using static App.Game.GameSpaceStation;
using UnityEngine;

namespace App.Game.Visit.Goal {
  [CreateAssetMenu(fileName = "INTERACT_NEAR", menuName = "Persona/Goals/InteractNear")]
  public class InteractNearStationObjectGoal : InteractStationObjectGoal {
    public override bool Manually => true;

    public override bool IsRelevant(GamePersonaVisit visit) {
      var stationObjectInfo = visit.CurrentTarget.Object;
      // Unlike the base goal, this does not drop the target when it needs a co-worker.
      return stationObjectInfo is { IsBusy: false } && visit.CurrentTarget.Object is { HasNormalState: true };
    }
    
    public override int GetSessionTimeFor(GamePersonaVisit visit, StationObjectInfo objectInfo) {
      // Starts at 1, so a block with no SEAT_NEAR objects still yields 1. Example: neighbours with
      // times 3 and 7 give 7.
      var max = 1;
      foreach (var neigh in objectInfo.Block.Objects) {
        if (neigh.Type.InteractKind == StoryStationObject.InteractKindVariant.SEAT_NEAR) {
          var sessionTimeOther = neigh.GetSessionTime();
          if (sessionTimeOther > max) {
            max = sessionTimeOther;
          }
        }
      }
      return max;
    }
    
    public override GameResources GetSessionCost(GamePersonaVisit visit, StationObjectInfo objectInfo) {
      var c = new GameResources();
      
      // The cost covers every SEAT_NEAR object in the block, which can include the target itself.
      foreach (var neigh in objectInfo.Block.Objects) {
        if (neigh.Type.InteractKind == StoryStationObject.InteractKindVariant.SEAT_NEAR) {
          c.Inc(GameCosts.OfSession(neigh));
        }
      }
      
      return c;
    }

    public override GameResources GetSessionResourceEffects(GamePersonaVisit visit, StationObjectInfo objectInfo) {
      var c = new GameResources();
      
      foreach (var neigh in objectInfo.Block.Objects) {
        if (neigh.Type.InteractKind == StoryStationObject.InteractKindVariant.SEAT_NEAR) {
          // The base effects are taken per neighbour, not for the target object, and then added
          // together.
          c.Inc(base.GetSessionResourceEffects(visit, neigh));
        }
      }
      
      return c;
    }

    public override bool StartSession(GamePersonaVisit visit, StationObjectInfo stationObjectInfo) {
      foreach (var neigh in stationObjectInfo.Block.Objects) {
        if (neigh.Type.InteractKind == StoryStationObject.InteractKindVariant.SEAT_NEAR) {
          // Every SEAT_NEAR neighbour is marked as in session. EndSession removes the same set, so
          // the two loops must keep the same filter.
          neigh.AddSession(visit);
        }
      }
      // The target's own session starts only after the neighbours are marked.
      return base.StartSession(visit, stationObjectInfo);
    }

    public override void EndSession(GamePersonaVisit visit, StationObjectInfo sessionObjectInfo) {
      foreach (var neigh in sessionObjectInfo.Block.Objects) {
        if (neigh.Type.InteractKind == StoryStationObject.InteractKindVariant.SEAT_NEAR) {
          neigh.RemoveSession(visit);
        }
      }
      base.EndSession(visit, sessionObjectInfo);
    }
  }
}
