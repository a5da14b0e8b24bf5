using System;
using System.Collections.Generic;
using System.Linq;
using App.Game.Flight;

namespace App.View.FlightBoard
{
    public partial class FlightBoardView
    {
        /// <summary>
        /// The board's flights in the states onlyStates lists, all of them when it lists none;
        /// none without a universe.
        /// </summary>
        private IEnumerable<GameFlight> GetFlights()
        {
            if (!universe.Try(out var instance)) return Array.Empty<GameFlight>();
            var flights = instance.FlightBoard.AllFlights;
            return onlyStates == null || onlyStates.Length == 0
                ? flights.ToArray()
                : flights.Where(flight => Array.IndexOf(onlyStates, flight.State) >= 0).ToArray();
        }
    }
}
