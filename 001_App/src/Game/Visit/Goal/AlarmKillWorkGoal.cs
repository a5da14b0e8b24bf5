/*
 * Automatic goal with the highest possible weight, aimed at another visit. It is relevant only
 * while that visit is not free, sits in a block that is not DESTRUCTED and is ON_STATION. The
 * visitor walks to a nearby position, and each session lasts 4.
 */
using Common.DI;
using UnityEngine;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Visit.Support;

namespace App.Game.Visit.Goal {
	[CreateAssetMenu(fileName = "ALARM_KILL", menuName = "Persona/Goals/AlarmKill")]
	public class AlarmKillWorkGoal : AbstractStationObjectWorkGoal {

		private readonly Inject<StoryUniverse> universe;

		public override bool Manually => false;

		public override int Weight => int.MaxValue;

		public override bool WalkToNearPosition => true;

		public override bool IsRelevant(GamePersonaVisit visit) {
			var target = visit.CurrentTarget?.Visit;
			if (target == null) return false;
			if (target.IsFree || target.StationBlock == null || target.StationBlock.State == GameSpaceStation.StationBlockState.DESTRUCTED) return false;
			return target.State == GamePersonaVisitState.ON_STATION;
		}

		public override int GetSessionTimeFor(GamePersonaVisit visit, GamePersonaTarget target) => 4;
	}
}
