/*
 * Counters for cabin inspections, decisions and compare outcomes of three kinds.
 */
namespace App.Game
{
    public enum GameStatCounter
    {
        CABIN_INSPECTED,
        CABIN_ACCEPTED,
        CABIN_REJECTED,
        CABIN_CATCH_COMPARE_INVALID,
        CABIN_CATCH_COMPARE_FAILED,
        CABIN_CATCH_COMPARE_SUCCESS
    }
}
