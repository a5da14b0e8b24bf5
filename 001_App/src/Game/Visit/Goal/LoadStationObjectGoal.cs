/*
 * Hauls resources: at session end the visitor takes each finite resource it also holds from the
 * object, but only if the object stores or produces it, up to the visitor's maximum. When the
 * target has a NextTarget object, this is a loading leg. Begin then skips the base checks, and
 * IsRelevant and StartSession require the resource named by the target Argument to be above 1 on
 * the source. A session lasts 5.
 */
using App.BehaviourX;
using App.DataTypes.Story;
using App.Game.Visit.Support;
using App.View;
using Common;
using static App.Game.GameSpaceStation;
using UnityEngine;

namespace App.Game.Visit.Goal {
  [CreateAssetMenu(fileName = "LOAD", menuName = "Persona/Goals/Load")]
  public class LoadStationObjectGoal : AbstractStationObjectWorkGoal {
    public override ObjectAnimationState? InteractObjectAnimationState => default;
    

    public override bool Begin(GamePersonaVisit visit, GamePersonaTarget target) {
      // With a next object, the base Begin is never called.
      return target.NextTarget?.Object != null || base.Begin(visit, target);
    }

    public override bool IsRelevant(GamePersonaVisit visit) {
      if (visit.CurrentTarget?.Object?.Disabled == true) return false;
      var stationObject = visit.CurrentTarget?.NextTarget?.Object;
      if (stationObject == null) {
        return base.IsRelevant(visit);
      }
      if (stationObject.Disabled) return false;
      if (!stationObject.HasNormalState) return false;
      var self = visit.CurrentTarget.Object;
      if (self == null) return false;
      if (!self.HasNormalState) return false;
      // Argument names the resource to load. If the object has none of it, or only 1 or less, the
      // target is not relevant.
      var need = StoryResource.ByName(visit.CurrentTarget?.Argument);
      if (self.Resources.TryGet(need, out var resource)) {
        if (resource.Value <= 1) return false;
      } else {
        return false;
      }
      return true;
    }

    public override bool StartSession(GamePersonaVisit visit, StationObjectInfo stationObjectInfo) {
      var need = StoryResource.ByName(visit.CurrentTarget?.Argument);
      // Checked again at session start, because the source may have been drained since the target
      // was chosen.
      if (stationObjectInfo.Resources.TryGet(need, out var resource)) {
        if (resource.Value <= 1) return false;
      } else {
        return false;
      }
      return base.StartSession(visit, stationObjectInfo);
    }

    public override void EndSession(GamePersonaVisit visit, StationObjectInfo sessionObjectInfo) {
      if (sessionObjectInfo != null) {
        foreach (var resource in sessionObjectInfo.Resources) {
          if (!resource.Type.MaxInfinity) {
            if (visit.Resources.Has(resource.Type)) {
              if (sessionObjectInfo.IsStorageFor(resource.Type) || sessionObjectInfo.IsProducerFor(resource)) {
                // The amount is the smaller of the visitor's maximum and the object's stock.
                // Example: maximum 10 and stock 4 moves 4. The visitor gains it and the object
                // loses it.
                var load = Mathf.Min(visit.Resources.GetMax(resource.Type), sessionObjectInfo.Resources.Get(resource.Type).Value);
                HUDTextView.Create("LoadGoal").From(new GameResource(resource.Type, load), true).ShowAt(visit).SlideUp(2).AutoDestroy(1.75f);
                visit.Resources.Inc(resource.Type, load);
                resource.Dec(load, sessionObjectInfo.Resources);
              }
            }
          }
        }
      }
      base.EndSession(visit, sessionObjectInfo);
    }

    public override int GetSessionTimeFor(GamePersonaVisit visit, GamePersonaTarget target) {
      return 5;
    }
  }
}
