/*
 * Evaluates race conditions in three stages, and every stage that is set must pass. First, at
 * least one visit race must be of OpenedGuestType. Second, the number of visit races, filtered by
 * that guest type when one is given, is compared with OpenedCount using Compare. Third, the Opened
 * and Closed name lists are combined with the ANY, NOT_ALL or ALL mode held in Logic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.DataTypes;
using App.DataTypes.Story;
using App.Game;
using Common.DI;

namespace App.Game.Context {
    [Serializable]
    public class GameContextRace : IGameContextCondition {
        public GameContextCompareKind Compare;
        public GameContextLogic Logic;
        public List<string> Opened;
        public List<string> Closed;
        public int? OpenedCount;
        public StoryEvent.GuestType? OpenedGuestType;

        public bool IsTrue(object source = null) {
            // Resolves a race name through the story universe and logs an error when it isn't
            // found. Every caller treats a null result as not opened.
            AlienRace GetRaceSpec(string race) {
                var raceSpec = Deps.StoryUniverse
                    .Apply(new DependencyExistsApplyHandle<AlienRace, StoryUniverse>(it => it.GetRace(race)),
                        null);

                if (raceSpec == null) {
                    UnityEngine.Debug.LogError("Race '" + race + "' not found");
                    return null;
                }

                return raceSpec;
            }

            bool IsOpened(string race) {
                var raceSpec = GetRaceSpec(race);

                if (raceSpec != null) {
                    // With a visiting persona as source, "opened" means the visitor is this exact
                    // race, so the lists then test the visitor rather than the universe's opened
                    // races.
                    if (source is GamePersonaVisit visit) {
                        return visit.Race == raceSpec;
                    }

                    return Deps.Universe.Apply(new DependencyExistsApplyHandle<bool, GameUniverse>(
                        it => it.IsOpened(raceSpec)), false);
                } else {
                    return false;
                }
            }

            bool IsClosed(string race) {
                // Unknown races and an absent universe count as closed, because this is the plain
                // negation of IsOpened.
                return !IsOpened(race);
            }

            if (OpenedGuestType != null) {
                var found = Deps.Universe.Apply(new DependencyExistsApplyHandle<List<AlienRace>, GameUniverse>(it => it.VisitRaces), new List<AlienRace>())
                    .Any(race => race.IsGuestType(OpenedGuestType.Value));
                if (!found) {
                    return false;
                }
            }

            if (OpenedCount != null) {
                // Compare is used only for this count. When OpenedGuestType is null, every visit
                // race is counted.
                var value = Deps.Universe.Apply(new DependencyExistsApplyHandle<int, GameUniverse>(instance => instance.VisitRaces.Count(race => OpenedGuestType == null || race.IsGuestType(OpenedGuestType.Value))), 0);
                if (!GameContextCompareKinds.IsTrueForInteger(Compare, value, OpenedCount.Value)) {
                    return false;
                }
            }

            switch (Logic) {
                // The mode works as in the element checks: in ANY a set list needs one match, so
                // an empty list fails.
                case GameContextLogic.ANY:
                    if (Opened != null && !Opened.Any(IsOpened)) {
                        return false;
                    }

                    if (Closed != null && !Closed.Any(IsClosed)) {
                        return false;
                    }

                    return true;
                // A set list fails when all of it matches, so an empty list fails too.
                case GameContextLogic.NOT_ALL:
                    if (Opened != null && Opened.All(IsOpened)) {
                        return false;
                    }

                    if (Closed != null && Closed.All(IsClosed)) {
                        return false;
                    }

                    return true;
                // Every name must match. Unknown Logic values end up here.
                case GameContextLogic.ALL:
                default:
                    if (Opened != null && !Opened.All(IsOpened)) {
                        return false;
                    }

                    if (Closed != null && !Closed.All(IsClosed)) {
                        return false;
                    }

                    return true;
            }
        }
    }
}
