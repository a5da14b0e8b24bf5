/*
 * Whether a session operation adds a trait or removes it.
 */
namespace App.DataTypes.Story.StationObject
{
    public enum StoryStationObjectSessionTraitOperation
    {
        ADD,
        REMOVE,
    }
}
