/*
 * Where on the station something is; NONE comes last, not at zero.
 */
namespace App.Game
{
    public enum GameStationPlaceWhere
    {
        HALL,
        BLOCK,
        OBJECT,
        NONE
    }
}
