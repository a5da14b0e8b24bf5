/*
 * An object-use goal for visitors who lack a required need resource, weighted 100 above the base
 * interact goal. DeterminateNeed runs a chain of rejection checks and then keeps only objects
 * whose session changes that required resource. It scores a kept object by its total profit weight
 * divided by distance to the power 1.5.
 */
using System.Linq;
using App.BehaviourX;
using static App.Game.GameSpaceStation;
using UnityEngine;

namespace App.Game.Visit.Goal {
  [CreateAssetMenu(fileName = "INTERACT_BUREAUCRACY", menuName = "Persona/Goals/InteractBureaucracy")]
  public class InteractBureaucracyStationObjectGoal : InteractStationObjectGoal {
    public override int Weight => base.Weight + 100;

    public override bool IsAvailableNowFor(GamePersonaVisit visit) {
      // The goal is offered only while FindRequiredNeedResourceType gives a result that converts
      // to true; DeterminateNeed repeats the same test.
      return visit.Resources.FindRequiredNeedResourceType();
    }

    public override GoalNeed DeterminateNeed(GamePersonaVisit visit, StationObjectInfo objectInfo, int step, int distance) {
      // Unlike the base goal, this one also rejects visitors who cannot inspect and busy objects.
      if (!visit.IsCanToInspect) return GoalNeed.NONE;
      if (objectInfo.IsBusy || objectInfo.Disabled) return GoalNeed.NONE;
      if (objectInfo.IsBroken || !objectInfo.HasNormalState) return GoalNeed.NONE;
      if (objectInfo.Type.SessionSpec.Modificator) return GoalNeed.NONE;
      if (!objectInfo.Type.SessionSpec.Enabled) return GoalNeed.NONE;
      if (!visit.IsVisitor) return GoalNeed.NONE;
      if (objectInfo.HasOwners() && !objectInfo.IsOwner(visit)) return GoalNeed.NONE;
      if (objectInfo.IsNeedCoWorkerAtNow) return GoalNeed.NONE;
      if (objectInfo.Type.VisibilityMaxDistance > -1 && distance > objectInfo.Type.VisibilityMaxDistance) return GoalNeed.NONE;
      
      var requiredNeedResource = visit.Resources.FindRequiredNeedResourceType();
      if (!requiredNeedResource) return GoalNeed.NONE;
      
      var profit = objectInfo.GetSessionResourceEffects(false, visit);
      
      var foundRequiredNeedResource = false;
      // Walks the resources that the profit would change and stops early once the required one is
      // found.
      visit.Resources.DetectWillProfitChange(profit, (resource, _) => {
        if (resource == requiredNeedResource) {
          foundRequiredNeedResource = true;
          return false;
        }
        return true;
      });
      if (!foundRequiredNeedResource) return GoalNeed.NONE;
      
      // If the object lists required resources, the session must also change at least one of them.
      var resourceEffectRequires = objectInfo.GetSessionResourceEffectRequires(visit);
      if (resourceEffectRequires.Count > 0) {
        var foundResourceEffectRequires = false;
        visit.Resources.DetectWillProfitChange(profit, (resource, _) => {
          if (resourceEffectRequires.Contains(resource)) {
            foundResourceEffectRequires = true;
            return false;
          }
          return true;
        });
        if (!foundResourceEffectRequires) return GoalNeed.NONE;
      }
      
      if (objectInfo.HasSessionResourceEffectMinRequires() && !visit.Resources.IsWillProfitChange(profit, objectInfo.GetSessionResourceEffectMinRequires(visit))) return GoalNeed.NONE;
      
      var profitWeight = 0;
      visit.Resources.DetectWillProfitChange(profit, (resource, change) => {
        profitWeight += GameResource.CalculateWeight(resource, change, visit.Resources);
        return true;
      });
      
      // The result stays at least as large as the base when distance is 0 or 1, because the
      // divisor is clamped to at least 1. Example: profitWeight 5 at distance 4 gives 5000 / 8 =
      // 625.
      var weight = profitWeight * 1000 / Mathf.Max(Mathf.Pow(distance, 1.5f), 1);
      return new GoalNeed {
          Weight = (int)weight
      };
    }
  }
}
