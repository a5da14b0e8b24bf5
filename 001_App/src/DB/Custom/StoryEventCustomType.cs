/*
 * Supplies AbstractScriptableCustomType with a lookup resolving a stored string to a StoryEvent
 * via Universe.GetEvent.
 */
using App.DataTypes.Story;
using App.DB.Support;

namespace App.DB.Custom
{
    public class StoryEventCustomType : AbstractScriptableCustomType<StoryEvent>
    {
        protected override StoryEvent FindScriptableObject(string value) => Universe.GetEvent(value);
    }
}
