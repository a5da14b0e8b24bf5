/*
 * Security work goal for a crime reported on a block. The target's Argument holds the crime uid,
 * and the violator is found among the block's visits by seed. The violator's session is ended and
 * it is set to wait for this visitor, then the base block session starts with noise and the start
 * sound.
 */
using Common.DI;
using UnityEngine;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Violation;
using App.Game.Visit.Support;
using Common.UX;
using Common.Types;
using System.Linq;

namespace App.Game.Visit.Goal {
	[CreateAssetMenu(fileName = "ALARM_CRIME", menuName = "Persona/Goals/AlarmCrime")]
	public class AlarmCrimeWorkGoal : AbstractStationObjectWorkGoal {

		public override bool Manually => true;

		protected override StoryStationObject.InteractKindVariant? InteractKindVariant => StoryStationObject.InteractKindVariant.IDLE;

		/// <summary>
		/// The crime is a block, not an object to work on.
		/// </summary>
		public override bool IsRelevant(GamePersonaVisit visit) => visit.CurrentTarget?.Block != null;

		protected override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo) {
			// A missing crime stops the session with false, as does a missing violator below.
			var violatorCrime = Deps.ViolatorManager.Apply((it => it.GetByUid(visit.CurrentTarget?.Argument)), (GameViolatorCrime) null);

			if (violatorCrime == null) return false;

			// Matches the first visit on the block whose Result.Seed equals the crime's
			// ViolatorSeed.
			var violatorVisit = Deps.ViolatorManager.Apply(instance => blockInfo.FindVisits().FirstOrDefault(personaVisit => personaVisit.Result.Seed == violatorCrime.ViolatorSeed), (GamePersonaVisit) null);

			if (violatorVisit != null) {
				violatorVisit.EndSession(true, true);
				violatorVisit.ApplyTarget(new GamePersonaTarget(visit, Goals.ALARM_VIOLATOR_WAIT));
			} else return false;

			return base.StartSession(visit, blockInfo);
		}

		/// <summary>
		/// Fixed at 90, whatever session times are configured.
		/// </summary>
		public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo) => 90;
	}
}
