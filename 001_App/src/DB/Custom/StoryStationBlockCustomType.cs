/*
 * Supplies AbstractScriptableCustomType with a lookup resolving a stored string to a
 * StoryStationBlock via Universe.GetStationBlock.
 */
using App.DataTypes.Story;
using App.DB.Support;

namespace App.DB.Custom
{
    public class StoryStationBlockCustomType : AbstractScriptableCustomType<StoryStationBlock>
    {
        protected override StoryStationBlock FindScriptableObject(string value) => Universe.GetStationBlock(value);
    }
}
