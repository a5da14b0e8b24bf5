/*
 * Checks game state against achievement conditions and grants each achievement once its threshold
 * is met, spreading the work over ticks. Each tick advances a step counter. Steps 1 to 4 each run
 * two checks wrapped in Common.Execution.RunSafe, and the next tick resets the counter without
 * checking, so every check runs once per five ticks. Each check first asks the achievement manager
 * whether its fixed id is already recorded and returns early if so. Otherwise it reads the
 * station, universe or story through Deps and calls Achieve with the same id. The step counter and
 * the serialized thresholds are the only state the checks share.
 */
using System;
using System.Linq;
using App.DataTypes;
using App.DataTypes.Story;
using App.Game.Flight;
using App.Game.Visit;
using Common.DI;
using Common.Types;
using UnityEngine;

namespace App.Game.World.System
{
    [CreateAssetMenu(fileName = "GameAchievementSystem", menuName = "GameWorld/System/GameAchievementSystem")]
    public class GameAchievementSystem : GameWorldSystem
    {
        /// <summary>
        /// Threshold for the total garbage resource value summed over all station objects.
        /// </summary>
        [SerializeField] private int garbageAmountToAchieve = 1500;
        /// <summary>
        /// Number of migration visits whose species is a parasite.
        /// </summary>
        [SerializeField] private int parasiteAmountToAchieve = 20;
        /// <summary>
        /// Number of migration visits that are visitors.
        /// </summary>
        [SerializeField] private int spaceThrongsAmountToAchieve = 100;
        /// <summary>
        /// Number of flights in the flying, arrived, departing or landing states.
        /// </summary>
        [SerializeField] private int flightAmountToAchieve = 12;
        /// <summary>
        /// Number of floors, counted from floor 1, that must each be wide enough; the station's
        /// MaxFloor must also reach this value.
        /// </summary>
        [SerializeField] private int maxFloorToAchieve = 5;
        /// <summary>
        /// Minimum summed Size of the non-empty blocks on each checked floor.
        /// </summary>
        [SerializeField] private int floorWidthToAchieve = 18;
        /// <summary>
        /// Settings for the cinema check: the allowed block types, the cinema object types, the
        /// extra object types and how many extras are required.
        /// </summary>
        [SerializeField] private GameAchievementSystemSpaceCinemaAchievement spaceCinemaAchievement = new();

        public override GameWorldSystemKind TickKind => GameWorldSystemKind.GAME_BACKGROUND_LOW_PRIORITY;

        /// <summary>
        /// Cycles 1, 2, 3, 4 and then hits default, where it is set to 0 with no checks; the
        /// following tick makes it 1 again.
        /// </summary>
        private int step = 0;
        protected override void Tick(GameWorld gameWorld)
        {
            this.step += 1;
            switch (this.step)
            {
                case 1:
                    Common.Execution.RunSafe(this.TryAchieveGarbageStation);
                    Common.Execution.RunSafe(this.TryAchieveNaturalist);
                    break;
                case 2:
                    Common.Execution.RunSafe(this.TryAchieveParasiteFromOuterSpace);
                    Common.Execution.RunSafe(this.TryAchieveSpaceThrongs);
                    break;
                case 3:
                    Common.Execution.RunSafe(this.TryAchieveYouAreWelcome);
                    Common.Execution.RunSafe(this.TryAchieveResearcher100);
                    break;
                case 4:
                    Common.Execution.RunSafe(this.TryAchieveBiggestStation);
                    Common.Execution.RunSafe(this.TryAchieveSpaceCinema);
                    break;
                default:
                    this.step = 0;
                    break;
            }
        }

        private void TryAchieveSpaceCinema()
        {
            // Returns before any scan once the achievement is recorded; false is the value passed
            // for the case where the manager is missing, so the scan still runs then.
            if (Deps.AchievementManager.Apply(manager => manager.IsAchieved("space_cinema"), false))
                return;

            Deps.SpaceStation.OnExists(instance =>
            {
                foreach (var block in instance.AllBlocks)
                {
                    if (block.Type.Kind != StoryStationBlockKind.REGULAR)
                        continue;

                    // A regular block qualifies only if its type is in the cinema block list and
                    // it holds at least one cinema object; only then are its extras counted.
                    if (this.spaceCinemaAchievement.Blocks.Contains(block.Type) && block.Objects.Any(it=>this.spaceCinemaAchievement.CinemaObjects.Contains(it.Type)))
                    {
                        var additionalObjectsCount = 0;
                        foreach (var obj in block.Objects)
                        {
                            if (this.spaceCinemaAchievement.CinemaAdditionalObjects.Contains(obj.Type))
                                additionalObjectsCount += 1;
                        }

                        // For example, with a required amount of 3, a qualifying block holding two
                        // extras does not grant the achievement, and the scan goes on to the next
                        // block.
                        if (additionalObjectsCount >= this.spaceCinemaAchievement.CinemaAdditionalObjectsAmount)
                        {
                            Deps.AchievementManager.OnExists(achievementManager => achievementManager.Achieve("space_cinema"));
                            // Leaves the lambda so no further blocks are scanned after the grant.
                            return;
                        }
                    }
                }
            });
        }


        private void TryAchieveBiggestStation()
        {
            if (Deps.AchievementManager.Apply(manager => manager.IsAchieved("the_biggest_station"), false))
                return;

            Deps.SpaceStation.OnExists(instance =>
            {
                // The per-floor width test runs only when the station already has at least
                // maxFloorToAchieve floors.
                if (instance.MaxFloor >= this.maxFloorToAchieve)
                {
                    var achieved = true;
                    // Checks floors 1 through maxFloorToAchieve inclusive; with 5 that is floors 1
                    // to 5, and floor 0 is never examined.
                    for (var floor = 1; floor < this.maxFloorToAchieve + 1; floor++)
                    {
                        var floorValue = floor;
                        var floorWidth = 0;
                        foreach (var block in instance.AllBlocks)
                        {
                            // Blocks with no objects add nothing to a floor's width.
                            if (block.Floor == floorValue && block.Objects.Count > 0)
                                floorWidth += block.Size;
                        }

                        // A single narrow floor fails the whole check; for example, widths 18, 20
                        // and 17 stop at floor 3 when the threshold is 18.
                        if (floorWidth < this.floorWidthToAchieve)
                        {
                            achieved = false;
                            break;
                        }
                    }

                    if (achieved)
                    {
                        Deps.AchievementManager.OnExists(achievementManager => achievementManager.Achieve("the_biggest_station"));
                    }
                }
            });
        }

        private void TryAchieveResearcher100()
        {
            if (Deps.AchievementManager.Apply(manager => manager.IsAchieved("researcher_100_percents"), false))
                return;

            Deps.Universe.OnExists(instance =>
            {
                var visibleTechCount = 0;
                // Counts the techs that can still be researched, ignoring hidden ones.
                foreach (var techSpec in instance.Tech.FindCanBeResearching())
                {
                    if (!techSpec.Spec.Hidden)
                        visibleTechCount += 1;
                }

                // Zero means no visible research remains available.
                if (visibleTechCount == 0)
                {
                    Deps.AchievementManager.OnExists(achievementManager => achievementManager.Achieve("researcher_100_percents"));
                }
            });
        }

        private void TryAchieveYouAreWelcome()
        {
            if (Deps.AchievementManager.Apply(manager => manager.IsAchieved("you_are_welcome"), false))
                return;

            Deps.Universe.OnExists(instance =>
            {
                var actualFlightCount = 0;
                for (var i = 0; i < instance.FlightBoard.AllFlights.Count; i++)
                {
                    var flight = instance.FlightBoard.AllFlights[i];
                    // Only these four states count as active flights; every other state is
                    // ignored.
                    if (flight.State == GameFlightState.FLYING || flight.State == GameFlightState.ARRIVED ||
                        flight.State == GameFlightState.DEPARTING || flight.State == GameFlightState.LANDING)
                        actualFlightCount += 1;
                }

                if (actualFlightCount >= this.flightAmountToAchieve)
                {
                    Deps.AchievementManager.OnExists(achievementManager => achievementManager.Achieve("you_are_welcome"));
                }
            });
        }

        private void TryAchieveSpaceThrongs()
        {
            if (Deps.AchievementManager.Apply(manager => manager.IsAchieved("space_throngs"), false))
                return;

            Deps.Universe.OnExists(instance =>
            {
                var visitorCount = 0;
                foreach (var visit in instance.Migration.Visits)
                {
                    if (visit.IsVisitor)
                        visitorCount += 1;
                }

                if (visitorCount >= this.spaceThrongsAmountToAchieve)
                {
                    Deps.AchievementManager.OnExists(achievementManager => achievementManager.Achieve("space_throngs"));
                }
            });
        }

        private void TryAchieveParasiteFromOuterSpace()
        {
            if (Deps.AchievementManager.Apply(manager => manager.IsAchieved("parasite_from_outer_space"), false))
                return;

            Deps.Universe.OnExists(instance =>
            {
                var parasiteCount = 0;
                foreach (var visit in instance.Migration.Visits)
                {
                    // Counts parasite species across all visits, whether or not the visit is a
                    // visitor.
                    if (visit.Race.Species.Data.IsParasite)
                        parasiteCount += 1;
                }

                if (parasiteCount >= this.parasiteAmountToAchieve)
                {
                    Deps.AchievementManager.OnExists(achievementManager => achievementManager.Achieve("parasite_from_outer_space"));
                }
            });
        }

        private void TryAchieveNaturalist()
        {
            if (Deps.AchievementManager.Apply(manager => manager.IsAchieved("naturalist"), false))
                return;

            // The false fallback means a missing story universe never grants the achievement.
            var all = Deps.StoryUniverse.Apply(instance =>
            {
                foreach (var race in instance.Races)
                {
                    // Only visitor species of the alien guest type have to be opened; all other
                    // races are skipped.
                    if (!race.Species.Data.IsVisitor)
                        continue;
                    if (!race.Species.Data.IsGuestType(StoryEvent.GuestType.ALIEN))
                        continue;
                    // The first unopened race ends the scan with false; a missing universe counts
                    // as not opened.
                    if (!Deps.Universe.Apply(it => it.IsOpened(race), false))
                        return false;
                }
                return true;
            }, false);
            
            if (all)
            {
                Deps.AchievementManager.OnExists(instance => instance.Achieve("naturalist"));
            }
        }

        private void TryAchieveGarbageStation()
        {
            if (Deps.AchievementManager.Apply(manager => manager.IsAchieved("garbage_pass_station"), false))
                return;

            // Starts at the threshold and decreases per object; for example, 1500 minus 600, 500
            // and 400 reaches 0 at the third object, which grants the achievement.
            var remainAmountToAchieve = this.garbageAmountToAchieve;
            Deps.SpaceStation.OnExists(instance =>
            {
                // Looked up once per call; if Story is missing the key is null.
                var garbageResource = Deps.Story.Apply(it => it.GarbageResource, null as StoryResource);

                foreach (var objectInfo in instance.AllObjects)
                {
                    // Objects without the garbage resource leave the remaining amount unchanged.
                    if (objectInfo.Resources.TryGet(garbageResource, out var res))
                    {
                        remainAmountToAchieve -= res.Value;
                        if (remainAmountToAchieve <= 0)
                        {
                            Deps.AchievementManager.OnExists(achievementManager => achievementManager.Achieve("garbage_pass_station"));
                            // Stops scanning objects once the achievement is granted.
                            return;
                        }
                    }
                }
            });
            
        }
    }
}
