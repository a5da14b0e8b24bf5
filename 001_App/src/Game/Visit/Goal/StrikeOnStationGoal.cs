/*
 * Goal that makes a visitor strike at its own station block. Its weight is 99999, and its target
 * is the visitor's block with a need weight of 99999. Each session starts with one random protest
 * thought and lasts 5, 7 or 10 units.
 */
using Common;
using Common.Types;
using Common.Unity;
using UnityEngine;

namespace App.Game.Visit.Goal
{
  [CreateAssetMenu(fileName = "STRIKE_ON_STATION", menuName = "Persona/Goals/StrikeOnStation")]
  public class StrikeOnStationGoal : AbstractStationGoal
  {
    public override int Weight => 99999;

    public override Support.GamePersonaTarget DeterminateTarget(GamePersonaVisit visit)
    {
      return new Support.GamePersonaTarget(visit.StationBlock, new GoalNeed { Weight = 99999 }, Goals.STRIKE_ON_STATION);
    }

    protected override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo)
    {
      visit.Think(new GamePersonaVisitThink(
        Common.GFX.IconPacks.Get("exclamation-mark"),
        L18N.T(GameRandom.Default.OneOf("gm.strike.quote", "gm.more.quote", "gm.better.quote", "gm.demands.quote", "gm.justice.quote")),
        15)
      );
      return base.StartSession(visit, blockInfo);
    }

    public override int GetSessionTimeFor(GamePersonaVisit visit, Support.GamePersonaTarget target)
    {
      // OneOf picks one of the listed values, so a session never lasts any other length.
      return Common.GameRandom.Default.OneOf(5, 7, 10);
    }
  }
}
