/*
 * Startup modes for saving: unknown, new game, load game, debug load.
 */
namespace App.DB.Support
{
    public enum SaveManagerLaunchMode
    {
        UNKNOWN,
        NEW_GAME,
        LOAD_GAME,
        LOAD_DEBUG,
    }
}
