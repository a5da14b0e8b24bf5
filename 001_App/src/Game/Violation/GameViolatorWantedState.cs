/*
 * Wanted search states with spaced values; NOT_STARTED aliases NEW (0).
 */
namespace App.Game.Violation
{
    public enum GameViolatorWantedState
    {
        NEW = 0,
        IN_PROGRESS = 10,
        NOT_FOUND = 50,
        FOUND = 100,
        NOT_STARTED = NEW
    }
}
