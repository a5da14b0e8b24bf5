/*
 * Scheduling groups for world systems: game and render, each with background or low-priority
 * variants.
 */
namespace App.Game.World
{
    public enum GameWorldSystemKind
    {
        GAME,
        GAME_BACKGROUND,
        GAME_BACKGROUND_LOW_PRIORITY,
        RENDER,
        RENDER_LOW_PRIORITY,
        RENDER_LOW_PRIORITY_BACKGROUND,
    }
}
