/*
 * Base for staff work goals: it marks sessions as fee-free, effect-free and manual, and it uses
 * the INTERACT kind with an IDLE animation. It raises the visit's Noise resource by NoiseValue
 * when any kind of session starts, and lowers it by the same amount in End before the base End
 * runs.
 */
using Common;
using Common.DI;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Visit.Support;

namespace App.Game.Visit.Goal {
	public abstract class AbstractStationObjectWorkGoal : AbstractStationGoal {

		protected readonly InjectHolder<GameSpaceStation> spaceStation = Deps.SpaceStation;

		/// <summary>
		/// Zero or less turns the noise bookkeeping off.
		/// </summary>
		public virtual int NoiseValue => 3;

		public override bool NoFee => true;

		public override bool NoSessionEffects => true;

		public override bool Manually => true;

		protected override StoryStationObject.InteractKindVariant? InteractKindVariant => StoryStationObject.InteractKindVariant.INTERACT;

		public override ObjectAnimationState? InteractObjectAnimationState => ObjectAnimationState.IDLE;

		public override bool IsRelevant(GamePersonaVisit visit) {
			// Посетитель обслуживания, которого нужно обслужить
			if (visit.CurrentTarget.Visit != null) {
				// A visitor target counts only while the station reports it as under maintenance.
				return spaceStation.Get.IsMaintenance(visit.CurrentTarget.Visit);
			}
			// Заблокированный объект обслуживания?
			if (visit.CurrentTarget?.Object?.IsLockedService == true) return false;
			// Targets with neither a visitor nor an unlocked object, such as bare blocks, are not
			// relevant.
			if (visit.CurrentTarget?.Object == null) return false;
			return true;
		}

		public override bool Begin(GamePersonaVisit visit, GamePersonaTarget target) {
			if (target.Object != null) return true;
			// Object targets and bare block targets begin at once. A visitor target begins only
			// when the station holder is available and Maintenance accepts this visit.
			return target.Visit == null || spaceStation && spaceStation.Get.Maintenance(target.Visit, visit);
		}

		public override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo stationObjectInfo) {
			// Noise added at each session start is removed in End, which runs as each session ends.
			if (NoiseValue > 0) {
				var rc = StoryResource.Noise;
				// Skipped when the Noise resource is not defined.
				if (rc) visit.Resources.Inc(rc, NoiseValue);
			}
			return base.StartSession(visit, stationObjectInfo);
		}

		protected override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo) {
			if (NoiseValue > 0) {
				var rc = StoryResource.Noise;
				if (rc) visit.Resources.Inc(rc, NoiseValue);
			}
			return base.StartSession(visit, blockInfo);
		}

		protected override bool StartSession(GamePersonaVisit visit, GamePersonaVisit targetVisit) {
			if (NoiseValue > 0) {
				var rc = StoryResource.Noise;
				if (rc) visit.Resources.Inc(rc, NoiseValue);
			}
			return base.StartSession(visit, targetVisit);
		}

		public override void End(GamePersonaVisit visit) {
			if (NoiseValue > 0) {
				var rc = StoryResource.Noise;
				if (rc) visit.Resources.Inc(rc, -NoiseValue);
			}
			base.End(visit);
		}
	}
}
