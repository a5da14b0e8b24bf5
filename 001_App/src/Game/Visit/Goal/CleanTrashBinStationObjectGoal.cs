/*
 * Defines a manual trash-bin cleaning goal that reuses the repair behaviour but has its own noise
 * value and session length.
 */
using App.Game.Visit.Support;
using Common;
using Common.DI;
using Common.UX;
using UnityEngine;
using App.DataTypes.Story;

namespace App.Game.Visit.Goal {

	[CreateAssetMenu(fileName = "CLEAN_TRASH_BIN", menuName = "Persona/Goals/CleanTrashBin")]
	public class CleanTrashBinStationObjectGoal : RepairStationObjectGoal {

		public override int NoiseValue => 5;
		public override bool Manually => true;
		private readonly Inject<DataTypes.Story.Story> story;

		public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo) {
			// The session gets shorter as Strength rises: Strength 60 gives (100 - 60) / 2.5 = 16,
			// and a bin without Strength gets 40.
			return (int) ((100 - (objectInfo.Resources.TryGet(StoryResource.Strength, out var resource) ? resource.Value : 0)) / 2.5);
		}
	}
}
