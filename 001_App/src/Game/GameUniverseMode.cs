/*
 * Universe modes; NONE is zero, followed by free, checking and home.
 */
namespace App.Game
{
    public enum GameUniverseMode
    {
        NONE,
        FREE,
        CHECKING,
        HOME,
    }
}
