/*
 * Manual goal for visits whose documents carry any invalid level. When a session at an object
 * starts, it ends such a visit for INVALID_DOCUMENTS, sends it to EXIT at the root block, shows a
 * random rejection quote as a thought and marks it inspected.
 */
using App.BehaviourX;
using UnityEngine;
using App.Game.Visit.Support;
using Common;
using Common.Types;
using Common.UX;

namespace App.Game.Visit.Goal {
	[CreateAssetMenu(fileName = "AFTER_INTERACT_BUREAUCRACY", menuName = "Persona/Goals/AfterInteractBureaucracy")]
	public class AfterInteractBureaucracyStationObjectGoal : AbstractStationGoal {

		public override bool Manually => true;

		public override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo stationObjectInfo) {
			if (visit.InvalidLevel != PersonaRequestInvalidLevel.NONE) {
				visit.ToOver(GameVisitOverReason.INVALID_DOCUMENTS);
				visit.ApplyTarget(new GamePersonaTarget(Deps.SpaceStation.Get.RootBlock, Goals.EXIT));
				var quote = L18N.T("visitor.quote.when.invalid.and.reject." + GameRandom.Default.Range(0, 6));
				visit.Think(new GamePersonaVisitThink(null, RichTexts.Icon("mood-sick") + RichTexts.Icon("papers-burn") + " " + quote, 30));
				visit.Inspected = true;
			}
			// Always false, so no session runs and the base sound and cost logic is skipped.
			return false;
		}
	}
}
