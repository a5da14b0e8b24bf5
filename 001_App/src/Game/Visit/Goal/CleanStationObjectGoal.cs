/*
 * Defines a manual cleaning goal that removes a station object. Begin sets the object's custom
 * build time from the visitor's nature and the WORK_SESSION_TIME trait effect, StartSession begins
 * destruction, and the session length is the object's BuildTime.
 */
using App.Game.Visit.Support;
using Common;
using Common.DI;
using Common.UX;
using UnityEngine;

namespace App.Game.Visit.Goal {

	[CreateAssetMenu(fileName = "CLEAN", menuName = "Persona/Goals/Clean")]
	public class CleanStationObjectGoal : AbstractStationObjectWorkGoal {

		public override int NoiseValue => 7;
		public override bool Manually => true;

		public override bool Begin(GamePersonaVisit visit, GamePersonaTarget target) {
			// Without a target object there is nothing to time or destroy, so the goal refuses to
			// begin.
			if (target.Object == null) {
				return false;
			}
			
			target.Object.CustomBuildTime = visit.Nature.DetermineTime(
				target.Object, 
				target.Object.BuildTime,
				DataTypes.Trait.PersonaTraitEffectKind.WORK_SESSION_TIME
			);
			return base.Begin(visit, target);
		}

		public override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo stationObjectInfo) {
			stationObjectInfo.StartDestroy(false);

			return base.StartSession(visit, stationObjectInfo);
		}

		public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo) {
			return objectInfo.BuildTime;
		}
		
	}
}
