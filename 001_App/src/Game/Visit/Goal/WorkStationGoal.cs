/*
 * Goal that sends contracted workers to staff station objects during their shift. DeterminateNeed
 * returns ONE only when the object's work spec is enabled, the object is usable, the hour is in
 * the shift and outside the break, and the visitor has the worker trait, a matching contract, and
 * an object needing a co-worker. Session length runs to the next break or shift end. Ticks end the
 * session early on resource shortage, disabling, lost co-worker status or a second co-worker.
 */
using System;
using System.Linq;
using Common;
using Common.GFX;
using Common.UX;
using Common.Unity.Ext;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Trait;
using App.DataTypes.Work;
using App.Game;
using App.Game.Visit.Support;
using App.Game.Work;
using UnityEngine;

namespace App.Game.Visit.Goal
{
  [CreateAssetMenu(fileName = "WORK", menuName = "Persona/Goals/Work")]
  public class WorkStationGoal : AbstractStationGoal
  {
    public override int Weight => 3000;
    public override bool NoFee => true;

    public override StoryStationObject.InteractKindVariant? GetInteractKindVariant(GamePersonaVisit visit, StoryStationObject objectType, StoryStationObject rootObjectType)
    {
      return objectType.WorkSpec.InteractKind;
    }

    public override GoalNeed DeterminateNeed(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo, int step, int distance)
    {
      var workSpec = objectInfo.Type.WorkSpec;
      if (!workSpec.Enabled || objectInfo.Disabled) 
      {
        return GoalNeed.NONE;
      }
      
      GameDate now = GameDate.Now;
      int hour = now.Hour;
      int hourStart = workSpec.Type.StartHour;
      int hourEnd = workSpec.Type.EndHour;
      // Example: a 9–17 shift accepts hours 8 through 16, since the hour before start lets workers
      // arrive early and hour 17 is already outside.
      if (hour < hourStart - 1 || hour >= hourEnd)
      {
        return GoalNeed.NONE;
      }

      if (hour >= workSpec.Type.BreakStartHour && hour < workSpec.Type.BreakEndHour)
      {
        return GoalNeed.NONE;
      }
      
      WorkSpec workType = workSpec.Type;
      
      if (objectInfo.IsBroken)
      {
        return GoalNeed.NONE;
      }

      if (objectInfo.IsNeedResourcesForWorking)
      {
        return GoalNeed.NONE;
      }

      if (!visit.Nature.HasTrait(workType.WorkerTrait) || !objectInfo.IsNeedCoWorkerAtNow)
      {
        return GoalNeed.NONE;
      }
      
      var contract = Deps.Universe.Get.HumanResources.FindContractOf(visit);
      if (contract != null && contract.Spec == workType)
      {
        return GoalNeed.ONE;
      }
      
      return GoalNeed.NONE;
    }
    
    public override void TickOnSession(GamePersonaVisit visit)
    {
      base.TickOnSession(visit);
      if (visit.CurrentTarget?.Object != null)
      {
        if (visit.CurrentTarget!.Object.IsNeedResourcesForWorking)
        {
          visit.EndSession(false, true);
          return;
        }
        if (visit.CurrentTarget!.Object.Disabled || !visit.IsCoWorker)
        {
          visit.EndSession(true, true);
          return;
        }
        // More than one co-worker in session ends this session, so one object is not staffed
        // twice.
        if (visit.CurrentTarget!.Object.SessionCoWorkerVisits.Count() > 1)
        {
          visit.EndSession(true, true);
          return;
        }
      }
    }

    public override void EndSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo sessionObjectInfo)
    {
      base.EndSession(visit, sessionObjectInfo);
    }

    public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo)
    {
      WorkSpec workSpec = objectInfo.Type.WorkSpec.Type;
      var now = Deps.Universe.Get.Now;
      // Example: at 10:30 (630 minutes) with a break at 12, the session lasts 12*60 - 630 + 1 = 91
      // minutes; at 14:00 after the break, with the shift ending at 17, it lasts 181.
      int minuteOfDay = now.Hour * 60 + now.Minute;
      if (now.Hour >= workSpec.BreakEndHour)
      {
        return workSpec.EndHour * 60 - minuteOfDay + 1;
      }

      return workSpec.BreakStartHour * 60 - minuteOfDay + 1;
    }
  }
}
