/*
 * Kinds of story element: programme or feature.
 */
namespace App.DataTypes.Story
{
    public enum StoryElementKind
    {
        PROGRAMME,
        FEATURE,
    }
}
