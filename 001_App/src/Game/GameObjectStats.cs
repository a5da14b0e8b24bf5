/*
 * Keeps four resource tallies for a game object. Earned is the net sum of everything earned or
 * spent. Income holds the positive parts and outcome the negative parts, each optionally limited
 * to the types in useOnlyTypes. Produced holds what was produced. Spend is Earn of the inverted
 * amount. An instance can start empty, be loaded from saved data, or be built by merging other
 * stats, and ToData hands the tallies back for saving.
 */
using App.BehaviourX;
using App.DB.Data;
using App.DB.Support;

namespace App.Game
{
    public class GameObjectStats : ILoadableData<GameObjectStatsData>
    {
        readonly GameResources earned;
        readonly GameResources income;
        readonly GameResources outcome;
        readonly GameResources produced;

        public GameResources Earned
        {
            get => earned;
        }

        public GameResources Produced
        {
            get => produced;
        }

        public GameResources Income
        {
            get => income;
        }

        public GameResources Outcome
        {
            get => outcome;
        }

        public GameObjectStats()
        {
            earned = new GameResources() { AutoFix = false };
            produced = new GameResources() { AutoFix = false };
            income = new GameResources() { AutoFix = false };
            outcome = new GameResources() { AutoFix = false };
        }

        /// <summary>
        /// Each other stat's net earned is passed through Earn, so income and outcome are rebuilt
        /// by sign: an other with earned wood +5 and stone -3 adds income wood 5 and outcome stone
        /// -3, whatever its own income and outcome held.
        /// </summary>
        public GameObjectStats(System.Collections.Generic.IEnumerable<GameObjectStats> otherStats) : this()
        {
            foreach (var other in otherStats)
            {
                Earn(other.earned);
                Produce(other.produced);
            }
        }

        public GameObjectStats(GameObjectStatsData data)
        {
            // Null data gives the same empty tallies as the default constructor.
            if (data == null)
            {
                earned = new GameResources() { AutoFix = false };
                produced = new GameResources() { AutoFix = false };
                income = new GameResources() { AutoFix = false };
                outcome = new GameResources() { AutoFix = false };
            }
            else
            {
                earned = new GameResources(data.Earned) { AutoFix = false };
                produced = new GameResources(data.Produced) { AutoFix = false };
                income = new GameResources(data.Income) { AutoFix = false };
                outcome = new GameResources(data.Outcome) { AutoFix = false };
            }
        }

        public void Spend(GameResources what, GameResources useOnlyTypes)
        {
            // Spending 10 energy becomes Earn of -10 energy, which lowers earned by 10 and adds
            // -10 to outcome.
            Earn(what.Inverted(), useOnlyTypes);
        }

        public void Earn(GameResources resources, GameResources useOnlyTypes = null)
        {
            // Earned always takes the full amount; useOnlyTypes filters only the income and
            // outcome split below.
            earned.Inc(resources);

            foreach (var res in resources)
            {
                if (useOnlyTypes == null || useOnlyTypes.Has(res.Type))
                {
                    if (res.Value > 0)
                    {
                        income.Inc(res.Type, res.Value);
                    }
                    else if (res.Value < 0)
                    {
                        // Outcome accumulates negative values, and zero amounts go to neither
                        // side.
                        outcome.Inc(res.Type, res.Value);
                    }
                }
            }
        }

        public void Produce(GameResources resources, GameResources useOnlyTypes = null)
        {
            // The type filter is passed on to Inc rather than applied here.
            produced.Inc(resources, useOnlyTypes: useOnlyTypes);
        }

        public void Reset()
        {
            earned.Clear();
            income.Clear();
            outcome.Clear();
            produced.Clear();
        }

        public GameObjectStatsData ToData()
        {
            return new GameObjectStatsData() { Earned = earned, Produced = produced, Income = income, Outcome = outcome };
        }
    }
}
