/*
 * Radar cycle status: searching, searched, done or paused.
 */
namespace App.Game.Radar
{
    public enum GameRadarCycleStatus
    {
        SEARCHING,
        SEARCHED,
        DONE,
        PAUSED
    }
}
