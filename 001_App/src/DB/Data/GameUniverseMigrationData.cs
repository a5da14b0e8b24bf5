using System;
using System.Collections.Generic;
using App.DataTypes.Flight;
using App.Game;

namespace App.DB.Data {

    [Serializable]
    public class GameUniverseMigrationData {
        /// <summary>
        /// One entry per day, the first day first.
        /// </summary>
        public List<GameMigrationStats> DailyStats;
        public List<FlightSpawnerSpec> DailyFlights;
    }
}
