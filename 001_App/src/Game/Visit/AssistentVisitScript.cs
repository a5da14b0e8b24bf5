/*
 * Assistant visits use their own station controller, only idle, walk and interact, keep an
 * unsavable nature, and return -1 visit days, the value the base uses for infinite stays.
 */
using App.Game.AI;
using App.Game.Visit.Goal;

namespace App.Game.Visit {
	public class AssistentVisitScript : SimpleVisitScript {
		public override bool PersonaNatureNotSavable {
			get => true;
		}

		public override AbstractStationVisitController CreateStationController(GamePersonaVisit visit) {
			return new AssistantStationVisitController(visit);
		}

		public override AbstractStationGoal[] DetermineGoals(GamePersonaVisit visit) {
			return new[] {
				Goals.IDLE,
				Goals.IDLE_WALK,
				Goals.INTERACT,
				Goals.INTERACT_NEAR,
			};
		}

		public override int DetermineVisitDays(GamePersonaVisit visit) => -1;
	}
}
