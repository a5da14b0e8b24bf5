/*
 * Predicate that tells an A* station search whether a room can be reached from another room.
 */
namespace App.Game
{
    public delegate bool StationBlockAStarSearchAccessibleFunc(GameSpaceStation.StationBlockInfo room, GameSpaceStation.StationBlockInfo fromRoom);
}
