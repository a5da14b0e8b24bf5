/*
 * Strategies for routing dispatch tasks: by priority, distance, or either.
 */
namespace App.Game.World.System.Dispatch {
    public enum GameDroneDispatchSystemTaskStrategy {
        PRIORITY,
        PRIORITY_OR_DISTANCE,
        DISTANCE
    }
}
