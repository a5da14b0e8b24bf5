/*
 * Task lifecycle: new, started, then done or canceled.
 */
namespace App.Game.Task
{
    public enum GameTaskState
    {
        NEW,
        STARTED,
        DONE,
        CANCELED
    }
}
