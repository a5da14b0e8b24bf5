/*
 * COMMON, REGULAR, STANDARD and MODULE alias SIMPLE (0), CABIN aliases LIFT (2), and CORRIDOR
 * continues at 4 after ROOT (3).
 */
namespace App.DataTypes.Story
{
    public enum StoryStationBlockKind
    {
        SIMPLE,
        GATEWAY,
        LIFT,
        ROOT,
        COMMON = SIMPLE,
        REGULAR = SIMPLE,
        STANDARD = SIMPLE,
        MODULE = SIMPLE,
        CABIN = LIFT,
        CORRIDOR = 4,
        HALL = 5,
        STORAGE = 6
    }
}
