/*
 * Supplies AbstractScriptableCustomType with a lookup resolving a stored string to a Story via
 * Universe.GetStory.
 */
using App.DataTypes.Story;
using App.DB.Support;

namespace App.DB.Custom
{
    public class StoryCustomType : AbstractScriptableCustomType<Story>
    {
        protected override Story FindScriptableObject(string value) => Universe.GetStory(value);
    }
}
