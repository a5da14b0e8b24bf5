/*
 * Spawns random visitor flights on each game "Tick" trigger and adds them to the universe's
 * migration flow. Tick checks the serialized flag, a live universe and the optional story element.
 * It then tries to spawn on a dice roll or at minute 1 of the workday start hour. The private
 * CreateFlight sizes the flight from the gap between interest capacity and current visitor
 * capacity, and the static one splits that count into one persona per race.
 */
using System;
using System.Linq;
using App.DataTypes;
using App.Game;
using App.Game.Flight;
using Common;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.Unity.Components;
using UnityEngine;
using static Common.Ext.Utils;

namespace App.Systems {

    public class GameVisitorController : MonoBehaviour {

        [SerializeField] private bool enabled = true;

        /// <summary>
        /// The dice carries a true facet with 1 and a false facet with 89; Tick only spawns off the
        /// dice when Roll returns true.
        /// </summary>
        private readonly GameDice<bool> dice = new GameDice<bool>().Facet(true, 1).Facet(false, 89);
        
        [SerializeField] private App.DataTypes.Story.StoryElement element;

        void Awake() {
            App.Game.GameUniverse.Triggers.On("Tick", Tick);
        }

        void OnDestroy() {
            App.Game.GameUniverse.Triggers.Off("Tick", Tick);
        }
        

        private void Tick() {
            if (!enabled)
                return;
            
            Deps.Universe.OnExists((GameUniverse instance) => {
                if (element && element.IsNotAvailable)
                    return;
                GameDate now = GameDate.Now;
                if (dice.Roll() || (now.Hour == instance.Story.WorkDayStartHour && now.Minute == 1)) {
                    GameFlight flight = CreateFlight();
                    if (flight == null)
                        return;
                    instance.MigrationFlow.AddFlight(flight);
                    flight.Accept();
                }
            });
        }
        
        public static GameFlight CreateFlight(int visitorCount) {
            GameFlight flight = new GameFlight();
            // generated flight 
            var counts = Deps.Universe.Get.MigrationFlow.GenerateAlienRaceCounts(visitorCount,
                Deps.Universe.Get.VisitRaces.Randomized().Take(GameRandom.Default.Range(2, 4)).ToList());
            // Races given zero visitors are dropped. Each remaining race becomes a persona whose
            // min and max both equal its count, so the flight size is fixed.
            flight.Personas = counts
                .Where(it => {
                    return it.Value > 0;
                })
                .Select(it => {
                    GameFlightPersona persona = new GameFlightPersona();
                    persona.MinCount = it.Value;
                    persona.MaxCount = it.Value;
                    persona.Races = new[] { it.Key };
                    return persona;
                })
                .ToArray();
            // Null when every race got zero, so callers must handle a null flight.
            if (flight.Personas.Length == 0)
                return null;
            flight.FlightTime = GameRandom.Default.Range(10, 25);
            // D3 pads the day number to three digits, so DayLeft 6 names the ship "Spherical
            // Charter D-007".
            flight.SpaceShip = string.Format("Spherical Charter D-{0:D3}", Deps.Universe.Get.DayLeft + 1);
            return flight;
        }

        private GameFlight CreateFlight() {
            var flow = Deps.Universe.GetOrDefault?.MigrationFlow;
            var nowCapacity = flow?.NowVisitorCapacity ?? 0;
            var interestVisitorCapacity = flow?.InterestCapacity ?? 0;
            // No flight while current capacity already meets interest capacity, or once today's
            // new visits exceed interest capacity.
            if (interestVisitorCapacity <= nowCapacity)
                return null;
            if (Deps.Universe.Get.Migration.TodayStats.NewVisitCount > interestVisitorCapacity)
                return null;

            var limit = Mathf.RoundToInt(interestVisitorCapacity - nowCapacity);
            // Example: interest 100 and now 40 give a limit of 60, and the dice picks 60, 48, 40,
            // 30, 19 or 15; the casts truncate, so 0.33 × 60 = 19.8 becomes 19.
            limit = new GameDice<int>()
                .Facet(limit, 1)
                .Facet((int)(limit * 0.8f), 2)
                .Facet((int)(limit * 0.67f), 3)
                .Facet((int)(limit * 0.50f), 4)
                .Facet((int)(limit * 0.33f), 2)
                .Facet((int)(limit * 0.25f), 1)
                .Roll();
            // Rolls under 4 are dropped, so a gap of 5 (facets 5, 4, 3, 2, 1, 1) can only yield
            // flights of 5 or 4.
            if (limit < 4)
                return null;
            return CreateFlight(limit);
        }
    }

}
