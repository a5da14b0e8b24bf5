/*
 * Supplies AbstractScriptableCustomType with a lookup resolving a stored string to a StoryElement
 * via the static StoryElement.Get.
 */
using App.DataTypes.Story;
using App.DB.Support;

namespace App.DB.Custom
{
    public class StoryElementCustomType : AbstractScriptableCustomType<StoryElement>
    {
        protected override StoryElement FindScriptableObject(string value) => StoryElement.Get(value);
    }
}
