/*
 * Defines a manually assigned idle goal in which the visitor talks: StartSession plays the talk
 * animation on the result's mini view and shows a "..." thought for 30 before the base session
 * starts, and the session lasts 20, 30 or 40 at random.
 */
using App.DataTypes.Story.StationObject;
using StationObject = App.DataTypes.Story.StationObject;
using Common;
using Common.UX;
using App.Game.Visit.Support;
using UnityEngine;

namespace App.Game.Visit.Goal {

	[CreateAssetMenu(fileName = "CALL_TO_TALK", menuName = "Persona/Goals/CallToTalk")]
	public class CallToTalkStationGoal : AbstractStationGoal {

		public override int Weight => 5000;
		public override bool Manually => true;
		protected override StationObject.StoryStationObject.InteractKindVariant? InteractKindVariant =>
			StationObject.StoryStationObject.InteractKindVariant.IDLE;

		public override int GetSessionTimeFor(GamePersonaVisit visit, GamePersonaTarget target) {
			return GameRandom.Default.OneOf(20, 30, 40);
		}

		protected override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo) {
			visit.Result.MiniView.Talk();

			visit.Think(new GamePersonaVisitThink(null, "...", 30));
			
			return base.StartSession(visit, blockInfo);
		}

	}

}
