/*
 * Keeps the station's roster of persona visits, indexed both by uid and by story character, plus a
 * set of daily flight specs and one migration-stats entry per game day. Visits are built from
 * story queue items or whole patterns. StartVisitInUniverse then registers each visit, creates its
 * persona through the dispatcher and fires the start-visit hooks. Tick, Cycle, Sleep and NextDay
 * move the roster along. LoadData and ToData carry only the flights and stats, not the visits.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Flight;
using App.DataTypes.Story;
using App.DB.Data;
using App.DB.Support;
using App.Game.Encyclopedia;
using App.Game.Visit;
using App.Systems;
using Common;
using Common.DI;
using Common.Ext;
using Common.Log;
using Common.Types;
using Common.Unity;
using DataTypes.Story;
using Game;
using UnityEngine;

namespace App.Game
{
    public class GameUniverseMigration : ILoadableData<GameUniverseMigrationData>
    {
        private readonly InjectHolder<GameFaker> faker = Deps.Faker;
        private readonly InjectHolder<GameUniverse> universe = Deps.Universe;
        private readonly Inject<Logger> logger;
        private readonly Inject<PersonaSpawner> personaSpawner;
        private readonly GameVisitLog visitLog = new GameVisitLog();

        /// <summary>
        /// Holds every registered visit by uid, including disposed ones until CleanUpVisits runs.
        /// Visits filters the disposed ones out for readers.
        /// </summary>
        private readonly IDictionary<string, GamePersonaVisit> visitsDict = new ConcurrentDictionary<string, GamePersonaVisit>();

        /// <summary>
        /// Holds at most one visit per story character: registering a later visit for the same
        /// character replaces the entry.
        /// </summary>
        private readonly IDictionary<StoryCharacter, GamePersonaVisit>
            characterVisitsDict = new ConcurrentDictionary<StoryCharacter, GamePersonaVisit>();

        /// <summary>
        /// One entry per game day in day order. The last entry is today, so NextDay appends and
        /// TodayStats reads the tail.
        /// </summary>
        private readonly ConcurrentList<GameMigrationStats> dailyStats = new ConcurrentList<GameMigrationStats>();

        public IEnumerable<FlightSpawnerSpec> DailyFlights => dailyFlights;

        private readonly Common.Types.ConcurrentHashSet<FlightSpawnerSpec> dailyFlights =
            new ConcurrentHashSet<FlightSpawnerSpec>();

        public GameMigrationStats TodayStats
        {
            get {
                // With no entries this is null, the default of this class type, which
                // RegisterVisit checks for.
                if (dailyStats.Count < 1) return default(GameMigrationStats);
                return dailyStats[dailyStats.Count - 1];
            }
        }

        public GameMigrationStats YesterdayStats
        {
            get {
                // Needs two entries: with Days 1 to 3 loaded, this returns the Day 2 entry at
                // index 1.
                if (dailyStats.Count < 2) return default(GameMigrationStats);
                return dailyStats[dailyStats.Count - 2];
            }
        }

        public IEnumerable<GamePersonaVisit> Visits
        {
            get {
                foreach (var visit in visitsDict.Values)
                {
                    if (!visit.Disposed) yield return visit;
                }
            }
        }

        public IEnumerable<GamePersonaVisit> CheckingVisits
        {
            get {
                foreach (var visit in Visits)
                {
                    // Skips free visits, visits in any state other than CHECKING, and visits
                    // already inspected.
                    if (visit.IsFree || visit.State != GamePersonaVisitState.CHECKING ||
                        visit.Inspected)
                        continue;
                    yield return visit;
                }
            }
        }

        public GamePersonaVisit CheckingVisit => CheckingVisits.FirstOrDefault();

        public void RegisterVisit(GamePersonaVisit visit)
        {
            // A visitor counts as new for today only the first time its uid is registered, and
            // only once stats exist. Re-registering just replaces the entry.
            if (visit.IsVisitor && !visitsDict.ContainsKey(visit.Uid) && TodayStats != default(GameMigrationStats))
                TodayStats.NewVisitCount++;
            visitsDict[visit.Uid] = visit;
            // UnityEngine.Object's != makes a destroyed character compare equal to null, so it is
            // not used as a key.
            if (visit.Character != null)
                characterVisitsDict[visit.Character] = visit;
            universe.Get.SpaceStation.Visit(visit);
        }

        public void RegisterDailyFlight(FlightSpawnerSpec spawnerSpec)
        {
            dailyFlights.Add(spawnerSpec);
        }

        public void UnregisterDailyFlight(FlightSpawnerSpec spawnerSpec)
        {
            dailyFlights.TryRemove(spawnerSpec);
        }

        public FlightSpawnerSpec[] UnregisterDailyFlight(Func<FlightSpawnerSpec, bool> predicate)
        {
            // The matches are copied to an array first, so the set is not changed while Where is
            // still reading it. The removed specs are returned.
            var remove = dailyFlights.Where(predicate).ToArray();
            remove.ForEach(UnregisterDailyFlight);
            return remove;
        }

        public bool IsRegisteredDailyFlight(FlightSpawnerSpec spawnerSpec)
        {
            return dailyFlights.Contains(spawnerSpec);
        }

        public void CleanUpVisits()
        {
            // The disposed visits are collected into an array first, so the removals do not run
            // inside the query over the dictionary.
            visitsDict.Values.Where(visit => visit.Disposed).ToArray().ForEach(UnregisterVisit);
        }

        private void UnregisterVisit(GamePersonaVisit visit)
        {
            visitsDict.Remove(visit.Uid);
            if (visit.Character != null)
                characterVisitsDict.Remove(visit.Character);
        }

        public void UnregisterCharacter(StoryCharacter character)
        {
            if (characterVisitsDict.TryGetValue(character, out var visit)) UnregisterVisit(visit);
        }

        public bool TryGetVisitByCharacter(StoryCharacter character, out GamePersonaVisit visit)
        {
            visit = null;
            if (character == null) return false;
            // A DONE visit gives false, yet visit is still set to it, so callers must go by the
            // return value.
            return characterVisitsDict.TryGetValue(character, out visit) &&
                   visit.State != GamePersonaVisitState.DONE;
        }

        public bool TryGetVisitByUid(string uid, out GamePersonaVisit visit)
        {
            visit = null;
            if (uid == null) return false;
            return visitsDict.TryGetValue(uid, out visit);
        }

        public void LoadData(GameUniverseMigrationData data)
        {
            // Both collections are emptied first, so nothing from the previous load survives. With
            // null data the flights stay empty.
            dailyFlights.Clear();
            dailyStats.Clear();
            if (data != null)
            {
                data.DailyFlights?.ForEach(it => { dailyFlights.Add(it); });
            }

            if (data?.DailyStats != null)
            {
                dailyStats.AddRange(data.DailyStats);
            }
            else
            {
                // Without saved stats, one entry is made per day from 1 to DayLeft + 1. For
                // example, DayLeft 3 gives Days 1 to 4, and TodayStats becomes the Day 4 entry.
                var days = universe.Apply(it => it.DayLeft, 0);
                for (int i = 0; i < days + 1; i++)
                {
                    dailyStats.Add(new GameMigrationStats {Day = i + 1});
                }
            }
        }

        public GamePersonaVisit[] NewVisits(StoryVisitQueueItem item)
        {
            var count = item.Count;
            // A character has at most one live visit: an unfinished earlier visit is disposed
            // before new ones are made.
            if (item.Character)
                if (TryGetVisitByCharacter(item.Character, out var old))
                    old.Dispose();
            if (item.RandomCount)
                count = GameRandom.Default.Range(item.CountMin, item.Count + 1);
            var result = new GamePersonaVisit[count];
            if (count == 0) return result;
            Execution.LogTime($"New Visits ({count}), race={item.Race}, script={item.VisitScript}", () => {
                var races = universe.Get.VisitRaces;
                // CHARACTER items take the character's race. RANDOM_RACE draws a race per visit
                // from item.Races, or from all visit races when that list is empty. Otherwise,
                // when no race is given, one random visit race is shared by every visit of the
                // item.
                var race = item.Kind == StoryVisitQueueItem.ItemKind.CHARACTER ? item.Character.Race : item.Race;

                List<AlienRace> rnd = null;
                if (item.Kind == StoryVisitQueueItem.ItemKind.RANDOM_RACE)
                {
                    if (item.Races.Length != 0)
                        rnd = item.Races.ToList();
                    else if (races.Count > 0)
                        rnd = races;
                }

                if (rnd == null && race == null)
                {
                    race = races.Count > 0 ? races[faker.Get.NextInt(races.Count)] : null;
                }

                // For an item with a character and no race of its own, this overrides the race
                // picked above. A RANDOM_RACE list still wins per visit inside the loop.
                if (item.Character && item.Race == null) race = item.Character.Race;

                for (var i = 0; i < count; i++)
                {
                    if (rnd != null) race = rnd[faker.Get.NextInt(rnd.Count)];
                    // With no race at all the slot stays null and is dropped at the end, so the
                    // result can be shorter than count.
                    if (race == null) continue;
                    var visitRace = race;
                    // These copies pin this iteration's race and index for the closure, since race
                    // and the for-loop variable i change on later iterations.
                    var index = i;
                    Execution.RunSafe(() => {
                        // Script precedence is the item's own script, then the character's, then
                        // the species' script (a blank species script counts as none).
                        var visitScript = item.VisitScript;
                        if (item.Character && !string.IsNullOrEmpty(item.Character.VisitScript) &&
                            string.IsNullOrEmpty(visitScript))
                            visitScript = item.Character.VisitScript;
                        if (string.IsNullOrEmpty(visitScript) &&
                            !string.IsNullOrWhiteSpace(visitRace.Species.VisitScript))
                        {
                            visitScript = visitRace.Species.VisitScript;
                        }

                        var script = AbstractVisitScript.Create(visitScript);
                        var visit = new GamePersonaVisit(visitRace, item.Character, item.InvalidLevel, script);
                        if (script != null)
                        {
                            script.InjectVisit(visit);
                        }

                        // A failure inside RunSafe leaves the slot null, so one bad visit drops
                        // out instead of stopping the rest.
                        result[index] = visit;
                    }, exception => { result[index] = null; });
                }
            });
            return result.Where(it => it != null).ToArray();
        }

        public GamePersonaVisit NewVisit(AlienRace race, bool withInvalidDocs = false, uint? customSeed = null)
        {
            var script = ScriptableObject.CreateInstance<SimpleVisitScript>();
            var invalidLevel = withInvalidDocs ? PersonaRequestInvalidLevel.LOW : PersonaRequestInvalidLevel.NONE;
            return new GamePersonaVisit(race, null, invalidLevel, script, customSeed);
        }

        public GamePersonaVisit NewVisitAndAccept(AlienRace race, bool withInvalidDocs = false, uint? customSeed = null)
        {
            var visit = NewVisit(race, withInvalidDocs, customSeed);
            StartAcceptedVisit(visit);
            return visit;
        }
        
        public List<GamePersonaVisit> NewVisits(StoryVisitPattern pattern)
        {
            var result = new List<GamePersonaVisit>();
            var races = universe.Get.VisitRaces;

            var t = pattern.Queue.Select(item => item.Count).Sum();

            // Builds a pool of one invalid level per queued visit: 60% HIGH or MEDIUM and the rest
            // NONE. For example, t = 5 gives 3 flawed and 2 NONE. The pool size comes from the
            // items' Count, not their random counts.
            var flawedCount = Mathf.RoundToInt(t * 0.6f);
            var generatedInvalidLevels = new List<PersonaRequestInvalidLevel>(t);
            for (var i = 0; i < flawedCount; i++)
            {
                generatedInvalidLevels.Add(faker.Get.NextBool()
                    ? PersonaRequestInvalidLevel.HIGH
                    : PersonaRequestInvalidLevel.MEDIUM);
            }

            for (var i = flawedCount; i < t; i++)
            {
                generatedInvalidLevels.Add(PersonaRequestInvalidLevel.NONE);
            }

            generatedInvalidLevels.Shuffle(faker.Get.NewRandom);

            var total = 0;
            var uniqueRaces = new HashSet<AlienRace>();
            var visitsFirst = new List<GamePersonaVisit>();
            var visitsLast = new List<GamePersonaVisit>();

            foreach (var item in pattern.Queue)
            {
                // Visits made from the queue take their invalid levels from the items, not from
                // the pool above.
                var newVisits = NewVisits(item);

                foreach (var newVisit in newVisits)
                {
                    if (!item.Character)
                        uniqueRaces.Add(newVisit.Race);
                    switch (item.WhenAppearance)
                    {
                        case StoryVisitQueueItem.ItemWhenAppearance.LAST:
                            visitsLast.Add(newVisit);
                            break;
                        case StoryVisitQueueItem.ItemWhenAppearance.FIRST:
                            visitsFirst.Add(newVisit);
                            break;
                        default:
                            result.Add(newVisit);
                            break;
                    }
                }

                // total counts the visits actually made, which can differ from t when counts are
                // random or some visits failed.
                total += newVisits.Length;
            }

            // Fillers top the list up to the queued counts plus AdditionalVisitorCount. For
            // example, counts 2 and 3 with 4 additional give t = 9; if the queue produced 5
            // visits, 4 fillers follow. Fillers use races already seen in the queue when there are
            // any, and none are added when there are no visit races.
            t = t + pattern.AdditionalVisitorCount;
            var rr = uniqueRaces.ToArray();

            if (races.Count > 0)
                for (; total < t; total++)
                {
                    var race = races[faker.Get.NextInt(races.Count)];
                    if (rr.Length != 0)
                        race = rr[faker.Get.NextInt(rr.Length)];
                    var script = ScriptableObject.CreateInstance<SimpleVisitScript>();
                    // A level is drawn at random from the pool, so the 60% share holds only on
                    // average; an empty pool (t = 0) gives NONE.
                    var visit = new GamePersonaVisit(race, null, generatedInvalidLevels.Count > 0 ? generatedInvalidLevels[faker.Get.NextInt(generatedInvalidLevels.Count)] : PersonaRequestInvalidLevel.NONE, script);
                    result.Add(visit);
                }

            // The middle visits are shuffled together. FIRST visits then go in front and LAST
            // visits at the end, each group shuffled only among itself.
            result.Shuffle(faker.Get.NewRandom);
            visitsFirst.Shuffle(faker.Get.NewRandom);
            visitsLast.Shuffle(faker.Get.NewRandom);
            result.AddRange(visitsLast);
            result.InsertRange(0, visitsFirst);

            var invalidCountVisits = Mathf.RoundToInt(result.Count * pattern.InvalidFactor);
            // Capping at the list size lets the loop over distinct random indices below finish.
            // For example, 10 visits at factor 0.5 mark 5 distinct visits.
            invalidCountVisits = Mathf.Min(invalidCountVisits, result.Count);

            if (invalidCountVisits > 0)
            {
                var invalidVisitHashSet = new HashSet<int>();
                while (invalidVisitHashSet.Count < invalidCountVisits)
                    invalidVisitHashSet.Add(faker.Get.NextInt(result.Count));
                // Each chosen visit's DefaultInvalidLevel is overwritten, whatever it was, from a
                // list that names LOW six times, MEDIUM three times and HIGH once.
                foreach (var i in invalidVisitHashSet)
                    result[i].DefaultInvalidLevel = GameRandom.Default.OneOfOrDefault(
                        PersonaRequestInvalidLevel.LOW, PersonaRequestInvalidLevel.LOW, PersonaRequestInvalidLevel.LOW,
                        PersonaRequestInvalidLevel.LOW, PersonaRequestInvalidLevel.LOW, PersonaRequestInvalidLevel.LOW,
                        PersonaRequestInvalidLevel.MEDIUM, PersonaRequestInvalidLevel.MEDIUM,
                        PersonaRequestInvalidLevel.MEDIUM, PersonaRequestInvalidLevel.HIGH
                    );
            }

            return result;
        }

        public void StartAcceptedVisit(GamePersonaVisit visit, PersonaResult personaResult = null)
        {
            StartVisitInUniverse(visit, personaResult);
            visit.AcceptFor();
        }

        public IReadOnlyList<GamePersonaVisit> StartAcceptedVisit(StoryVisitPattern visitPattern)
        {
            List<GamePersonaVisit> visits = NewVisits(visitPattern);
            visits.ForEach(visit => { StartAcceptedVisit(visit); });
            return visits;
        }

        public List<GamePersonaVisit> CreateVisit(StoryVisitQueueItem queueItem, float invalidFactor = 0.5f)
        {
            // Wraps the single item in a fresh pattern so that fillers and invalid marking apply.
            // The visits are only built here, not started.
            var visitPattern = ScriptableObject.CreateInstance<StoryVisitPattern>();
            visitPattern.InvalidFactor = invalidFactor;
            visitPattern.Queue.Add(queueItem);
            return NewVisits(visitPattern);
        }

        public void StartVisitInUniverse(GamePersonaVisit visit, PersonaResult personaResult = null, bool toCheck = false)
        {
            // Registering first puts the visit in both dictionaries and on the station before its
            // persona exists.
            this.RegisterVisit(visit);
            PersonaResult generatePersona = null;
            // generatePersona is set inside this lambda and used right after Invoke, so the steps
            // below need the lambda to have run by the time Invoke returns.
            Dispatcher.Invoke(() => {
                var spawner = universe.Get.MainSpawner;
                var race = visit.Race;
                var character = visit.Character;
                // A new visit is rolled from a seed of its own; given params are built as they are.
                var seed = visit.Result?.Seed ?? faker.Get.NextSeed();
                var customParams = personaResult.ToParams();
                generatePersona = spawner.Create(
                    Dispatcher.Apply(() => spawner.transform), customParams == null, race, character, customParams, seed);
            });
            generatePersona.Visit = visit;
            visit.ToUnknown(generatePersona);
            if (toCheck)
            {
                // Straight to the check: its documents get their typos, as at an inspection.
                visit.Documents.MakeTypos();
                visit.ToCheck();
            }
            if (visit.Character && !universe.Get.HasCharacter(visit.Character))
                universe.Get.AddCharacter(visit);
            Execution.LogTime("Generate persona res & traits", () => {
                // Needs are rebuilt from scratch in this order: cleared, filled from
                // GenerateNeeds, then fixed.
                visit.Resources.Clear();
                visit.Resources.Inc(visit.GenerateNeeds());
                visit.Resources.Fix();
            });
            visit.DetermineVisitDays();
            Execution.LogTime("After start visit", (() => {
                universe.Get.SpaceStation.OnVisit?.Invoke(visit);
                visit.TriggerStartVisit();
                visitLog.Log(visit.Race, generatePersona);
            }));
            // The encyclopedia unlocks the visit's traits only if it exists. The StartVisit
            // trigger fires last, after the persona is saved.
            universe.Get.AddSavedPersona(visit);
            Deps.Encyclopedia.OnExists(instance => 
                visit.Nature.Traits.ForEach(instance.Unlock)
            );
            GameUniverse.Triggers.Invoke("StartVisit", visit);
        }

        public GameUniverseMigrationData ToData()
        {
            return new GameUniverseMigrationData
            {
                DailyStats = dailyStats.ToList(),
                DailyFlights = dailyFlights.ToList()
            };
        }

        public void Tick()
        {
            // Tick works on a list taken before any visit ticks, while Cycle below walks the live
            // dictionary.
            foreach (var visit in Visits.ToList()) visit?.Tick();
        }

        public void Cycle()
        {
            foreach (var visit in Visits) visit?.Cycle();
        }

        public void NextDay()
        {
            // The new day's entry records the visitors still present, counted before DONE and
            // CHECKING visits are disposed. For example, 4 existing entries give Day 5.
            dailyStats.Add(new GameMigrationStats {Day = dailyStats.Count + 1, VisitCount = Visits.Count(visit => visit.IsVisitor)});

            Visits.Where(visit => visit.State == GamePersonaVisitState.DONE || visit.State == GamePersonaVisitState.CHECKING).ForEach(visit => visit.Dispose());
            
            CleanUpVisits();
        }

        public void Sleep(int diffInMinutes)
        {
            var visits = Visits.ToArray();

            TodayStats.VisitCount = Visits.Count(it => it.IsVisitor);

            foreach (var visit in visits)
            {
                // Visits that must leave skip the sleep attempt but still go through the
                // end-of-day pass below.
                if (visit.IsVisitMustToOut()) continue;
                var status = visit.TryGotoSleep();
                if (!visit.IsVisitor) continue;
                if (status) TodayStats.SleepingVisitCount++;
            }

            var universeGet = Deps.Universe.Get;
            
            visits.ForEach(visit =>
            {
                // A visit that goes on to the next day stays, and for a worker the session ends
                // and its target is cleared. Every other visit leaves through ToOut after any
                // penalties.
                if (visit.GotoNextDay())
                {
                    if (visit.IsWorker)
                    {
                        visit.EndSession();
                        visit.SetTarget(null);
                    }

                    return;
                }

                // A visit that is already over counts as lost. One that is not over but has
                // negative VisitDays adds an EndOfDay rating entry.
                if (visit.IsOver) TodayStats.LostVisitCount++;
                else if (visit.VisitDays < 0)
                {
                    universeGet.Rating.SpawnByReasonAndAdd(visit, "EndOfDay");
                }

                // Independently of the above, a true HasRequiredNeedResource adds a NoDocuments
                // rating entry and counts one visit lost without required resources.
                if (visit.Resources.HasRequiredNeedResource())
                {
                    universeGet.Rating.SpawnByReasonAndAdd(visit, "NoDocuments");
                    TodayStats.LostVisitWithoutRequiredResourcesCount++;
                }

                visit.ToOut();
            });
        }
    }
}
