/*
 * A worker variant whose goals are limited to destroying, repairing, building, idling and leaving
 * to be destroyed. Everything else is inherited from WorkerVisitScript.
 */
using App.Game.Visit.Goal;

namespace App.Game.Visit {
    public class BuildingWorkerVisitScript : WorkerVisitScript {
        public override AbstractStationGoal[] DetermineGoals(GamePersonaVisit visit) {
            return new AbstractStationGoal[] {
                Goals.DESTROY,
                Goals.REPAIR,
                Goals.BUILD,
                Goals.IDLE,
                Goals.EXIT_TO_DESTROY,
            };
        }
    }
}
