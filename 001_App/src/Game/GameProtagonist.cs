/*
 * Keeps the protagonist's resources, all-time and per-day stats, a speech controller made on first
 * use, and the current visit. Launch seeds the starting resources from the story. Earn and Spend
 * change the resources first, then update both stat sets with the new totals. Sleep clears only
 * the daily stats. ToData and LoadData save and restore this state.
 */
using App.BehaviourX;
using App.DataTypes;
using App.DB.Data;
using App.DB.Support;
using App.Systems;
using Common.DI;

namespace App.Game
{
    public class GameProtagonist :
    ILoadableData<GameProtagonistData>
    {
        private readonly Inject<AlienRaceLanguage> language;
        public GamePersonaVisit Visit { get { return visit; } }

        /// <summary>
        /// The field is readonly, so LoadData clears and refills this same object, and references
        /// taken from Resources stay valid.
        /// </summary>
        readonly GameResources resources = new() { AutoFix = true };
        public GameResources Resources { get { return resources; } }

        GameObjectStats stats = new GameObjectStats();
        GameObjectStats todayStats = new GameObjectStats();

        public GameObjectStats TodayStats { get { return this.todayStats; } }
        public GameObjectStats Stats { get { return this.stats; } }

        /// <summary>
        /// The protagonist's lines show on the right of the dialogue, in the registered language;
        /// made on first use.
        /// </summary>
        public SpeechController Speech => speech ??= new SpeechController(language.Get, true);

        private SpeechController speech;
        private GamePersonaVisit visit;

        /// <summary>
        /// Lets callers write if (protagonist) as a null check.
        /// </summary>
        public static implicit operator bool(GameProtagonist one) => one != null;

        public GameProtagonist()
        {
        }

        public void InjectVisit(GamePersonaVisit visit)
        {
            this.visit = visit;
        }

        public void Launch(GameUniverse gameUniverse)
        {
            // Each starting type is set to zero before the amounts are added, so the result is
            // exact: a type already at 5 with a starting amount of 10 ends at 10, not 15.
            foreach (var result in gameUniverse.Story.Initial.ProtagonistResources)
            {
                this.resources.GetOrCreate(result).Set(0);
            }

            this.resources.Inc(gameUniverse.Story.Initial.ProtagonistResources);
        }

        /// <summary>
        /// Only today's stats are reset; all-time stats and resources are kept.
        /// </summary>
        public void Sleep(int diffInMinutes)
        {
            this.todayStats.Reset();
        }

        public void Earn(GameResources what)
        {
            // The resources change first, so both stat sets get the totals after this change.
            Resources.Inc(what);

            this.todayStats.Earn(what, this.Resources);
            this.stats.Earn(what, this.Resources);
        }

        public void Spend(GameResources what)
        {
            Resources.Dec(what);

            this.todayStats.Spend(what, this.Resources);
            this.stats.Spend(what, this.Resources);
        }

        /// <summary>
        /// ResultParams falls back to default when there is no visit or no result.
        /// </summary>
        public GameProtagonistData ToData() => new()
        {
            Resources = resources,
            ResultParams = this.visit?.Result?.Params ?? default,
            Stats = this.stats?.ToData(),
            TodayStats = this.todayStats?.ToData(),
        };

        public void LoadData(GameProtagonistData data)
        {
            // Both stat sets are rebuilt from the saved data instead of being merged.
            this.stats = new GameObjectStats(data.Stats);
            this.todayStats = new GameObjectStats(data.TodayStats);

            this.resources.Clear();
            this.resources.Inc(data.Resources, false);

            // If no universe is registered, the loaded resource types stay as saved. Otherwise
            // SetOnlyTypes narrows them to the story's initial protagonist types.
            if (Dependency.TryGet(out GameUniverse universe))
            {
                this.resources.SetOnlyTypes(universe.Story.Initial.ProtagonistResources);
            }
        }
    }
}
