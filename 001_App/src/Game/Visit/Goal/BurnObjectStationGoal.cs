/*
 * Defines a persona goal in which a visitor sets a floor object on fire. DeterminateTarget rolls a
 * configurable chance each time a target is chosen and picks a free floor object in the visitor's
 * block, or defers to the base choice. Begin and EndSession then show a fire thought; EndSession
 * also applies the "Burn" action, posts a notification and registers a crime with the violator
 * manager. DoingAtNight works separately, burning a random batch of floor objects across the whole
 * station while the visitor is neither arrested nor kicked out.
 */
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story.StationObject;
using StationObject = App.DataTypes.Story.StationObject;
using Common;
using Common.DI;
using Common.Ext;
using Common.GFX;
using Common.Types;
using Common.UX;
using App.DataTypes.Story;
using App.Game.Notification;
using App.Game.Visit.Support;
using UnityEngine;
using Random = UnityEngine.Random;
using static Common.Types.L18N;

namespace App.Game.Visit.Goal {

	[CreateAssetMenu(fileName = "BURN", menuName = "Persona/Goals/Burn")]
	public class BurnObjectStationGoal : AbstractStationGoal {

		public override int Weight => 5000;
		protected override StationObject.StoryStationObject.InteractKindVariant? InteractKindVariant =>
			StationObject.StoryStationObject.InteractKindVariant.INTERACT;

		public override void DoingAtNight(GamePersonaVisit visit) {
			base.DoingAtNight(visit);

			if (visit.IsArrested || visit.IsKickedOut) return;
			
			Deps.SpaceStation.OnExists(instance => {

				// Shuffles every station object whose type can be placed on the floor and keeps as
				// many as a GameDice roll over four facets returns, so the batch size varies from
				// night to night.
				var objects = instance.AllObjects
				.Where(it => it.Type.PlaceKinds.Contains(StationObject.StoryStationObject.PlaceKindVariant.FLOOR))
				.Randomized()
				.Take(new GameDice<int>()
					.Facet(0, 3)
					.Facet(1, 5)
					.Facet(2, 7)
					.Facet(3, 8)
					.Roll()
				)
				.ToArray();

				objects.ForEach(info => {
					info.DoAction("Burn");

					GM.Notify(new GameNotification {
						Icon = "fire-flame",
						Message = T("notification.burn.happens", info.GetInspectedTitle().Bolded())
					});
				});

				// The summary is posted even when the batch is empty, in which case it reports a
				// count of 0.
				GM.Notify(new GameNotification {
					Message = T("gm.burn.happens", objects.Length.Bolded())
				});
			});
		}

		public override GamePersonaTarget DeterminateTarget(GamePersonaVisit visit) {
			if (visit.IsArrested || visit.IsKickedOut) return null;
			
			var stationBlockInfo = visit.StationBlock;
			if (stationBlockInfo is {}) {
				// Per-visit data tunes the behaviour: the burn chance defaults to 0.05, the
				// trigger resource defaults to none and its factor threshold defaults to 0.4.
				var burnChance = visit.GetDataFloat("BurnChance", 0.05f);
				var triggerResource = visit.GetData("BurnTriggerResource") as StoryResource;
				var factor = visit.GetDataFloat("BurnTriggerResourceFactor", 0.4f);

				if (GameRandom.Default.IsTrue(burnChance)) {
					if (triggerResource != null && visit.Resources.TryGet(triggerResource, out var gameResource)) {
						// A visit whose trigger resource has a value factor above the threshold
						// skips burning and takes the base target instead; for example, a factor
						// of 0.5 against the default 0.4 returns the base target.
						if (visit.Resources.GetValueFactor(gameResource) > factor) {
							return base.DeterminateTarget(visit);
						}
					}

					// Orders the free floor objects in the block by a random key, then takes the
					// first one that does not already carry a "burning" breakdown; if none
					// qualifies, control falls through to the base target.
					var objectForBurn = stationBlockInfo.Objects
						.Where(it => it.ViewPlaceKind == StationObject.StoryStationObject.PlaceKindVariant.FLOOR)
						.Where(it => !it.IsBusy)
						.OrderBy(info => GameRandom.Default.Range(0, 9999))
						.FirstOrDefault(objectInfo => !objectInfo.HasBreakdown("burning"))
						;
					if (objectForBurn is {}) {
						return new GamePersonaTarget(objectForBurn, this);
					}
				}
			}

			return base.DeterminateTarget(visit);
		}

		public override bool Begin(GamePersonaVisit visit, GamePersonaTarget target) {
			visit.Think(new GamePersonaVisitThink(
				IconPacks.Get("fire-flame"),
				GameRandom.Default.OneOf(T("gm.burn.quote"), T("gm.fire.quote")),
				25
			));

			return base.Begin(visit, target);
		}

		public override void EndSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo sessionObjectInfo) {
			visit.Think(new GamePersonaVisitThink(
				IconPacks.Get("fire-flame"),
				GameRandom.Default.OneOf(T("gm.burn.quote"), T("gm.fire.quote")),
				25
			));
			
			sessionObjectInfo.DoAction("Burn");

			GM.Notify(new GameNotification {
				Icon = "fire-flame",
				Message = T("notification.burn.happens", sessionObjectInfo.GetInspectedTitle().Bolded())
			});
			
			Deps.ViolatorManager.OnExists(instance => {
				instance.RegisterCrime(visit, this);
			});

			base.EndSession(visit, sessionObjectInfo);
		}

		public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo) {
			return GameRandom.Default.OneOf(10, 12, 15);
		}

	}

}
