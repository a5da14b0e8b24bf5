/*
 * Station modes: normal or building.
 */
namespace App.Game
{
    public enum GameSpaceStationState
    {
        NORMAL,
        BUILD,
    }
}
