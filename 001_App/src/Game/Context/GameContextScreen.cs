/*
 * Checks the navigator of the current scene: the name of the screen it is showing and its busy
 * state. Without a navigator the check is always false.
 */
using System;
using App.Systems;
using Common;

namespace App.Game.Context {
    [Serializable]
    public class GameContextScreen : IGameContextCondition {
        public string Name;
        public bool? Busy;

        public bool IsTrue(object source = null) {
            if (!SingletonPerScene<Navigator>.Exists) {
                return false;
            }

            if (Name != null) {
                var screen = SingletonPerScene<Navigator>.Current.CurrentScreen;
                if (screen == null) {
                    return false;
                }

                // Only the configured Name is trimmed, and the comparison is case-sensitive, so "
                // Main " matches a screen named "Main".
                if (!string.Equals(Name.Trim(), screen.Name)) {
                    return false;
                }
            }

            if (Busy != null) {
                var it = SingletonPerScene<Navigator>.Current;

                if (it.IsBusy != Busy) {
                    return false;
                }
            }

            return true;
        }
    }
}
