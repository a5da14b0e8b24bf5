/*
 * Holds the flights scheduled at a set number of gates, plus a version number that rises whenever
 * flights are added to or removed from the list. Tick advances every flight and then drops those
 * that ended up deleted or canceled. The data constructor restores the gate count and the flights,
 * and ToData writes them back out.
 */
using System.Collections.Generic;
using System.Linq;
using App.DB.Data;
using App.DB.Support;

namespace App.Game.Flight
{
    public class GameFlightBoard : ILoadableData<GameFlightBoardData>
    {
        public ulong Version => version;
        public int GateCount => gateCount;

        /// <summary>
        /// A gate counts as taken by a flight that is arrived, flying or departing. For example,
        /// with 3 gates, two flying and one new, the count is 2 &lt; 3, so a gate is free.
        /// </summary>
        public bool IsAvailableAnyGate =>
            flights.Count(flight => flight.State == GameFlightState.ARRIVED || flight.State == GameFlightState.FLYING || flight.State == GameFlightState.DEPARTING) < gateCount;

        public IEnumerable<GameFlight> NewFlights => flights.Where(flight => flight.State == GameFlightState.NEW);
        public IEnumerable<GameFlight> FlyingFlights => flights.Where(flight => flight.State == GameFlightState.FLYING);
        public IReadOnlyList<GameFlight> AllFlights => flights;
        public IEnumerable<GameFlight> ArrivedFlights => flights.Where(flight => flight.State == GameFlightState.ARRIVED);
        
        /// <summary>
        /// Gives the same result as NewFlights.Count(), using a plain loop.
        /// </summary>
        public int NewFlightCount
        {
            get
            {
                var count = 0;
                foreach (var flight in flights)
                    if (flight.State == GameFlightState.NEW)
                        count++;
                return count;
            }
        }

        private readonly List<GameFlight> flights = new List<GameFlight>();

        private int gateCount = 3;
        /// <summary>
        /// Rises only when the list itself changes. A flight changing state inside the list does
        /// not move it.
        /// </summary>
        private ulong version = 1;

        public GameFlightBoard()
        {
        }

        /// <summary>
        /// With null data, the gate count stays at its default of 3 and the board has no flights. A
        /// null Flights array also leaves the list empty.
        /// </summary>
        public GameFlightBoard(GameFlightBoardData data)
        {
            if (data != null)
            {
                gateCount = data.GateCount;
                if (data.Flights != null)
                    foreach (var flightData in data.Flights)
                        flights.Add(new GameFlight(flightData));
            }
        }

        /// <summary>
        /// A flight the list already contains is ignored and does not bump the version.
        /// </summary>
        public void AddFlight(GameFlight flight)
        {
            if (!flights.Contains(flight))
            {
                flights.Add(flight);
                version++;
            }
        }

        public void SkipAllToday()
        {
            foreach (var flight in flights)
                flight.SkipToday();
        }

        public void CancelAllNew()
        {
            // Only new flights without a RequestRadioSignal are rejected. Every other flight is
            // left as it is.
            foreach (var flight in flights)
                if (flight.State == GameFlightState.NEW && flight.RequestRadioSignal == null)
                    flight.Reject();
        }

        /// <summary>
        /// Each minute counts as one tick.
        /// </summary>
        public void Sleep(int diffInMinutes) => Tick(diffInMinutes);

        public void Tick(int times = 1)
        {
            foreach (var flight in flights) flight.Tick(times);
            // This runs after ticking, so flights that became deleted or canceled during this tick
            // are removed at once. The version rises by one no matter how many are removed.
            if (flights.RemoveAll(flight => flight.State == GameFlightState.DELETED || flight.State == GameFlightState.CANCELED) > 0) version++;
        }

        public GameFlightBoardData ToData() => new GameFlightBoardData
        {
            GateCount = gateCount,
            Flights = flights.Select(flight => flight.ToData()).ToArray()
        };
    }
}
