/*
 * Collects statistics for one game: named counters and a daily history of the protagonist's
 * resources; only the history is read from and written to GameStatsData, so counters start empty.
 */
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DB.Data;
using App.DB.Support;

namespace App.Game {
    public class GameStats : ILoadableData<GameStatsData> {
        public IReadOnlyCollection<GameResources> HistoryProtagonistResources => historyProtagonistResources;

        private readonly LinkedList<GameResources> historyProtagonistResources = new();
        private readonly IDictionary<string, int> counters = new Dictionary<string, int>();

        public GameStats() {
        }

        public GameStats(GameStatsData data) {
            data?.HistoryProtagonistResources?.ForEach(resources => { historyProtagonistResources.AddLast(resources); });
        }

        public int IncCounter(GameStatCounter counter, int times = 1) => IncCounter(counter.ToString(), times);

        /// <summary>
        /// Names are upper-cased, so counters ignore case: IncCounter("kills", 2) called twice
        /// leaves KILLS at 4 and returns 4, and a negative times lowers the count.
        /// </summary>
        public int IncCounter(string name, int times = 1) {
            var key = name.ToUpperInvariant();

            if (!counters.ContainsKey(key)) {
                counters[key] = 0;
            }

            counters[key] += times;

            return counters[key];
        }

        public int GetCounter(GameStatCounter counter) => GetCounter(counter.ToString());

        /// <summary>
        /// Unknown names read as 0.
        /// </summary>
        public int GetCounter(string name) {
            if (counters.TryGetValue(name.ToUpperInvariant(), out var val)) {
                return val;
            }

            return 0;
        }

        /// <summary>
        /// Appends one entry per call, built from the protagonist's current resources.
        /// </summary>
        public void NewDay(GameUniverse universe) => historyProtagonistResources.AddLast(new GameResources(universe.Protagonist.Resources));

        public GameStatsData ToData() => new() {
            HistoryProtagonistResources = historyProtagonistResources.ToList()
        };
    }
}
