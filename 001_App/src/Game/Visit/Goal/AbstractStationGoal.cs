/*
 * Defines the base asset for goals a visiting persona pursues on the station, the GoalNeed score
 * used to weigh candidate targets, and the serializable configuration each goal carries.
 * Subclasses override the virtual flags and the Determinate* hooks. The base supplies defaults
 * that report no need, play start and end sounds on the visitor's mini view, charge session costs
 * to the protagonist and pick session lengths. The public StartSession(visit, target) routes to
 * the visit, object or block overload. LoadConfigurationFromSettings can overwrite the
 * configuration from universe goal settings found by the asset's Name.
 */
using System;
using Common;
using Common.Audio;
using Common.DI;
using Common.Types;
using Common.Unity;
using UnityEngine;
using App.BehaviourX;
using System.Linq;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Story;
using App.Game.Support;
using App.Game.Visit.Support;
using Common.UX;

namespace App.Game.Visit.Goal {
	/// <summary>
	/// Score a goal gives a candidate target. Only Weight is read in the code here, and a target's
	/// PriorityWeight is this Weight.
	/// </summary>
	public struct GoalNeed {

		public static readonly GoalNeed NONE = new GoalNeed();

		public static readonly GoalNeed ONE = new GoalNeed { Weight = 1 };

		public bool Weak;
		public int Weight;
		public int Negative;

		public static GoalNeed OfDistance(int distance, int baseWeight = 1) {
			// Weight falls with distance to the power 1.5, at 1000 per base unit, and the Max
			// keeps distances 0 and 1 at the full 1000 * baseWeight. Example: distance 4 gives
			// 4^1.5 = 8, so 1000 / 8 = 125; distance 100 gives 1000, so the weight is 1. The int
			// cast truncates the float quotient.
			var weight = (baseWeight * 1000) / Mathf.Max(Mathf.Pow(distance, 1.5f), 1);
			return new GoalNeed() { Weight = (int)weight };
		}
	}

	[Serializable]
	public class StationGoalConfiguration {

		[SerializeField] private string title;
		[SerializeField] private string activatedTitle;
		[SerializeField] private bool startSoundLoop = true;
		[SerializeField] private SFX startSound;
		[SerializeField] private bool endTalk;
		[SerializeField, Space] private SFX endSound;
		[SerializeField] private bool startTalk;

		/// <summary>
		/// Candidate lengths for block sessions. GetSessionTimeFor picks one at random, and a null
		/// or empty array falls back to a random range.
		/// </summary>
		[SerializeField] private int[] sessionTime = new[] { 10, 15, 20 };

		/// <summary>
		/// Object sessions sample one reward from these ranges for the protagonist to earn. Block
		/// and visit sessions pass the ranges whole to the protagonist's Resources.Inc.
		/// </summary>
		[SerializeField] private GameResourceRanges sessionCost = new();

		[SerializeField] private GameResourceRanges sessionVisitResourceEffect = new();

		/// <summary>
		/// LoadConfigurationFromSettings does not copy this flag, so it keeps its serialized value.
		/// </summary>
		[SerializeField, Header("Path")] private bool canUseInaccessiblePaths;

		public string ActivatedTitle {
			// Stored as a key and translated on each read. A null or whitespace key falls back to
			// the translated Title.
			get => !string.IsNullOrWhiteSpace(activatedTitle) ? L18N.T(activatedTitle) : Title;
			set => activatedTitle = value;
		}

		public string Title {
			get => L18N.T(title);
			set => title = value;
		}

		public SFX StartSound {
			get => startSound;
			set => startSound = value;
		}

		public bool StartSoundLoop {
			get => startSoundLoop;
			set => startSoundLoop = value;
		}

		public bool StartTalk {
			get => startTalk;
			set => startTalk = value;
		}

		public SFX EndSound {
			get => endSound;
			set => endSound = value;
		}

		public bool EndTalk {
			get => endTalk;
			set => endTalk = value;
		}

		public int[] SessionTime {
			get => sessionTime;
			set => sessionTime = value;
		}

		public GameResourceRanges SessionCost {
			get => sessionCost;
			set => sessionCost = value;
		}

		public GameResourceRanges SessionVisitResourceEffect {
			get => sessionVisitResourceEffect;
			set => sessionVisitResourceEffect = value;
		}

		public bool CanUseInaccessiblePaths {
			get => canUseInaccessiblePaths;
			set => canUseInaccessiblePaths = value;
		}

	}

	public abstract class AbstractStationGoal : EnhancedScriptableObject {

		[SerializeField] private StationGoalConfiguration configuration = new StationGoalConfiguration();

		/// <summary>
		/// Приоритет цели
		/// </summary>
		public virtual int Weight => 1000;

		/// <summary>
		/// These flags are false here; AbstractStationObjectWorkGoal turns NoFee, NoSessionEffects
		/// and Manually on.
		/// </summary>
		public virtual bool NoFee => false;

		public virtual bool CanUseBusyObjects => false;

		public virtual bool NoSessionEffects => false;

		public virtual bool Manually => false;

		/// <summary>
		/// Null means the goal has no preferred interaction kind, so GetInteractKindVariant uses
		/// the object's own.
		/// </summary>
		protected virtual StoryStationObject.InteractKindVariant? InteractKindVariant => null;

		protected virtual string InteractCustomState => null;

		public virtual ObjectAnimationState? InteractObjectAnimationState => ObjectAnimationState.INTERACT;

		public virtual bool WalkToNearPosition => false;

		public StationGoalConfiguration Configuration => configuration;

		/// <summary>
		/// Looks the settings up by the asset's Name and sets the existing configuration's fields
		/// in place. When none are found it logs an error and leaves the configuration untouched.
		/// </summary>
		public void LoadConfigurationFromSettings() {
			var settings = StoryUniverse.Default.GetGoalSettings(Name);
			if (settings == null) {
				Debug.LogError("Goal settings not found: " + Name);
				return;
			}
			configuration.Title = settings.Title;
			configuration.ActivatedTitle = settings.ActivatedTitle;
			configuration.StartSound = settings.StartSound;
			configuration.StartSoundLoop = settings.StartSoundLoop;
			configuration.StartTalk = settings.StartTalk;
			configuration.EndSound = settings.EndSound;
			configuration.EndTalk = settings.EndTalk;
			configuration.SessionTime = settings.SessionTime;
			configuration.SessionCost = settings.SessionCost;
			configuration.SessionVisitResourceEffect = settings.SessionVisitResourceEffect;
		}

		/// <summary>
		/// The goal's own variant wins over the object's InteractKind. Without an object the result
		/// is the goal's variant, which may be null.
		/// </summary>
		public virtual StoryStationObject.InteractKindVariant? GetInteractKindVariant(GamePersonaVisit visit, StoryStationObject objectType, StoryStationObject rootObjectType) {
			if (objectType == null) return InteractKindVariant;
			return InteractKindVariant ?? objectType.InteractKind;
		}

		/// <summary>
		/// Precedence is the reverse of GetInteractKindVariant: the object's custom state wins and
		/// the goal's is the fallback.
		/// </summary>
		public virtual string GetInteractCustomState(GamePersonaVisit visit, StoryStationObject objectType, StoryStationObject rootObjectType) {
			if (objectType == null) return InteractCustomState;
			return objectType.InteractCustomState ?? InteractCustomState;
		}

		public virtual bool IsAvailableNowFor(GamePersonaVisit visit) => true;

		public virtual GamePersonaTarget GetOverridedTargetAtFind(GamePersonaVisit visit, GamePersonaTarget currentTarget) => currentTarget;

		public virtual GamePersonaTarget GetOverridedTargetAtSelect(GamePersonaVisit visit, GamePersonaTarget currentTarget) => currentTarget;

		public virtual bool CanChangeDecision(GamePersonaVisit visit, GamePersonaTarget currentTarget) => false;

		/// <summary>
		/// The base need hooks return NONE, weight 0, so a goal adds nothing to target ranking
		/// until a subclass overrides them.
		/// </summary>
		public virtual GoalNeed DeterminateNeed(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo, int step, int distance) => GoalNeed.NONE;

		public virtual GoalNeed DeterminateNeedForBlock(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo, int step, int distance) => GoalNeed.NONE;

		public virtual GamePersonaTarget DeterminateTarget(GamePersonaVisit visit) => null;

		public virtual GoalNeed DeterminateNeedForSleep(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo, int step, int distance) => GoalNeed.NONE;

		public virtual void DoingAtNight(GamePersonaVisit visit) { }

		/// <summary>
		/// Calls Talk on the mini view only when StartTalk is set and a mini view exists. The base
		/// never refuses to begin.
		/// </summary>
		public virtual bool Begin(GamePersonaVisit visit, GamePersonaTarget target) {
			if (Configuration.StartTalk && visit.Result.MiniView != null) visit.Result.MiniView.Talk();
			return true;
		}

		public virtual void End(GamePersonaVisit visit) {
			// The finally block applies the visit resource effect even if the Talk call throws.
			try {
				if (Configuration.EndTalk && visit.Result != null && visit.Result.MiniView != null) visit.Result.MiniView.Talk();
			}
			finally {
				if (Configuration.SessionVisitResourceEffect.IsNotEmpty())
					visit.Resources.Inc(Configuration.SessionVisitResourceEffect);
			}
		}

		public virtual bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo stationObjectInfo) {
			// Stops any sound already playing on the mini view before the 3D start sound plays,
			// looped when StartSoundLoop is set.
			if (Configuration.StartSound && visit.Result.MiniView != null) {
				SFX.StopPlaying(visit.Result.MiniView.gameObject);
				Configuration.StartSound.Play(new DmPlayRequest {
					Effect3d = true,
					Context = visit.Result.MiniView.gameObject,
					Loop = Configuration.StartSoundLoop
				});
			}

			// Runs only with a non-empty cost and a registered protagonist. One random reward is
			// sampled and earned, then shown on the object's view if it has one.
			if (Configuration.SessionCost.IsNotEmpty() && Dependency.TryGet<GameProtagonist>(out var p)) {
				var reward = Configuration.SessionCost.GetRandom();
				p.Earn(reward);
				if (stationObjectInfo.View) stationObjectInfo.View.NotifyAll(reward);
			}
			return true;
		}

		protected virtual bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo) {
			if (Configuration.StartSound && visit.Result.MiniView != null) {
				SFX.StopPlaying(visit.Result.MiniView.gameObject);
				Configuration.StartSound.Play(new DmPlayRequest {
					Effect3d = true,
					Context = visit.Result.MiniView.gameObject,
					Loop = Configuration.StartSoundLoop
				});
			}
			// Unlike the object overload, the whole cost ranges go to Resources.Inc and no view is
			// notified.
			if (Configuration.SessionCost.IsNotEmpty() && Dependency.TryGet<GameProtagonist>(out var p)) p.Resources.Inc(Configuration.SessionCost);
			return true;
		}

		protected virtual bool StartSession(GamePersonaVisit visit, GamePersonaVisit targetVisit) {
			if (Configuration.StartSound && visit.Result.MiniView != null) {
				SFX.StopPlaying(visit.Result.MiniView.gameObject);
				Configuration.StartSound.Play(new DmPlayRequest {
					Effect3d = true,
					Context = visit.Result.MiniView.gameObject,
					Loop = Configuration.StartSoundLoop
				});
			}
			if (Configuration.SessionCost.IsNotEmpty() && Dependency.TryGet<GameProtagonist>(out var p)) p.Resources.Inc(Configuration.SessionCost);
			return true;
		}

		public bool StartSession(GamePersonaVisit visit, GamePersonaTarget target) {
			// A visit target takes precedence, then an object, then a block. A target with none of
			// these starts no session and returns false.
			if (target.Visit != null) return StartSession(visit, target.Visit);
			else if (target.Object != null) return StartSession(visit, target.Object);
			else if (target.Block != null) return StartSession(visit, target.Block);
			return false;
		}

		public virtual void EndSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo sessionObjectInfo) {
			// Stops the start sound unless the visit is disposed, then plays the end sound once.
			if (!visit.Disposed && visit.Result.MiniView != null) SFX.StopPlaying(visit.Result.MiniView.gameObject);
			if (Configuration.EndSound && visit.Result.MiniView != null) {
				Configuration.EndSound.Play(new DmPlayRequest {
					Effect3d = true,
					Context = visit.Result.MiniView.gameObject,
					Loop = false
				});
			}
		}

		public virtual int GetSessionTimeFor(GamePersonaVisit visit, GamePersonaTarget target) {
			// A target without an object uses the block overload, which ignores the block and
			// draws from the configured session times.
			if (target.Object == null) return GetSessionTimeFor(visit, target.Block);
			return GetSessionTimeFor(visit, target.Object);
		}

		public virtual int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo) => visit.Nature.DetermineSessionTime(objectInfo, objectInfo.GetSessionTime());

		public virtual int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo) {
			// Example: with the default {10, 15, 20} one of those three values is returned; with
			// an empty array the value comes from Range(10, 20).
			if (Configuration.SessionTime == null || Configuration.SessionTime.Length == 0) return GameRandom.Default.Range(10, 20);
			return GameRandom.Default.OneOf(Configuration.SessionTime);
		}

		public virtual GameResources GetSessionCost(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo) => GameCosts.OfSession(objectInfo, visit);

		public virtual bool IsRelevant(GamePersonaVisit visit) => true;

		public virtual GameResources GetSessionResourceEffects(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo) => objectInfo.GetSessionResourceEffects(true, visit);

		public virtual GameResources GetSessionObjectEffects(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo) => objectInfo.GetSessionObjectEffects(visit);

		public virtual GameResources GetTemporarySessionObjectEffects(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo) => objectInfo.GetTemporarySessionObjectEffects(visit);

		public virtual void TickOnSession(GamePersonaVisit visit) { }
	}
}
