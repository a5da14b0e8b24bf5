/*
 * Parasite-type visits run under a ParasiteStationVisitController with only short walks, dying,
 * being born and sleeping as goals. The nature flag restates the base default of false.
 */
using App.Game.AI;
using App.Game.Visit.Goal;

namespace App.Game.Visit {
    public class BluemiteVisitScript : SimpleVisitScript {
        public override bool PersonaNatureNotSavable {
            get => false;
        }

        public override AbstractStationVisitController CreateStationController(GamePersonaVisit visit) {
            return new ParasiteStationVisitController(visit);
        }

        public override AbstractStationGoal[] DetermineGoals(GamePersonaVisit visit) {
            return new[] {
                Goals.IDLE_SHORT_WALK,
                Goals.DIE,
                Goals.BORN,
                Goals.SLEEP,
            };
        }
    }
}
