/*
 * Implemented by objects that report which StoryResource they concern.
 */
namespace App.DataTypes.Story
{
    public interface IResourceTyped
    {
        StoryResource GetResourceType();
    }
}
