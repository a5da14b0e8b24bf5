/*
 * Counts the flights on the universe's flight board that pass every optional filter, then compares
 * that count with Count using Compare. A null filter field accepts every flight.
 */
using System;
using System.Linq;
using App.Game.Flight;
using App.Game.Inventory;
using Common.DI;
using Common.Unity.Ext;

namespace App.Game.Context {
    [Serializable]
    public class GameContextFlight : IGameContextCondition {
        public GameContextCompareKind Compare;
        public int Count;
        public GameFlightState? State;
        public bool? FirstFlyingDay;
        public string Spawner;
        public bool? Cargo;

        public bool IsTrue(Object source = null) {
            if (!Deps.Universe.Exists) {
                return false;
            }

            var value = Deps.Universe.Get.FlightBoard.AllFlights.Count(flight => {
                if (State != null && State != flight.State) {
                    return false;
                }

                var spawnerName = flight.Spawner == null ? null : flight.Spawner.GetName();
                if (Spawner != null && !string.Equals(Spawner, spawnerName, StringComparison.InvariantCultureIgnoreCase)) {
                    return false;
                }

                var inventory = flight.Inventory;
                var saveCargo = inventory != null && inventory.Count > 0;
                if (Cargo != null && Cargo != saveCargo) {
                    return false;
                }

                // A FlyingDay of 0 or 1 counts as the first flying day.
                var firstFlight = flight.FlyingDay <= 1;
                if (FirstFlyingDay != null && FirstFlyingDay != firstFlight) {
                    return false;
                }

                return true;
            });

            // LE and LE_EQ mean strictly less and less-or-equal. For example, Compare LE with
            // Count 3 and two matching flights gives 2 < 3, which is true. Any other kind falls
            // back to equality.
            return Compare switch {
                GameContextCompareKind.GT => value > Count,
                GameContextCompareKind.GT_EQ => value >= Count,
                GameContextCompareKind.LE => value < Count,
                GameContextCompareKind.LE_EQ => value <= Count,
                _ => value == Count
            };
        }
    }
}
