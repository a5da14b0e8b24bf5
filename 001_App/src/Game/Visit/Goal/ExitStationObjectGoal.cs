/*
 * Exit goal that charges no fee and gives a fixed block session time of 10. Its End has an empty
 * body, so the base End logic does not run.
 */
using App.DataTypes.Story;
using Common.DI;
using UnityEngine;

namespace App.Game.Visit.Goal
{
    [CreateAssetMenu(menuName = "Persona/Goals/Exit", fileName = "EXIT")]
    public class ExitStationObjectGoal : AbstractStationGoal
    {
        public override bool NoFee => true;

        public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo)
        {
            return 10;
        }

        public override void End(GamePersonaVisit visit)
        {

        }

        private readonly Inject<GameUniverse> universe;
    }
}
