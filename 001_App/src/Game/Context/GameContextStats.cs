/*
 * Reads a named stat counter from the universe and compares it with Count using Compare.
 */
using System;
using Common.DI;

namespace App.Game.Context {
    [Serializable]
    public class GameContextStats : IGameContextCondition {
        public GameContextCompareKind Compare;
        public GameStatCounter? Counter;
        public int Count;

        public bool IsTrue(object source = null) {
            if (!Deps.Universe.Exists) {
                return false;
            }

            // An unset Counter makes the check false rather than matching anything.
            if (Counter == null) {
                return false;
            }

            var value = Deps.Universe.Apply(new DependencyExistsApplyHandle<int, GameUniverse>(it => it.Stats.GetCounter(Counter.Value)), 0);

            return GameContextCompareKinds.IsTrueForInteger(Compare, value, Count);
        }
    }
}
