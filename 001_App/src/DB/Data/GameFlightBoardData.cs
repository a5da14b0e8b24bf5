/*
 * Serializable flight board: a gate count and an array of flights.
 */
using System;

namespace App.DB.Data {

    [Serializable]
    public class GameFlightBoardData {
        public int GateCount;
        public GameFlightData[] Flights;
    }
}
