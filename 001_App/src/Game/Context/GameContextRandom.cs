/*
 * Passes unconditionally when no probability is set; otherwise GameRandom.Default decides each
 * call.
 */
using System;
using Common;

namespace App.Game.Context {
    [Serializable]
    public class GameContextRandom : IGameContextCondition {
        public float? Probability;

        public bool IsTrue(object source = null) {
            if (Probability != null && !GameRandom.Default.IsTrue(Probability.Value)) {
                return false;
            }

            return true;
        }
    }
}
