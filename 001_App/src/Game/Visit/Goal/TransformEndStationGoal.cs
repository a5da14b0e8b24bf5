/*
 * Second half of a transformation: the newly spawned persona interacts in SEAT mode with the
 * Dusting flag set for 30, 35 or 40 units. At the end it sends its target visit, the original
 * body, out and clears its own Freeze flag.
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
  [CreateAssetMenu(fileName = "TRANSFORM_END", menuName = "Persona/Goals/TransformEnd")]
  public class TransformEndStationGoal : AbstractStationGoal
  {
    public override bool Manually => true;

    protected override StoryStationObject.InteractKindVariant? InteractKindVariant => StoryStationObject.InteractKindVariant.SEAT;

    protected override bool StartSession(GamePersonaVisit visit, GamePersonaVisit targetVisit)
    {
      visit.Flags |= GamePersonaFlags.Dusting;
      return base.StartSession(visit, targetVisit);
    }

    public override int GetSessionTimeFor(GamePersonaVisit visit, Support.GamePersonaTarget target)
    {
      return GameRandom.Default.OneOf(30, 35, 40);
    }

    public override void End(GamePersonaVisit visit)
    {
      // Session.Visit is the visit this session targets, which TransformStationGoal sets to the
      // original persona.
      visit.Session.Visit.ToOut();
      visit.Flags &= ~GamePersonaFlags.Freeze;
      base.End(visit);
    }
  }
}
