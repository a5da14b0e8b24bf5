/*
 * The default goal for a visitor using a station object. DeterminateNeed rejects unusable or
 * off-limits objects. It then favours sessions that remove an unnecessary trait the visitor has,
 * and otherwise scores by resource profit scaled with GoalNeed.OfDistance. Seat targets are
 * rerouted to INTERACT_NEAR when the target is found. Sessions may produce start and tick phrases.
 * TickOnSession ends the session once the object needs a co-worker, matching IsRelevant, which
 * rejects such targets up front. The bureaucracy and near goals inherit from this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Visit.Support;
using Common;
using Common.DI;
using Common.Types;
using static App.Game.GameSpaceStation;
using UnityEngine;

namespace App.Game.Visit.Goal {
  [CreateAssetMenu(fileName = "INTERACT", menuName = "Persona/Goals/Interact")]
  public class InteractStationObjectGoal : AbstractStationGoal {
    private readonly InjectHolder<GameSpaceStation> spaceStation = Deps.SpaceStation;

    public override bool IsRelevant(GamePersonaVisit visit) {
      var stationObjectInfo = visit.CurrentTarget.Object;
      // The target stays relevant only while it is free, in normal state and not waiting for a
      // co-worker.
      return stationObjectInfo is { IsBusy: false } && visit.CurrentTarget.Object is { HasNormalState: true, IsNeedCoWorkerAtNow: false };
    }

    public override void TickOnSession(GamePersonaVisit visit) {
      base.TickOnSession(visit);
      
      if (!string.IsNullOrEmpty(visit.CurrentTarget.Object?.Type.SessionSpec.TickPhrase)) {
        // Each tick has a 5% chance to speak the tick phrase, and only if it localizes to
        // non-blank text.
        if (GameRandom.Default.IsTrue(0.05f)) {
          var phrase = L18N.T_RandomOfSerial(visit.CurrentTarget.Object.Type.SessionSpec.TickPhrase);
          if (!string.IsNullOrWhiteSpace(phrase)) {
            visit.Think(new GamePersonaVisitThink(null, phrase, 15));
          }
        }
      }
      
      // This condition can appear in the middle of a session, so it is checked on every tick.
      if (visit.CurrentTarget.Object is { IsNeedCoWorkerAtNow: true }) {
        visit.EndSession(true, true);
      }
    }

    public override bool StartSession(GamePersonaVisit visit, StationObjectInfo stationObjectInfo) {
      if (!string.IsNullOrEmpty(stationObjectInfo.Type.SessionSpec.StartPhrase)) {
        var phrase = L18N.T_RandomOfSerial(stationObjectInfo.Type.SessionSpec.StartPhrase);
        if (!string.IsNullOrWhiteSpace(phrase)) {
          visit.Think(new GamePersonaVisitThink(null, phrase, 15));
        }
      }
      return base.StartSession(visit, stationObjectInfo);
    }

    public override GamePersonaTarget GetOverridedTargetAtFind(GamePersonaVisit visit, GamePersonaTarget currentTarget) {
      // For a seat, the target is swapped for a random free, accessible object in the same block
      // that has WaitingEffect. The new target uses the INTERACT_NEAR goal and keeps the original
      // need. Null is returned when no such object exists.
      if (currentTarget.Object?.Type.InteractKind == StoryStationObject.InteractKindVariant.SEAT_NEAR) {
        var neighs = new LinkedList<StationObjectInfo>();
        foreach (var neigh in currentTarget.Object.Block.Objects) {
          if (neigh.IsAccessibleFor(visit) && neigh.Type.SessionSpec.WaitingEffect && !neigh.IsBusy) {
            neighs.AddLast(neigh);
          }
        }
        if (neighs.Count == 0) return null;
        return new GamePersonaTarget(GameRandom.Default.OneOf(neighs.ToArray()), Goals.INTERACT_NEAR, currentTarget.GoalNeed);
      }
      // Non-seat targets go through the base find-time override.
      return base.GetOverridedTargetAtFind(visit, currentTarget);
    }

    public override GoalNeed DeterminateNeed(GamePersonaVisit visit, StationObjectInfo objectInfo, int step, int distance) {
      if (objectInfo.IsBroken || objectInfo.Disabled || !objectInfo.HasNormalState) return GoalNeed.NONE;
      if (objectInfo.Type.SessionSpec.Modificator) return GoalNeed.NONE;
      if (!objectInfo.Type.SessionSpec.Enabled) return GoalNeed.NONE;
      if (!visit.IsVisitor) return GoalNeed.NONE;
      if (objectInfo.HasOwners() && !objectInfo.IsOwner(visit)) return GoalNeed.NONE;
      if (objectInfo.IsNeedCoWorkerAtNow) return GoalNeed.NONE;
      if (objectInfo.Type.VisibilityMaxDistance > -1 && distance > objectInfo.Type.VisibilityMaxDistance) return GoalNeed.NONE;
      if (objectInfo.Type.SessionSpec.RequireResources && objectInfo.IsNeedResourcesForWorking) return GoalNeed.NONE;
      // Each REMOVE operation on an unnecessary trait the visitor has adds chance * 1000 /
      // max(distance^1.5, 1). Example: chance 0.5 at distance 4 gives 500 / 8 = 62.5, then 62. A
      // total of 0.01 or less falls through to profit scoring.
      if (objectInfo.Type.SessionSpec.Traits != null) {
        var weight = 0f;
        foreach (var spec in objectInfo.Type.SessionSpec.Traits) {
          if (spec.Operation == StoryStationObjectSessionTraitOperation.REMOVE) {
            if (spec.Trait.Unnecessary) {
              if (visit.Nature.HasTrait(spec.Trait)) {
                weight += spec.Chance * 1000f / Mathf.Max(Mathf.Pow(distance, 1.5f), 1);
              }
            }
          }
        }
        if (weight > 0.01f) {
          return new GoalNeed {
              Weight = (int)weight
          };
        }
      }
      var profit = objectInfo.GetSessionResourceEffects(false, visit);
      // An object whose session changes none of the visitor's resources returns the default
      // GoalNeed.
      if (visit.Resources.IsWillProfitChange(profit)) {
        // Near means the visitor's block is the object's block or its left or right neighbour.
        var near =  visit.StationBlock == objectInfo.Block || visit.StationBlock == objectInfo.Block.LeftBlock || visit.StationBlock == objectInfo.Block.RightBlock;
        if (!visit.Resources.HasAnyNeedResource(profit)) return GoalNeed.NONE;
        // A far object is only worth the trip if it serves the required need resource, when the
        // visitor has one. Near objects skip this test.
        if (!near) {
          var requiredNeedResource = visit.Resources.FindRequiredNeedResourceType();
          if (requiredNeedResource != null) {
            var foundRequiredNeedResource = false;
            visit.Resources.DetectWillProfitChange(profit, (resource, _) => {
              if (resource == requiredNeedResource) {
                foundRequiredNeedResource = true;
                return false;
              }
              return true;
            });
            if (!foundRequiredNeedResource) return GoalNeed.NONE;
          }
        }
        
        // If the object lists required resources, the profit must change at least one of them.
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
        
        // Sums the weight of every resource change and passes it, with the distance, to
        // GoalNeed.OfDistance.
        var profitWeight = 0;
        visit.Resources.DetectWillProfitChange(profit, (resource, change) => {
          profitWeight += GameResource.CalculateWeight(resource, change, visit.Resources);
          return true;
        });
        
        return GoalNeed.OfDistance(distance, profitWeight);
      }
      return default;
    }
  }
}
