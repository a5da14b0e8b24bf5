/*
 * Goal that turns a visitor into the race named by its "TransformRace" data string.
 * DeterminateTarget chooses it on SIMPLE blocks with the "TransformChance" probability when that
 * race differs from the current one. StartSession refuses the session when the race is missing or
 * already matches, and sets Dusting otherwise. End spawns one visit of the new race at the same
 * position, starts it on TRANSFORM_END aimed at the original, and freezes the original.
 */
using System;
using Common;
using Common.GFX;
using Common.UX;
using Common.Unity;
using Common.Unity.Ext;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Trait;
using App.Game;
using App.Game.Visit.Support;
using DataTypes.Story;
using UnityEngine;

namespace App.Game.Visit.Goal
{
  [CreateAssetMenu(fileName = "TRANSFORM", menuName = "Persona/Goals/Transform")]
  public class TransformStationGoal : AbstractStationGoal
  {
    public override int Weight => base.Weight + 5000;

    protected override StoryStationObject.InteractKindVariant? InteractKindVariant => StoryStationObject.InteractKindVariant.IDLE;

    public override void DoingAtNight(GamePersonaVisit visit)
    {
      base.DoingAtNight(visit);
      // Arrested or kicked-out visits never spawn a replacement at night.
      if (visit.IsArrested || visit.IsKickedOut) return;
      var transformRace = Deps.StoryUniverse.Get.GetRace(visit.GetDataString("TransformRace"));
      if (transformRace != null && transformRace == visit.Race)
      {
        var queueItem = new StoryVisitQueueItem(transformRace, 1);
        GamePersonaVisit persona = Deps.Universe.Get.Migration.NewVisits(queueItem)[0];
        Deps.Universe.Get.Migration.StartAcceptedVisit(persona);
        persona.StartSession(new Support.GamePersonaTarget(visit, Goals.TRANSFORM_END), true);
        persona.WorldPosition = visit.WorldPosition;
      }
    }

    public override GamePersonaTarget DeterminateTarget(GamePersonaVisit visit)
    {
      if (visit.IsArrested) return null;
      if (visit.StationBlock?.Type.Kind == StoryStationBlockKind.SIMPLE)
      {
        var transformRace = Deps.StoryUniverse.Get.GetRace(visit.GetDataString("TransformRace"));
        // Without data the chance is 0.1, so about one evaluation in ten on a SIMPLE block picks
        // this goal.
        var transformChance = visit.GetDataFloat("TransformChance", 0.1f);
        // transformRace uses Unity's implicit bool, so a name that resolves to no race never
        // transforms.
        if (transformRace && transformRace != visit.Race && GameRandom.Default.IsTrue(transformChance))
        {
          return new Support.GamePersonaTarget(visit.StationBlock, this);
        }
      }
      return base.DeterminateTarget(visit);
    }

    protected override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo)
    {
      var transformRace = Deps.StoryUniverse.Get.GetRace(visit.GetDataString("TransformRace"));
      // Returning false rejects the session when no race resolves or the visitor already has that
      // race.
      if (!transformRace || transformRace == visit.Race) return false;
      visit.Flags |= GamePersonaFlags.Dusting;
      return base.StartSession(visit, blockInfo);
    }

    public override int GetSessionTimeFor(GamePersonaVisit visit, Support.GamePersonaTarget target)
    {
      return GameRandom.Default.OneOf(20, 25);
    }

    public override void End(GamePersonaVisit visit)
    {
      var transformRace = Deps.StoryUniverse.Get.GetRace(visit.GetDataString("TransformRace"));
      // Freeze is cleared first and set again only when a new body is actually spawned below.
      visit.Flags &= ~GamePersonaFlags.Freeze;
      if (transformRace && transformRace != visit.Race)
      {
        var queueItem = new StoryVisitQueueItem(transformRace, 1);
        // One visit is requested from the queue item, and index 0 takes it.
        GamePersonaVisit persona = Deps.Universe.Get.Migration.NewVisits(queueItem)[0];
        Deps.Universe.Get.Migration.StartAcceptedVisit(persona);
        // TRANSFORM_END aimed at the original visit is what later sends the frozen original out.
        persona.StartSession(new Support.GamePersonaTarget(visit, Goals.TRANSFORM_END), true);
        persona.WorldPosition = visit.WorldPosition;
        persona.Flags |= GamePersonaFlags.Dusting;
        visit.Flags |= GamePersonaFlags.Freeze;
      }
      base.End(visit);
    }
  }
}
