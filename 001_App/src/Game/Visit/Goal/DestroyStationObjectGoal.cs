/*
 * Defines a manual demolition goal for objects marked NEW_DESTROY. Only such objects create a need
 * or keep the goal relevant. Begin adjusts the build time from the visitor's nature, and
 * StartSession re-checks the state and starts destruction. EndSession runs the base first, then
 * tags the session object "destructed" and finishes destruction.
 */
using System.Linq;
using App.Game.Visit.Support;
using Common;
using Common.UX;
using UnityEngine;

namespace App.Game.Visit.Goal {

	[CreateAssetMenu(fileName = "DESTROY", menuName = "Persona/Goals/Destroy")]
	public class DestroyStationObjectGoal : AbstractStationObjectWorkGoal {

		public override int NoiseValue => 17;
		public override bool Manually => true;

		public override GoalNeed DeterminateNeed(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo, int step, int distance) {
			if (objectInfo.State != GameSpaceStation.StationObjectInfoState.NEW_DESTROY) {
				return GoalNeed.NONE;
			}
			return GoalNeed.ONE;
		}

		public override void EndSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo sessionObjectInfo) {
			base.EndSession(visit, sessionObjectInfo);
			
			var stationObjectInfo = visit.Session.Object;
			stationObjectInfo.AddTag("destructed");
			stationObjectInfo.EndDestroy(false);
		}

		public override bool IsRelevant(GamePersonaVisit visit) {
			return base.IsRelevant(visit) && visit.CurrentTarget?.Object?.State == GameSpaceStation.StationObjectInfoState.NEW_DESTROY;
		}

		public override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo stationObjectInfo) {
			base.StartSession(visit, stationObjectInfo);

			// The state can change between targeting and starting, so the check repeats here,
			// after the base session has already been started.
			if (stationObjectInfo.State != GameSpaceStation.StationObjectInfoState.NEW_DESTROY) {
				return false;
			}

			stationObjectInfo.StartDestroy(false);
			
			return true;
		}

		public override bool Begin(GamePersonaVisit visit, GamePersonaTarget target) {
			target.Object.CustomBuildTime = visit.Nature.DetermineTime(
				target.Object, 
				target.Object.BuildTime,
				DataTypes.Trait.PersonaTraitEffectKind.WORK_SESSION_TIME
			);
			return base.Begin(visit, target);
		}

        public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo) {
            // The session takes half the build time and never less than 1: BuildTime 7 gives 3,
            // and BuildTime 1 gives 0, which is raised to 1.
            return Mathf.Max(objectInfo.BuildTime / 2, 1);
        }
        
	}
}
