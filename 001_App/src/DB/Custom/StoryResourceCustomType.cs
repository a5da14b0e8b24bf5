/*
 * Supplies AbstractScriptableCustomType with a lookup resolving a stored string to a StoryResource
 * via Universe.GetResource.
 */
using App.DataTypes.Story;
using App.DB.Support;

namespace App.DB.Custom
{
    public class StoryResourceCustomType : AbstractScriptableCustomType<StoryResource>
    {
        protected override StoryResource FindScriptableObject(string value) => Universe.GetResource(value);
    }
}
