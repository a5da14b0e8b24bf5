/*
 * Defines a seated goal that is taken once a visitor's Health reaches its minimum.
 * DeterminateTarget then targets the visitor's own block, StartSession shows a dead-mood thought,
 * and after a fixed 15-unit session End sends the visitor out.
 */
using App.DataTypes.Story.StationObject;
using StationObject = App.DataTypes.Story.StationObject;
using Common;
using Common.UX;
using UnityEngine;
using App.Game.Visit.Support;

namespace App.Game.Visit.Goal {

	[CreateAssetMenu(fileName = "DIE", menuName = "Persona/Goals/Die")]
	public class DieStationGoal : AbstractStationGoal {

		public override int Weight => 32767;
		protected override StationObject.StoryStationObject.InteractKindVariant? InteractKindVariant =>
			StationObject.StoryStationObject.InteractKindVariant.SEAT;

		public override GamePersonaTarget DeterminateTarget(GamePersonaVisit visit) {
			if (Deps.StoryUniverse.Try(out var storyUniverse)) {
				var healthResource = storyUniverse.GetResource("Health");
				// If the story universe is missing, it has no Health resource, or the visitor's
				// Health is above its minimum, the base target is used.
				if (healthResource != null && visit.Resources.TryGet(healthResource, out var gameResource) && gameResource.IsMinValue) {
					return new GamePersonaTarget(visit.StationBlock, GoalNeed.ONE, this);
				}
			}
			return base.DeterminateTarget(visit);
		}

		protected override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo) {
			visit.Think(new GamePersonaVisitThink(null, RichTexts.Icon("mood-dead"), 15));
			
			return base.StartSession(visit, blockInfo);
		}

		public override int GetSessionTimeFor(GamePersonaVisit visit, GamePersonaTarget target) {
			return 15;
		}

		public override void End(GamePersonaVisit visit) {
			base.End(visit);
			
			visit.ToOut(false);
		}

	}
}
