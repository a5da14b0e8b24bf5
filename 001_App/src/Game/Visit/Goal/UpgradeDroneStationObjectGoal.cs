/*
 * Goal for a visitor that walks to a station object and grants the object's worker owners one
 * missing trait each from the configured list. Each availability check rolls "UpgradeDroneChance",
 * which defaults to 0.1. DeterminateNeed accepts only unbusy, non-modifier objects within
 * maxDistance that have a worker missing a listed trait. EndSession adds the traits, with a
 * lifetime from "UpgradeDroneLifetime" or 360. No fee or session effects apply.
 */
using System;
using Common;
using Common.Ext;
using Common.GFX;
using Common.Types;
using Common.UX;
using Common.Unity;
using Common.Unity.Ext;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Trait;
using App.Game;
using App.Game.Visit;
using App.Game.Visit.Support;
using DataTypes.Story;
using UnityEngine;

namespace App.Game.Visit.Goal
{
  [CreateAssetMenu(fileName = "UPGRADE_DRONE", menuName = "Persona/Goals/Upgrade Drone")]
  public class UpgradeDroneStationObjectGoal : AbstractStationGoal
  {
    [SerializeField] private int maxDistance = 25;
    [SerializeField] private PersonaTrait[] traits;
    [SerializeField] private int defaultTraitLifetime = 360;
    
    public override int Weight => 4000;

    public override bool NoFee => true;
    public override bool NoSessionEffects => true;    

    public override ObjectAnimationState? InteractObjectAnimationState => ObjectAnimationState.TURN_ON;
    protected override StoryStationObject.InteractKindVariant? InteractKindVariant => StoryStationObject.InteractKindVariant.INTERACT;
    
    public override bool IsRelevant(GamePersonaVisit visit)
    {
      // A null target object yields false, because a null compared with true or false is never
      // equal.
      var stationObjectInfo = visit.CurrentTarget.Object;
      return stationObjectInfo?.IsBusy == false &&
              visit.CurrentTarget.Object?.HasNormalState == true &&
              visit.CurrentTarget.Object?.IsNeedCoWorkerAtNow == false;
    }

    public override bool IsAvailableNowFor(GamePersonaVisit visit)
    {
      var upgradeDroneChance = visit.GetDataFloat("UpgradeDroneChance", 0.1f);
      // The roll happens on every call, so the goal can be available on one check and not the
      // next; with the default about one check in ten passes.
      if (GameRandom.Default.IsTrue(upgradeDroneChance)) return true;
      return false;
    }

    public override GoalNeed DeterminateNeed(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo, int step, int distance)
    {
      if (objectInfo.Type.SessionSpec.Modificator)
      {
        return GoalNeed.NONE;
      }

      if (objectInfo.IsBusy)
      {
        return GoalNeed.NONE;
      }
      
      // With maxDistance 25, an object at distance 30 gets NONE; a maxDistance of 0 or less turns
      // the limit off.
      if (maxDistance > 0 && distance > maxDistance)
      {
        return GoalNeed.NONE;
      }

      var workers = objectInfo.Owners;
      var count = workers.Count;
      // The first worker missing any listed trait returns a distance-based need; non-worker owners
      // and workers holding every trait add nothing.
      for (var k = 0; k < count; k++)
      {
        var worker = workers[k];
        if (worker.IsWorker)
        {
          var need = false;
          foreach (var trait in traits)
          {
            if (!worker.Nature.HasTrait(trait))
            {
              need = true;
              break;
            }
          }

          if (need)
          {
            return GoalNeed.OfDistance(distance, 1);
          }
        }
      }
      return GoalNeed.NONE;
    }

    public override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo stationObjectInfo)
    {
      visit.Think(new GamePersonaVisitThink(null,
        L18N.T_RandomOfSerial("gm.goal.upgrade.drone.start.think", 1),
        15));
      
      return base.StartSession(visit, stationObjectInfo);
    }

    public override void EndSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo sessionObjectInfo)
    {
      // Lifetime comes from visit data, falling back to the serialized default of 360.
      int lifetime = visit.GetDataInt("UpgradeDroneLifetime", defaultTraitLifetime);
      
      foreach (var worker in sessionObjectInfo.Owners)
      {
        if (worker.IsWorker)
        {
          // Traits are tried in random order and the loop stops at the first missing one, so each
          // worker gains at most one trait per session, announced by a thought.
          foreach (var trait in traits.Randomized())
          {
            if (!worker.Nature.HasTrait(trait))
            {
              worker.Nature.AddTrait(trait, worker, lifetime);
              visit.Think(new GamePersonaVisitThink(trait.Icon,
                L18N.T("gm.goal.upgrade.drone.end.think", trait.Title),
                15));              
              break;
            }
          }
        }
      }
      base.EndSession(visit, sessionObjectInfo);
    }
    
    public override int GetSessionTimeFor(GamePersonaVisit visit, Support.GamePersonaTarget target)
    {
      return GameRandom.Default.Range(40, 60);
    }
  }
}
