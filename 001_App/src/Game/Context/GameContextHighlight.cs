/*
 * Checks the highlight director: with a Name, whether that highlight is present; without one,
 * whether everything is cleared.
 */
using System;
using Common.View;

namespace App.Game.Context {
    [Serializable]
    public class GameContextHighlight : IGameContextCondition {
        public string Name;
        public bool Empty;

        public bool IsTrue(object source = null) {
            var instance = Deps.HighlightDirector.GetOrDefault;
            if (instance == null) {
                return false;
            }

            if (!string.IsNullOrEmpty(Name)) {
                // If Empty is true the named highlight must be absent; if it is false the
                // highlight must be present.
                return Empty == !instance.HasHighlight(Name);
            }

            return Empty == instance.IsCleared;
        }
    }
}
