/*
 * Polls the world on every "Tick" trigger and grants fixed-name achievements when station or
 * universe conditions reach the serialized thresholds. Each check first asks the
 * AchievementManager whether its achievement is already held. It then inspects the station or
 * universe only if that dependency exists and calls Achieve through OnExists. If the manager is
 * absent, the checks still run but nothing is granted. The Tick handler is registered in Start and
 * removed in OnDestroy, so it only runs while the component is alive.
 */
using System.Linq;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Flight;
using App.Game.World;
using App.Game.World.System;
using Common;
using Common.DI;
using Common.Unity.Ext;
using UnityEngine;

namespace App.Game.Achievement
{
	/// <summary>
	/// To use: Assign @GameAchievementController to Game object as a component
	/// </summary>
	[System.Obsolete(@"Use GameAchievementSystem instead")]
	public class GameAchievementController: MonoBehaviour
	{
		/// <summary>
		/// Thresholds read by the Tick checks. Each check compares its count with &gt;=, except
		/// garbage, which counts down to zero.
		/// </summary>
		[SerializeField]
		private int garbageAmountToAchieve = 1500;
		[SerializeField]
		private int parasiteAmountToAchieve = 20;
		[SerializeField]
		private int spaceThrongsAmountToAchieve = 100;
		[SerializeField]
		private int flightAmountToAchieve = 12;
		[SerializeField]
		private int maxFloorToAchieve = 5;
		[SerializeField]
		private int floorWidthToAchieve = 18;
		/// <summary>
		/// Lists the block types, cinema objects, extra objects and extra-object count that one
		/// module must contain.
		/// </summary>
		[SerializeField]
		private GameAchievementSystemSpaceCinemaAchievement spaceCinemaAchievement = new GameAchievementSystemSpaceCinemaAchievement();

		private void Start()
		{
			// Must be matched by the Off call with the same handler, or Tick keeps firing after
			// this object is destroyed.
			GameUniverse.Triggers.On(@"Tick", Tick);
		}

		private void OnDestroy()
		{
			GameUniverse.Triggers.Off(@"Tick", Tick);
		}

		public void Achieve(string achievementName)
		{
			Deps.AchievementManager.OnExists((DependencyExistsHandle<AchievementManager>)(achievementManager =>
			{
				achievementManager.Achieve(achievementName);
			}));
		}

		public void ClearAchievement(string achievementName)
		{
			Deps.AchievementManager.OnExists((DependencyExistsHandle<AchievementManager>)(achievementManager =>
			{
				achievementManager.Clear(achievementName);
			}));
		}

		private void Tick()
		{
			// Runs every check on each tick. A check returns early when its achievement is already
			// held.
			TryAchieveGarbageStation();
			TryAchieveNaturalist();
			TryAchieveParasiteFromOuterSpace();
			TryAchieveSpaceThrongs();
			TryAchieveYouAreWelcome();
			TryAchieveResearcher100();
			TryAchieveBiggestStation();
			TryAchieveSpaceCinema();
		}

		private void TryAchieveSpaceCinema()
		{
			if (Deps.AchievementManager.Apply(it => it.IsAchieved(@"space_cinema"), false))
			{
				return;
			}

			// Stops at the first matching block. It needs a MODULE block of a listed type with at
			// least one cinema object and at least CinemaAdditionalObjectsAmount extra objects.
			Deps.SpaceStation.OnExists((DependencyExistsHandle<GameSpaceStation>)(instance =>
			{
				foreach (var station in instance.AllBlocks)
				{
					if (station.Type.Kind == StoryStationBlockKind.MODULE &&
					    spaceCinemaAchievement.Blocks.Contains(station.Type) &&
					    station.Objects.Any(it => spaceCinemaAchievement.CinemaObjects.Contains(it.Type)) &&
					    station.Objects.Count(it => spaceCinemaAchievement.CinemaAdditionalObjects.Contains(it.Type)) >= spaceCinemaAchievement.CinemaAdditionalObjectsAmount)
					{
						Deps.AchievementManager.OnExists((DependencyExistsHandle<AchievementManager>)(it => it.Achieve(@"space_cinema")));
						return;
					}
				}
			}));
		}

		private void TryAchieveBiggestStation()
		{
			if (Deps.AchievementManager.Apply(it => it.IsAchieved(@"the_biggest_station"), false))
			{
				return;
			}

			Deps.SpaceStation.OnExists((DependencyExistsHandle<GameSpaceStation>)(instance =>
			{
				// Below the floor count the per-floor sums are skipped entirely.
				if (instance.MaxFloor < maxFloorToAchieve)
				{
					return;
				}

				var isAchieved = true;
				// Checks floors 1 through maxFloorToAchieve, so floor 0 is not counted. With 5 and
				// 18, each of floors 1 to 5 needs blocks holding at least one object whose sizes
				// add up to 18 or more.
				for (var i = 1; i < maxFloorToAchieve + 1; i++)
				{
					var floor = i;
					if (instance.AllBlocks.Where(it => it.Floor == floor).Where(it => it.Objects.Count > 0).Sum(it => it.Size) < floorWidthToAchieve)
					{
						isAchieved = false;
						break;
					}
				}

				if (isAchieved)
				{
					Deps.AchievementManager.OnExists((DependencyExistsHandle<AchievementManager>)(achievementManager => achievementManager.Achieve(@"the_biggest_station")));
				}
			}));
		}

		private void TryAchieveResearcher100()
		{
			if (Deps.AchievementManager.Apply(it => it.IsAchieved(@"researcher_100_percents"), false))
			{
				return;
			}

			Deps.Universe.OnExists((DependencyExistsHandle<GameUniverse>)(instance =>
			{
				// Granted once no tech that is not hidden is left to research.
				if (instance.Tech.FindCanBeResearching().Count(it => !it.Spec.Hidden) == 0)
				{
					Deps.AchievementManager.OnExists((DependencyExistsHandle<AchievementManager>)(achievementManager => achievementManager.Achieve(@"researcher_100_percents")));
				}
			}));
		}

		private void TryAchieveYouAreWelcome()
		{
			if (Deps.AchievementManager.Apply(it => it.IsAchieved(@"you_are_welcome"), false))
			{
				return;
			}

			Deps.Universe.OnExists((DependencyExistsHandle<GameUniverse>)(instance =>
			{
				// Counts flights in any of the four active or arrived states. Flights in other
				// states are left out.
				var amount = instance.FlightBoard.AllFlights.Count(it =>
					it.State == GameFlightState.FLYING ||
					it.State == GameFlightState.ARRIVED ||
					it.State == GameFlightState.DEPARTING ||
					it.State == GameFlightState.LANDING);

				if (amount >= flightAmountToAchieve)
				{
					Deps.AchievementManager.OnExists((DependencyExistsHandle<AchievementManager>)(achievementManager => achievementManager.Achieve(@"you_are_welcome")));
				}
			}));
		}

		private void TryAchieveSpaceThrongs()
		{
			if (Deps.AchievementManager.Apply(it => it.IsAchieved(@"space_throngs"), false))
			{
				return;
			}

			Deps.Universe.OnExists((DependencyExistsHandle<GameUniverse>)(instance =>
			{
				// Counts current visits whose species is a visitor. The parasite check below does
				// the same for parasite species.
				var amount = instance.Migration.Visits.Count(it => it.Race.Species.Data.IsVisitor);

				if (amount >= spaceThrongsAmountToAchieve)
				{
					Deps.AchievementManager.OnExists((DependencyExistsHandle<AchievementManager>)(achievementManager => achievementManager.Achieve(@"space_throngs")));
				}
			}));
		}

		private void TryAchieveParasiteFromOuterSpace()
		{
			if (Deps.AchievementManager.Apply(it => it.IsAchieved(@"parasite_from_outer_space"), false))
			{
				return;
			}

			Deps.Universe.OnExists((DependencyExistsHandle<GameUniverse>)(instance =>
			{
				var amount = instance.Migration.Visits.Count(it => it.Race.Species.Data.IsParasite);

				if (amount >= parasiteAmountToAchieve)
				{
					Deps.AchievementManager.OnExists((DependencyExistsHandle<AchievementManager>)(achievementManager => achievementManager.Achieve(@"parasite_from_outer_space")));
				}
			}));
		}

		private void TryAchieveNaturalist()
		{
			if (Deps.AchievementManager.Apply(it => it.IsAchieved(@"naturalist"), false))
			{
				return;
			}

			// All returns true for an empty set, so this is granted when no alien visitor races
			// exist. A missing GameUniverse makes each race count as unopened, and a missing
			// StoryUniverse gives false.
			if (Deps.StoryUniverse.Apply((DependencyExistsApplyHandle<bool, StoryUniverse>)(instance =>
			    instance.Races
				    .Where(race => race.Species.Data.IsVisitor && race.Species.Data.IsGuestType(StoryEvent.GuestType.ALIEN))
				    .All(race =>
					    Deps.Universe.Apply((DependencyExistsApplyHandle<bool, GameUniverse>)(it => it.IsOpened(race)), false))), false))
			{
				Deps.AchievementManager.OnExists((DependencyExistsHandle<AchievementManager>)(instance => instance.Achieve(@"naturalist")));
			}
		}

		private void TryAchieveGarbageStation()
		{
			if (Deps.AchievementManager.Apply(it => it.IsAchieved(@"garbage_pass_station"), false))
			{
				return;
			}

			// Reset from the threshold on every tick, so garbage is summed over all objects each
			// time rather than across ticks.
			var garbageAmount = garbageAmountToAchieve;
			Deps.SpaceStation.OnExists((DependencyExistsHandle<GameSpaceStation>)(instance =>
			{
				var garbageResource = Deps.Story.Apply(it => it.GarbageResource, null);

				foreach (var station in instance.AllObjects)
				{
					if (station.Resources.TryGet(garbageResource, out var garbage))
					{
						// For example, with 1500 and objects holding 900 then 700, the amount goes
						// to 600 and then -100, which triggers the achievement and ends the loop.
						garbageAmount -= garbage.Value;
						if (garbageAmount <= 0)
						{
							Deps.AchievementManager.OnExists((DependencyExistsHandle<AchievementManager>)(achievementManager => achievementManager.Achieve(@"garbage_pass_station")));
							return;
						}
					}
				}
			}));
		}
	}
}
