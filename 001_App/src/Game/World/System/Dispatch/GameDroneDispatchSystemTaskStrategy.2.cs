/*
 * How drone tasks are chosen: by priority, by distance, or by either.
 */
namespace App.Game.World.System.Dispatch
{
    public enum GameDroneDispatchSystemTaskStrategy
    {
        PRIORITY,
        DISTANCE,
        PRIORITY_OR_DISTANCE
    }
}
