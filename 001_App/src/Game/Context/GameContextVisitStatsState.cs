/*
 * Visit states a statistic can filter on, with ALL at zero.
 */
namespace App.Game.Context
{
    public enum GameContextVisitStatsState
    {
        ALL,
        NEW,
        ACCEPTED,
        REJECTED,
        SLEEPING,
        OVER_PATIENCE,
    }
}
