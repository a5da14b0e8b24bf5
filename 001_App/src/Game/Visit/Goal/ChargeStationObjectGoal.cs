/*
 * Defines a manual work goal in which a visitor hands a carried resource, named by the target's
 * Argument, to a station object. IsRelevant and GetOverridedTargetAtFind reject targets the
 * visitor cannot serve. EndSession moves as much of the resource as fits and as the visitor
 * carries, all within a one-unit session. DeterminateNeed reports whether an object is low on some
 * resource it cannot supply itself.
 */
using App.BehaviourX;
using App.DataTypes.Story;
using App.Game.Visit.Support;
using App.View;
using Common;
using Common.DI;
using System.Linq;
using UnityEngine;

namespace App.Game.Visit.Goal {

	[CreateAssetMenu(fileName = "CHARGE", menuName = "Persona/Goals/Charge")]
	public class ChargeStationObjectGoal : AbstractStationObjectWorkGoal {

		public override bool Manually => true;
		private readonly Inject<DataTypes.Story.Story> story;

		public override ObjectAnimationState? InteractObjectAnimationState => null;
		public override bool CanUseBusyObjects => true;

		public override bool IsRelevant(GamePersonaVisit visit) {
			var stationObjectInfo = visit.CurrentTarget.Object;
			// A target object must be in its normal state and not disabled, and the visitor must
			// carry a positive amount of the resource named by the argument; otherwise the goal is
			// not relevant.
			if (stationObjectInfo != null && !stationObjectInfo.HasNormalState) {
				return false;
			}

			if (stationObjectInfo?.Disabled == true) {
				return false;
			}

			var resource = StoryResource.ByName(visit.CurrentTarget?.Argument);
			if (visit.Resources.TryGet(resource, out var gameResource)) {
				if (gameResource.Value <= 0) {
					return false;
				}
			} else {
				return false;
			}

			return base.IsRelevant(visit);
		}

		private GamePersonaTarget FindLoadTarget(GamePersonaVisit visit, GameResource needResourceToLoad, GameSpaceStation.StationObjectInfo forObject) {
			var nearStorageFor = GameStationObjectSearchers.FindNearStoragesFor(forObject.Block, visit, needResourceToLoad, 0.8f).FirstOrDefault();
			GameSpaceStation.StationObjectInfoItem nearProducer = null;
			foreach (var objectInfoItem in GameStationObjectSearchers.FindNearProducersFor(
				forObject.Block, visit, needResourceToLoad, 0.4f
			)) {
				if (nearProducer == null) {
					nearProducer = objectInfoItem;
				} else {
					if (nearProducer.ObjectInfo.Block != objectInfoItem.ObjectInfo.Block) {
						break;
					}

					var currentValue = nearProducer.ObjectInfo.Resources.TryGet(needResourceToLoad, out var resource1) ? resource1.Value : 0;
					var newValue = objectInfoItem.ObjectInfo.Resources.TryGet(needResourceToLoad, out var resource2) ? resource2.Value : 0;
					if (newValue > currentValue) {
						nearProducer = objectInfoItem;
					}
				}
			}

			if (nearStorageFor != null && nearProducer != null && nearStorageFor.Distance > nearProducer.Distance + 2) {
				return new GamePersonaTarget(nearProducer.ObjectInfo, Goals.LOAD);
			} else if (nearStorageFor != null) {
				return new GamePersonaTarget(nearStorageFor.ObjectInfo, Goals.LOAD);
			} else if (nearProducer != null) {
				return new GamePersonaTarget(nearProducer.ObjectInfo, Goals.LOAD);
			}

			return null;
		}

		public override GamePersonaTarget GetOverridedTargetAtFind(GamePersonaVisit visit, GamePersonaTarget currentTarget) {

			// For object targets, the argument must name a known resource, and the visitor's stock
			// is checked against the object's full capacity for it, with a factor of 0.3 passed to
			// Has; failing either check returns null instead of the base override.
			if (currentTarget.Object != null) {
				StoryResource resource = null;
				if (currentTarget.Argument != null) {
					resource = StoryResource.ByName(currentTarget.Argument);
				}
				if (resource == null) {
					return null;
				}

				var max = currentTarget.Object.Resources.GetMax(resource);
				var gameResource = new GameResource(resource, max);
				if (!visit.Resources.Has(gameResource, 0.3f)) {
					return null;
				}
			}

			return base.GetOverridedTargetAtFind(visit, currentTarget);
		}

		[System.Obsolete("See GameDroneDispatchSystem")]
		public override GoalNeed DeterminateNeed(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo, int step, int distance) {
			if (objectInfo.IsBroken || objectInfo.Disabled) {
				return GoalNeed.NONE;
			}

			var productionEffects = objectInfo.GetProductionEffects();
			var strengthResource = StoryResource.Strength;
			// Picks the first resource the object neither produces nor stores, that is not
			// Strength, not max-only and not unnecessary, and whose value factor is strictly below
			// 0.3; for example, 0.25 qualifies but 0.3 does not.
			var resource = objectInfo.Resources
				.Where(resource => !productionEffects.TryGet(resource.Type, out var productionResource) || productionResource.Value <= 0)
				.Where(resource => !objectInfo.IsStorageFor(resource.Type))
				.Where(resource => resource.Type != strengthResource)
				.Where(resource => !resource.Type.UsedOnlyForMax && !resource.Type.Unnecessary && !objectInfo.IsProducerFor(resource) && objectInfo.Resources.GetValueFactor(resource) < 0.3f)
				.FirstOrDefault()
				;
			if (resource != null) {
				return GoalNeed.ONE;
			}

			return base.DeterminateNeed(visit, objectInfo, step, distance);
		}

		public override void EndSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo sessionObjectInfo) {
			if (sessionObjectInfo != null) {
				var resource = StoryResource.ByName(visit.CurrentTarget.Argument);
				if (visit.Resources.TryGet(resource, out var gameResource) && sessionObjectInfo.Resources.TryGet(resource, out var sessionResource)) {
					// The charged amount is the free room capped by what the visitor carries: with
					// a max of 100, the object at 70 and the visitor holding 50, min(30, 50) = 30
					// is added to the object and taken from the visitor.
					var charged = Mathf.Min(sessionObjectInfo.Resources.GetMax(resource) - sessionResource.Value, gameResource.Value);
					if (charged > 0) {
						// The floating HUD text appears only when the object was under half full
						// before this charge is added.
						var showHudText = sessionObjectInfo.Resources.GetValueFactor(resource) < 0.5f;
						if (showHudText) {
							HUDTextView.Create("ChargeGoal")
								.From(gameResource)
								.ShowAt(visit, Vector2.zero)
								.SlideUp(2f)
								.AutoDestroy(1.75f)
								;
						}
						sessionObjectInfo.Resources.Inc(gameResource.Type, charged);
						gameResource.Dec(charged, visit.Resources);
					}
				}
			}
			
			base.EndSession(visit, sessionObjectInfo);
		}

		/// <summary>
		/// Each session lasts one time unit, and the whole computed amount is transferred when it
		/// ends.
		/// </summary>
		public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo) {
			return 1;
		}
		
	}

}
