/*
 * Asks the storyteller whether the named incident has spawned, or whether AfterDays have passed
 * since it did.
 */
using System;
using App.Game.Incident;
using Common.DI;

namespace App.Game.Context {
    [Serializable]
    public class GameContextIncident : IGameContextCondition {
        public string Name;
        public int AfterDays;

        public bool IsTrue(object source = null) {
            if (!Deps.Storyteller.Exists) {
                return false;
            }

            GameStoryteller it = Deps.Storyteller.Get;
            // Zero or negative AfterDays falls back to the plain spawned check.
            if (AfterDays > 0) {
                return it.IsAfterDaysOfIncident(Name, AfterDays);
            }

            return it.HasIncidentSpawnedBy(Name);
        }
    }
}
