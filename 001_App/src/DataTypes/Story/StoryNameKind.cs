/*
 * Name formats: first and last name, or spaceship name.
 */
namespace DataTypes.Story
{
    public enum StoryNameKind
    {
        FIRST_LAST,
        SPACESHIP,
    }
}
