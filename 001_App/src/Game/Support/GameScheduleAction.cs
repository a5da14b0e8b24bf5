/*
 * Pairs a callback with a game date and runs it at most once. TryInvoke runs it when the stored
 * date is before the given time. Invoke runs it at once, and a flag stops any later run.
 */
using System;
using App.Game;
using UnityEngine;

namespace Game.Support {
    public class GameScheduleAction {
        /// <summary>
        /// Sets the shared id counter back to zero at subsystem registration, so ids start again
        /// from 0 on each play session.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ReloadDomain() {
            lastId = 0;
        }

        static long lastId;
        private long id;
        private GameDate fireAt;
        private Action action;
        private bool fired;

        public GameScheduleAction(GameDate fireAt, Action action) {
            this.id = lastId++;
            this.fireAt = fireAt;
            this.action = action;
        }

        public bool TryInvoke(GameDate now) {
            // This returns true whenever the date has passed, even if the action already ran
            // earlier.
            if (this.fireAt.IsBefore(now)) {
                Invoke();
                return true;
            }

            return false;
        }

        public void Invoke() {
            if (!this.fired) {
                this.fired = true;
                this.action?.Invoke();
            }
        }
    }
}
