/*
 * Drives the arrival of visitors at the station by flight. Each Tick reads the game clock. At set
 * minutes it refreshes the visitor-capacity figure and the flow size. On the hour it spawns new
 * flights from unlocked and daily spawners. On every call it flushes arrived flights into visits
 * and cargo. A generated flight either goes onto the flight board or, when it carries a radio
 * request, becomes a radio call whose accept, reject and info options later decide whether it
 * lands, waits on the board or is rejected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.UX;
using Common.View;
using DataTypes;
using DataTypes.Story;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Flight;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Trait;
using App.Game.Command;
using App.Game.Flight;
using App.Game.Inventory;
using App.Game.Radio;
using App.Game.Station;
using App.Game.Violation;
using App.Game.World;
using App.Game.World.Component;
using UnityEngine;
using Random = System.Random;

namespace App.Game {
  public partial class GameUniverseMigrationFlow {
    /// <summary>
    /// Used by FlushFlight to roll an invalid level for each queued passenger; NONE is given the
    /// largest number (10) and HIGH the smallest (1).
    /// </summary>
    public static readonly GameDice<PersonaRequestInvalidLevel> PersonaInvalidLevelDice = new GameDice<PersonaRequestInvalidLevel>()
      .Facet(PersonaRequestInvalidLevel.NONE, 10)
      .Facet(PersonaRequestInvalidLevel.LOW, 5)
      .Facet(PersonaRequestInvalidLevel.MEDIUM, 2)
      .Facet(PersonaRequestInvalidLevel.HIGH, 1);

    private readonly Inject<GameUniverseMigration> migration;

    private readonly InjectHolder<GameUniverse> universe = Deps.Universe;

    /// <summary>
    /// Number of visit batches per work day. It starts at 3 and is replaced by the count of
    /// WorkDayFlowVisitHours on each Refresh.
    /// </summary>
    private int batchCount = 3;
    /// <summary>
    /// Summed flow size of the working station objects, recomputed by Refresh through
    /// GetMigrationFlowSize; it is 0 until the first Refresh.
    /// </summary>
    private int sizeAtStation;

    /// <summary>
    /// Holds the result of the last RefreshInterestCapacity and stays 0 until that first runs.
    /// </summary>
    private float interestCapacity;

    public float InterestCapacity { get => interestCapacity; }

    /// <summary>
    /// Counts the visitors the station is already committed to: current visitor visits that are
    /// neither over nor characters, plus every passenger count on flights still in the air. Either
    /// part is skipped when the universe or its collection is absent, so the result is 0 without a
    /// universe.
    /// </summary>
    public int NowVisitorCapacity {
      get {
        int count = 0;

        var visits = Deps.Universe.GetOrDefault?.Migration.Visits;
        if (visits != null) {
          foreach (var visit in visits) {
            if (visit.IsVisitor && !visit.IsOver && !visit.IsCharacter) {
              count++;
            }
          }
        }

        var flyingFlights = Deps.Universe.GetOrDefault?.FlightBoard.FlyingFlights;
        if (flyingFlights != null) {
          foreach (var flight in flyingFlights) {
            count += flight.PersonaCount;
          }
        }

        return count;
      }
    }
    private int Size => sizeAtStation;
    private int BatchCount => batchCount;
    /// <summary>
    /// Visitors per batch, rounded to the nearest whole number. For example, Size 10 over 3 batches
    /// is 3.33, giving 3; Size 11 is 3.67, giving 4.
    /// </summary>
    private int BatchSize => Mathf.RoundToInt((float) Size / BatchCount);

    /// <summary>
    /// Works from the current game minute. Capacity is recomputed at minute 1 of every hour. The
    /// flow size is recomputed at minute 0 of every hour and again at minute 1 of each configured
    /// visit hour.
    /// </summary>
    public void Tick() {
      if (universe) {
        GameDate now = universe.Get.Now;

        if (now.Minute == 1) {
          RefreshInterestCapacity();
        }

        // A broken flight board cancels the board's new flights on every tick and blocks all
        // spawning below, but arrived flights are still flushed.
        bool flightBoardBroke = false;
        if (universe.Get.IsBrokenElement("Flight Board")) {
          flightBoardBroke = true;
          universe.Get.FlightBoard.CancelAllNew();
        }

        int[] visitHours = universe.Get.Story.WorkDayFlowVisitHours;
        if (now.Minute == 1 && visitHours.Contains(now.Hour)) {
          Refresh();
        }

        if (now.Minute == 0) {
          Refresh();

          if (!flightBoardBroke) {
            // Hourly spawners fire before the morning and evening ones, so at the start hour both
            // sets spawn, in that order.
            NewFlightsFromUniverse(SpawnTime.EVERY_HOUR);

            if (now.Hour == universe.Get.Story.WorkDayStartHour) {
              NewFlightsFromUniverse(SpawnTime.MORNING);
            }

            // Evening spawners fire two hours before the work day finishes; for example, finish
            // hour 20 spawns them at 18:00.
            if (now.Hour == universe.Get.Story.WorkDayFinishHour - 2) {
              NewFlightsFromUniverse(SpawnTime.EVENING);
            }
          }
        }
        // Runs on every tick, even when the board is broken, so flights that have already arrived
        // still land.
        FlushFlights();
      }
    }

    /// <summary>
    /// Maps the station rating onto a capacity multiplier with a step table read from the top, so
    /// the first threshold the rating reaches wins. For example, 3.6 passes 3.5 and returns 1.1,
    /// and exactly 3.0 returns 1.0. Anything below 1.2 returns 0.15, including the 0 used when
    /// there is no universe.
    /// </summary>
    public float GetStationRatingInterestCapacityFactor() {
      float rate = Deps.Universe.Apply<float>(it => it.Rating.Get(), 0f);

      if (rate >= 4.7f) return 1.7f;
      if (rate >= 4.5f) return 1.5f;
      if (rate >= 4.2f) return 1.4f;
      if (rate >= 4.0f) return 1.3f;
      if (rate >= 3.8f) return 1.2f;
      if (rate >= 3.7f) return 1.15f;
      if (rate >= 3.5f) return 1.1f;
      if (rate >= 3.4f) return 1.05f;
      if (rate >= 3.0f) return 1.0f;
      if (rate >= 2.9f) return 0.95f;
      if (rate >= 2.8f) return 0.90f;
      if (rate >= 2.7f) return 0.80f;
      if (rate >= 2.6f) return 0.70f;
      if (rate >= 2.5f) return 0.60f;
      if (rate >= 2.4f) return 0.55f;
      if (rate >= 2.3f) return 0.50f;
      if (rate >= 2.0f) return 0.45f;
      if (rate >= 1.7f) return 0.40f;
      if (rate >= 1.4f) return 0.35f;
      if (rate >= 1.3f) return 0.30f;
      if (rate >= 1.25f) return 0.25f;
      if (rate >= 1.2f) return 0.20f;
      return 0.15f;
    }

    /// <summary>
    /// Starts from 1 and adds 0.035 per explored visit race whose species is an alien guest type,
    /// plus 0.01 per DayLeft capped at 0.25. For example, 4 alien races and DayLeft 10 give 1 +
    /// 0.14 + 0.10 = 1.24; DayLeft 40 caps the day part, giving 1.39.
    /// </summary>
    public float GetStationUniverseCapacityFactor() {
      float alienRacesExploredFactor = Deps.Universe.Apply<float>(it => it.VisitRaces.Where(race => race.Species.Data.IsGuestType(StoryEvent.GuestType.ALIEN)).Count(race => race.Species.Data.IsGuestType(StoryEvent.GuestType.ALIEN)) * 0.035f, 0);
      float daysFactor = Mathf.Min(.25f, Deps.Universe.Apply(it => it.DayLeft * 0.01f, 0f));
      float factor = 1f + alienRacesExploredFactor + daysFactor;
      return factor;
    }

    /// <summary>
    /// Takes the story's base visitor capacity plus the interest score of every station block, then
    /// scales it by both factors above. For example, base 20 and block interests summing to 30 give
    /// 50, and 50 × 1.24 × 1.1 = 68.2. Without a story universe, a default
    /// StoryUniverseMigrationFlow supplies the base; the space station itself must exist.
    /// </summary>
    public void RefreshInterestCapacity() {
      float stationRatingFactor = GetStationRatingInterestCapacityFactor();
      StoryUniverseMigrationFlow migrationFlow = Deps.StoryUniverse.Apply(it => it.MigrationFlow) ?? new StoryUniverseMigrationFlow();
      int dayLeft = Deps.Universe.Apply(it => it.DayLeft, 0);

      float cap = migrationFlow.BaseVisitorCapacity;

      foreach (var stationBlockInfo in Deps.SpaceStation.Get.AllBlocks) {
        float interests = GameInterests.Of(stationBlockInfo, true);
        cap += interests;
      }

      cap *= GetStationUniverseCapacityFactor();
      cap *= stationRatingFactor;

      interestCapacity = cap;
    }

    /// <summary>
    /// Reads both figures fresh from the story and the station, so a change in visit hours or in
    /// working objects takes effect at the next Refresh.
    /// </summary>
    private void Refresh() {
      batchCount = universe.Get.Story.WorkDayFlowVisitHours.Length;
      sizeAtStation = GetMigrationFlowSize(universe.Get.SpaceStation);
    }

    /// <summary>
    /// Splits allCount passengers across the races. Each race starts with a share of 1, then
    /// passengers are added or removed one at a time at random until the total equals allCount. For
    /// example, 3 races and allCount 5 start at 1,1,1 and two random races gain one each. With 4
    /// races and allCount 2, two races drop to 0 but stay as keys. Without a list, the universe's
    /// visit races are used.
    /// </summary>
    public IDictionary<AlienRace, int> GenerateAlienRaceCounts(int allCount, List<AlienRace> visitRaces = null) {
      visitRaces ??= universe.Get.VisitRaces;
      Dictionary<AlienRace, int> races = new Dictionary<AlienRace, int>();
      visitRaces.ForEach(it => races[it] = 1);
      if (visitRaces.Count < allCount) {
        for (int i = 0; i < allCount - visitRaces.Count; i++) {
          AlienRace race = visitRaces[Common.GameRandom.Default.Range(0, visitRaces.Count)];
          races[race] += 1;
        }
      } else if (visitRaces.Count > allCount) {
        for (int i = 0; i < visitRaces.Count - allCount; i++) {
          // Stops once every race is at 0, which also keeps the redraw loop below from spinning
          // forever.
          if (races.Values.All(it => it == 0)) break;
          AlienRace race;
          // Redraws until it hits a race that still has passengers, so no count goes below 0.
          do {
            race = visitRaces[Common.GameRandom.Default.Range(0, visitRaces.Count)];
          } while (races[race] == 0);
          if (races[race] > 0) {
            races[race] -= 1;
          }
        }

      }
      return races;
    }

    /// <summary>
    /// A flight whose radio request is meant to fire on landing, within its first flying day, is
    /// put into the landing state and announced by radio instead of being flushed; the call's
    /// accept option flushes it later. Flights that are locked for flushing are left for a later
    /// tick.
    /// </summary>
    private void FlushFlights() {
      foreach (var flight in universe.Get.FlightBoard.ArrivedFlights) {
        if (flight.IsFlushingLocked()) continue;
        GameFlightRadioSignal requestRadioSignal = flight.RequestRadioSignal;
        if (requestRadioSignal != null && requestRadioSignal.OnLanding && flight.FlyingDay <= 1) {
          flight.Landing();
          Deps.Radio.OnExists(radio => radio.SendSignal(PrepareSignal(flight)));
        } else {
          FlushFlight(flight);
        }
      }
    }

    /// <summary>
    /// Lands an arrived flight: each passenger becomes a visit waiting for the check, with its
    /// persona's traits and a rolled invalid level; the cargo goes to the inventory and the ship
    /// departs. Listeners of "FlushFlight" show the cargo.
    /// </summary>
    private void FlushFlight(GameFlight flight) {
      // Each persona yields a random number of passengers drawn from Range(MinCount, MaxCount +
      // 1), each of one random non-null race; a persona without races is skipped.
      foreach (var persona in flight.Personas ?? Array.Empty<GameFlightPersona>()) {
        var races = persona.Races?.Where(race => race != null).ToArray();
        if (races == null || races.Length == 0) continue;
        int count = GameRandom.Default.Range(persona.MinCount, persona.MaxCount + 1);
        for (int i = 0; i < count; i++) {
          var item = new StoryVisitQueueItem(GameRandom.Default.OneOf(races)) { InvalidLevel = PersonaInvalidLevelDice.Roll() };
          // One queue item can give more than one visit; each visit is started in the universe and
          // only then receives the persona's traits.
          foreach (var visit in universe.Get.Migration.NewVisits(item)) {
            universe.Get.Migration.StartVisitInUniverse(visit, null, true);
            persona.Traits?.ForEach(trait => visit.Nature.AddTrait(trait, visit));
          }
        }
      }
      // Cargo is added only when an inventory service exists; the flight departs and listeners are
      // notified whether or not it carried anything.
      if (flight.Inventory != null) Deps.Inventory.OnExists(inventory => inventory.Add(flight.Inventory));
      flight.Departure();
      GameUniverse.Triggers.Invoke("FlushFlight", flight);
    }

    /// <summary>
    /// Builds up to spawnAmount flights from one spawner without placing them anywhere; NewFlights
    /// hands them on.
    /// </summary>
    public List<GameFlight> GenerateFlights(FlightSpawnerSpec spawner) {
      // The probability gate applies only above 0.001: a failed roll at 0.3 returns an empty list,
      // while 0 or 0.0005 never stops spawning here.
      if (!Common.GameRandom.Default.IsTrue(spawner.SpawnProbability) && spawner.SpawnProbability > 0.001f) {
        return new List<GameFlight>();
      }

      int spawnAmount = Common.GameRandom.Default.OneOf(spawner.SpawnAmount);
      List<GameFlight> generatedFlights = new List<GameFlight>();
      List<AlienRace> visitRaces = universe.Get.VisitRaces;
      for (int i = 0; i < spawnAmount; i++) {
        GameFlight flight = new GameFlight {
          Spawner = spawner,
          From = null,
          MaxWeight = Common.GameRandom.Default.OneOfOrDefault(spawner.MaxWeight),
          SpaceShip = Common.GameRandom.Default.OneOf(spawner.SpaceshipName) + " " + Common.GameRandom.Default.OneOf(spawner.SpaceshipSeries) + "-" + GameRandom.Default.Range(1, 999),
          FlightTime = Common.GameRandom.Default.OneOfOrDefault(spawner.FlightTime),
          AvailableDuration = Common.GameRandom.Default.OneOf(spawner.AvailableDuration) + Common.GameRandom.Default.Range(-60, 60),
          FlightDays = Common.GameRandom.Default.OneOf(spawner.FlightDays),
          Cost = spawner.Cost.GetRandom(),
          RejectAction = spawner.RejectAction,
          AcceptAction = spawner.AcceptAction,
        };

        // The cargo is one randomly chosen item list. Entries whose name matches no story station
        // object are dropped, and the flight keeps an empty inventory when none match.
        if (spawner.Inventory is { Length: > 0 }) {
          var items = GameRandom.Default.OneOfOrDefault(spawner.Inventory);
          if (items is { Length: > 0 }) {
            flight.Inventory = new GameInventory();
            foreach (FlightSpawnerInventoryItem inventoryItem in items) {
              StoryStationObject stationObject = Deps.StoryUniverse.Apply(it => it.GetStationObject(inventoryItem.Name));
              if (stationObject != null) {
                flight.Inventory.Add(stationObject, inventoryItem.Count);
              }
            }
          }
        }

        // Each signal setting is drawn from its own option list, and the spawner's reject action
        // also serves as the signal's ignore action.
        if (spawner.Signal != null) {
          GameFlightRadioSignal gSignal = new GameFlightRadioSignal {
            IgnoreAction = spawner.RejectAction,
            FinishAction = spawner.Signal.FinishAction,
            Priority = spawner.Signal.Priority,
            Hidden = GameRandom.Default.OneOfOrDefault(spawner.Signal.Hidden),
            RejectDisabled = GameRandom.Default.OneOfOrDefault(spawner.Signal.RejectDisabled),
            OnLanding = GameRandom.Default.OneOfOrDefault(spawner.Signal.OnLanding),
            AutoAnswer = GameRandom.Default.OneOfOrDefault(spawner.Signal.AutoAnswer),
            AutoFastAnswer = GameRandom.Default.OneOfOrDefault(spawner.Signal.AutoFastAnswer),
            SendMailRecord = GameRandom.Default.OneOfOrDefault(spawner.Signal.SendMailRecord),
            PilotCharacter = GameRandom.Default.OneOfOrDefault(spawner.Signal.PilotCharacter),
            PilotRace = GameRandom.Default.OneOfOrDefault(spawner.Signal.PilotRace),
            PilotOnStation = GameRandom.Default.OneOfOrDefault(spawner.Signal.PilotOnStation),
            Messages = GameRandom.Default.OneOfOrDefault(spawner.Signal.Messages),
            RejectMessages = GameRandom.Default.OneOfOrDefault(spawner.Signal.RejectMessages),
            ReCallMessages = GameRandom.Default.OneOfOrDefault(spawner.Signal.ReCallMessages),
            AdditionalCallTryCount = GameRandom.Default.OneOfOrDefault(spawner.Signal.AdditionalCallTryCount),
          };

          flight.RequestRadioSignal = gSignal;
        }

        // The passenger total is drawn between one draw from MinCount and one draw from MaxCount.
        int raceCount = Common.GameRandom.Default.Range(spawner.MinCount.GetRandom(), spawner.MaxCount.GetRandom());

        // With no UseRaces the flight uses all visit races. Otherwise it keeps the listed races
        // that have already been visited (or all of them when UseRacesAlways is set), shuffles
        // them by random sort keys and takes UseRaceCount of them.
        List<AlienRace> uniqueRaces =
          spawner.UseRaces == null || spawner.UseRaces.Length == 0
          ? visitRaces
          : spawner.UseRaces.Where(it => spawner.UseRacesAlways || visitRaces.Contains(it))
            .OrderBy(race => GameRandom.Default.Range(0, 99999))
            .Take(spawner.UseRaceCount.GetRandom())
            .ToList();

        // Skipping here drops this flight entirely, so fewer flights than spawnAmount can come
        // back.
        if (uniqueRaces.Count == 0) continue;

        IDictionary<AlienRace, int> raceCounts = GenerateAlienRaceCounts(raceCount, uniqueRaces);

        // A spawner whose MaxCount tops out at 0 sends a flight with no passengers at all,
        // whatever the race counts came to.
        if (spawner.MaxCount.max == 0) {
          raceCounts = new Dictionary<AlienRace, int>();
        }

        List<GameFlightPersona> personas = new List<GameFlightPersona>();
        foreach ((AlienRace race, int count) in raceCounts) {
          // The trait count comes from two rolls: 0 when the 0.40 roll passes, else 1 when the 0.7
          // roll passes, else 2. Only non-hidden species traits are drawn, and the spawner's
          // UseTraits are appended to every persona.
          PersonaTrait[] traits = race.Species.Nature.Traits.Where(it => !it.Hidden).Randomized().Take(GameRandom.Default.IsTrue(0.40f) ? 0 : GameRandom.Default.IsTrue(0.7f) ? 1 : 2).ToArray();
          PersonaTrait[] extraTraits = spawner.UseTraits ?? Array.Empty<PersonaTrait>();
          GameFlightPersona persona = new GameFlightPersona {
            Races = new []{race},
            Traits = traits.Concat(extraTraits).ToArray(),
            MinCount = Mathf.Max(1, count + GameRandom.Default.Range(-1, 1)),
            MaxCount = count + GameRandom.Default.Range(0, 2),
          };
          if (persona.MinCount > persona.MaxCount) {
            persona.MaxCount = persona.MinCount;
          }
          personas.Add(persona);
        }

        flight.Personas = personas.ToArray();

        // A signal with no named pilot takes a random race from the passengers, falling back to
        // any visit race when the flight carries none.
        if (flight.RequestRadioSignal != null && flight.RequestRadioSignal.PilotCharacter == null && flight.RequestRadioSignal.PilotRace == null) {
          flight.RequestRadioSignal.PilotRace = flight.Personas.Randomized().Where(it => it.Races != null && it.Races.Length > 0).Select(it => it.Races.Randomized().FirstOrDefault()).FirstOrDefault();
          if (flight.RequestRadioSignal.PilotRace == null) {
            flight.RequestRadioSignal.PilotRace = visitRaces.Randomized().FirstOrDefault();
          }
        }

        // Without a fixed origin, the flight comes from a random home planet of its passengers'
        // species; a flight with no passengers then has no origin.
        if (spawner.From == null || spawner.From.Length == 0) {
          flight.From = personas.SelectMany(persona => persona.Races).Where(race => race != null).SelectMany(race => race.Species.Data.Planets).Randomized().FirstOrDefault();
        } else {
          flight.From = Common.GameRandom.Default.OneOf(spawner.From);
        }

        // Some spawners mark their flights accepted at once, before those flights reach the board
        // or the radio.
        if (Common.GameRandom.Default.OneOfOrDefault(spawner.Accepted)) {
          flight.Accept();
        }

        generatedFlights.Add(flight);
      }

      return generatedFlights;
    }

    /// <summary>
    /// Returns unlocked spawners, optionally limited to names under a prefix: subFolder "Trade"
    /// keeps "Trade.Cargo" but not "TradeX", and a null or blank subFolder keeps all.
    /// </summary>
    public IEnumerable<FlightSpawnerSpec> FindFlightSpawners(string subFolder = null) {
      return universe.Get.Tech.FindAllUnlockedFlightSpawners()
        .Where(it => string.IsNullOrWhiteSpace(subFolder) || it.name.StartsWith(subFolder + "."));
    }

    /// <summary>
    /// Spawners come from the unlocked tech list plus the migration's daily flights, filtered to
    /// this spawn time. A rare spawner (probability below 0.35) that produced a flight also raises
    /// a flashing five-second message that opens the flight board when clicked.
    /// </summary>
    private void NewFlightsFromUniverse(SpawnTime spawnTime) {
      foreach (var spawner in universe.Get.Tech.FindAllUnlockedFlightSpawners().Concat(Deps.Universe.Apply(it => it.Migration.DailyFlights, new List<FlightSpawnerSpec>())).Where(it => it.SpawnTime == spawnTime)) {
        var flights = NewFlights(spawner);

        if (spawner.SpawnProbability < 0.35f && flights.Count > 0) {
          GameWorld.Get().CreateEntity(
            new GameFocusMessage {
              Flashing = true,
              Text = L18N.T("game.new.flight.on.board.msg", RichTexts.Colored(RichTexts.Bolded(spawner.Title), Color.yellow)),
              Time = 5f,
              OnClick = () => GameCommands.GoToFlightBoard().Invoke()
            }
          );
        }
      }
    }

    /// <summary>
    /// A flight with a request call not tied to landing, within its first flying day, goes straight
    /// to the radio and reaches the board only through the call's accept or reject option. Any
    /// other flight is put on the board now.
    /// </summary>
    public void AddFlight(GameFlight flight) {
      var sig = flight.RequestRadioSignal;
      if (sig != null && !sig.OnLanding && flight.FlyingDay <= 1) {
        Deps.Radio.OnExists(radio => radio.SendSignal(PrepareSignal(flight)));
      } else {
        universe.Get.FlightBoard.AddFlight(flight);
      }
    }

    /// <summary>
    /// Returns false for every flight.
    /// </summary>
    public bool TellAboutAsRadioSignal(GameFlight flight) {
      return false;
    }

    /// <summary>
    /// Generates the spawner's flights and routes each one through AddFlight;
    /// NewFlightsFromUniverse checks the returned list only for whether anything spawned.
    /// </summary>
    public List<GameFlight> NewFlights(FlightSpawnerSpec spawner) {
      List<GameFlight> touchedFlights = new List<GameFlight>();
      foreach (var flight in GenerateFlights(spawner)) {
        if (flight.RequestRadioSignal != null) {
          touchedFlights.Add(flight);
        }
        AddFlight(flight);
        touchedFlights.Add(flight);
      }
      return touchedFlights;
    }

    /// <summary>
    /// Builds the radio call for a flight with a request signal. Unless the signal is hidden, the
    /// call gets a pilot: an existing visit of the pilot character, or else a new visit of that
    /// character or race. A new pilot visit is started, recorded in PilotVisitUid and given the
    /// story's Pilot trait when one exists. A pilot not on the station is put over at once with
    /// reason UNKNOWN, so it can speak on the radio without staying as a visitor. A hidden signal
    /// leaves the call with no visit.
    /// </summary>
    public GameRadioSignal PrepareSignal(GameFlight flight) {
      GamePersonaVisit pilotVisit = null;
      GameFlightRadioSignal signal = flight.RequestRadioSignal;
      if (!signal.Hidden) {
        if (signal.PilotCharacter) {
          Deps.Universe.OnExists(instance => instance.Migration.TryGetVisitByCharacter(signal.PilotCharacter, out pilotVisit));
        }
        if (pilotVisit == null) {
          StoryVisitQueueItem queueItem = signal.PilotCharacter ? new StoryVisitQueueItem(signal.PilotCharacter) : new StoryVisitQueueItem(signal.PilotRace);
          pilotVisit = Deps.Universe.Get.Migration.NewVisits(queueItem).FirstOrDefault();
          if (pilotVisit != null) {
            PersonaTrait pilotTrait = Deps.StoryUniverse.Apply(instance => instance.GetTrait("Pilot"));
            Deps.Universe.Get.Migration.StartVisitInUniverse(pilotVisit);
            signal.PilotVisitUid = pilotVisit.Uid;
            if (pilotTrait != null) {
              pilotVisit.Nature.AddTrait(pilotTrait, pilotVisit);
            }
            if (!signal.PilotOnStation) {
              pilotVisit.ToOver(GameVisitOverReason.UNKNOWN);
            }
          }
        }
      }

      List<GameRadioSignalScriptOption> options = new List<GameRadioSignalScriptOption>();
      GameRadioSignalScriptOption acceptOption = new GameRadioSignalScriptOption {
        Uid = "accept",
        Text = L18N.T("gm.flight.approve.land.button"),
        Icon = "check-mark",
        CustomAction = context => {
          // Accepting closes the call. A flight already landing is flushed on the spot, while one
          // still in the air goes onto the board and is accepted.
          context.Disconnect();
          if (flight.State == GameFlightState.LANDING) {
            FlushFlight(flight);
          } else {
            Deps.Universe.Get.FlightBoard.AddFlight(flight);
            flight.Accept();
          }
        },
      };
      GameRadioSignalScriptOption flightInfoOption = new GameRadioSignalScriptOption {
        Uid = "flightInfo",
        Text = L18N.T("flight.info.title"),
        Icon = "question-mark",
        CustomAction = (ctx) => {
          Windows.ShowByTemplate("Flight", flight);
        },
      };
      // Rejecting puts a flight that is still in the air on the board before rejecting it; a
      // landing flight is rejected where it is. Either way the call is closed.
      if (!signal.RejectDisabled) {
        GameRadioSignalScriptOption rejectOption = new GameRadioSignalScriptOption {
          Uid = "reject",
          Text = L18N.T("button.reject"),
          Icon = "cross-mark",
          CustomAction = (ctx) => {
            CommandEntry<GameFlight> commandEntry = (GameFlight flight1) => {
              if (flight1.State == GameFlightState.LANDING) {
                flight1.Reject();
              } else {
                Deps.Universe.Get.FlightBoard.AddFlight(flight1);
                flight1.Reject();
              }
              ctx.Disconnect();
            };
            commandEntry(flight);
          },
          Script = new GameRadioSignalScript {
            Messages = new[] {
              L18N.T("gm.reject.flight.answer.msg")
            }
          }
        };
        // With custom reject messages, the first reject choice no longer acts. It opens a reply
        // script that shows those messages and offers a final reject, accept or info choice, and
        // only that final reject closes the call.
        if (signal.RejectMessages != null) {
          rejectOption.CustomAction = null;
          // Each message is localised or evaluated first, then placeholders such as
          // [[Flight.Spaceship]] and [[Flight.Races]] are filled from the flight; null messages
          // become empty text.
          rejectOption.Script.Messages = signal.RejectMessages.Select(L18N.ExprOrT).Select(text => (text ?? "").Replace("[[Flight.Spaceship]]", flight.SpaceShip)
            .Replace("[[Flight.Spawner]]", flight.Spawner ? L18N.T(flight.Spawner.Title) : L18N.T("gm.unknown.label"))
            .Replace("[[Flight.FlightDays]]", L18N.T("gm.day.s.what.label", flight.FlightDays))
            .Replace("[[Flight.FlightTime]]", flight.FlyingTime + "m")
            .Replace("[[Flight.Races]]", flight.Personas == null ? "---" : string.Join(", ", flight.Personas.Select(persona => RichTexts.Links(persona.Races, "  ") + " " + persona.CountFormatted)))
            .Replace("[[Flight.From]]", flight.From.Title)
          ).ToArray();
          rejectOption.Script.Options = new GameRadioSignalScriptOption[] {
            new GameRadioSignalScriptOption {
              Text = rejectOption.Text,
              Icon = rejectOption.Icon,
              Script = new GameRadioSignalScript() {
                Messages = new[] {
                  L18N.T("gm.reject.flight.answer.msg")
                },
              },
              CustomAction = (ctx) => {
                CommandEntry<GameFlight> commandEntry = (GameFlight flight1) => {
                  if (flight1.State == GameFlightState.LANDING) {
                    flight1.Reject();
                  } else {
                    Deps.Universe.Get.FlightBoard.AddFlight(flight1);
                    flight1.Reject();
                  }
                  ctx.Disconnect();
                };
                commandEntry(flight);
              },
            },
            acceptOption,
            flightInfoOption
          };
        }

        options.Add(rejectOption);
      }
      if (!signal.FlightInfoDisabled) {
        options.Add(flightInfoOption);
      }

      // Accept is placed by how many options exist: with both reject and info it goes between
      // them, with only one of them it comes first, and with neither it is the only option.
      if (options.Count == 1) {
        options.Insert(0, acceptOption);
      } else if (options.Count == 2) {
        options.Insert(1, acceptOption);
      } else {
        options.Add(acceptOption);
      }

      // The call uses the ship's name as the caller and copies the signal's actions and answer
      // settings; its main and recall messages get the same placeholder filling as the reject
      // messages.
      GameRadioSignal visitRadioSignal = new GameRadioSignal {
        Visit = pilotVisit,
        IncomeName = flight.SpaceShip,
        AdditionalCallTryCount = signal.AdditionalCallTryCount,
        IgnoreAction = signal.IgnoreAction,
        FinishAction = signal.FinishAction,
        AnswerAction = signal.AnswerAction,
        SendMailRecord = signal.SendMailRecord,
        AutoAnswer = signal.AutoAnswer,
        AutoFastAnswer = signal.AutoFastAnswer,
        Script = new GameRadioSignalScript {
          Messages = (signal.Messages ?? Enumerable.Empty<string>()).Select(L18N.ExprOrT).Select(text => (text ?? "").Replace("[[Flight.Spaceship]]", flight.SpaceShip)
            .Replace("[[Flight.Spawner]]", flight.Spawner ? L18N.T(flight.Spawner.Title) : L18N.T("gm.unknown.label"))
            .Replace("[[Flight.FlightDays]]", L18N.T("gm.day.s.what.label", flight.FlightDays))
            .Replace("[[Flight.FlightTime]]", flight.FlyingTime + "m")
            .Replace("[[Flight.Races]]", flight.Personas == null ? "---" : string.Join(", ", flight.Personas.Select(persona => RichTexts.Links(persona.Races, "  ") + " " + persona.CountFormatted)))
            .Replace("[[Flight.From]]", flight.From.Title)
          ).ToArray(),
          ReCallMessages = signal.ReCallMessages?.Select(L18N.ExprOrT).Select(text => (text ?? "")
              .Replace("[[Flight.Spaceship]]", flight.SpaceShip)
              .Replace("[[Flight.Spawner]]", flight.Spawner ? L18N.T(flight.Spawner.Title) : L18N.T("gm.unknown.label"))
              .Replace("[[Flight.FlightDays]]", L18N.T("gm.day.s.what.label", flight.FlightDays))
              .Replace("[[Flight.FlightTime]]", flight.FlyingTime + "m")
              .Replace("[[Flight.Races]]", flight.Personas == null ? "---" : string.Join(", ", flight.Personas.Select(persona => RichTexts.Links(persona.Races, "  ") + " " + persona.CountFormatted)))
              .Replace("[[Flight.From]]", flight.From.Title)
            )
            .ToArray(),
          Options = options.ToArray(),
        }
      };

      return visitRadioSignal;
    }

    /// <summary>
    /// Sums the flow size of every station object whose flow is enabled and that is able to work.
    /// For example, working objects of size 4 and 6 plus a non-working one of size 5 give 10.
    /// </summary>
    private int GetMigrationFlowSize(GameSpaceStation spaceStation) {
      int size = 0;
      foreach (var objectInfo in spaceStation.AllObjects) {
        if (objectInfo.Type.FlowSpec.Enabled && objectInfo.IsAbleToWorking) {
          size += objectInfo.Type.FlowSpec.Size;
        }
      }

      return size;
    }

  }
}
