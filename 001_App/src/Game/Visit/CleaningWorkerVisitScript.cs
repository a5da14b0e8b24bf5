/*
 * A worker variant whose only goals are cleaning trash bins and other cleaning, idling, and
 * leaving to be destroyed.
 */
using App.Game.AI;
using App.Game.Visit.Goal;

namespace App.Game.Visit {
	public class CleaningWorkerVisitScript : WorkerVisitScript {
		public override AbstractStationGoal[] DetermineGoals(GamePersonaVisit visit) {
			return new AbstractStationGoal[] {
				Goals.CLEAN_TRASH_BIN,
				Goals.CLEAN,
				Goals.IDLE,
				Goals.EXIT_TO_DESTROY,
			};
		}
	}
}
