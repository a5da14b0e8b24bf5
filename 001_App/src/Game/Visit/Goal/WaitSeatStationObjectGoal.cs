/*
 * Manual seat-interaction goal without session effects; each session lasts 10, 12 or 15 units,
 * chosen at random.
 */
using Common;
using Common.GFX;
using Common.UX;
using Common.Unity.Ext;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Trait;
using App.Game;
using App.Game.Visit.Support;
using UnityEngine;

namespace App.Game.Visit.Goal
{
  [CreateAssetMenu(fileName = "WAIT_SEAT", menuName = "Persona/Goals/WaitSeat")]
  public class WaitSeatStationObjectGoal : InteractStationObjectGoal
  {
    public override bool NoSessionEffects => true;

    public override bool Manually => true;

    public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo)
    {
      return GameRandom.Default.OneOf(10, 12, 15);
    }
  }
}
