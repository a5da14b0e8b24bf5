/*
 * Manual goal with the highest possible weight. Starting its session only adds a "Pooh!" thought
 * before the base start logic, and all other behaviour, including session length, comes from
 * AbstractStationGoal.
 */
using App.BehaviourX;
using App.Game.Visit.Support;
using Common;
using Common.Unity;

namespace App.Game.Visit.Goal
{
    [UnityEngine.CreateAssetMenu(fileName = "BREAK_SESSION_AFTER", menuName = "Persona/Goals/BreakSessionAfter")]
    public class BreakSessionAfterStationGoal : AbstractStationGoal
    {
        public override bool Manually => true;

        public override int Weight => int.MaxValue;

        protected override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo)
        {
            visit.Think(new GamePersonaVisitThink(null, "Pooh!", 15));

            return base.StartSession(visit, blockInfo);
        }
    }
}
