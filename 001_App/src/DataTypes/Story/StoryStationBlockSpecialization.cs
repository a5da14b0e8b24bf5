/*
 * Block specializations; NONE is zero and separate from SIMPLE.
 */
namespace App.DataTypes.Story
{
    public enum StoryStationBlockSpecialization
    {
        NONE,
        SIMPLE,
        SERVICE,
        TECHNICAL,
    }
}
