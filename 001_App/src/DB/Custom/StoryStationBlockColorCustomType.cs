/*
 * Supplies AbstractScriptableCustomType with a lookup resolving a stored string to a
 * StoryStationBlockColor via Universe.GetStationBlockColor.
 */
using App.DataTypes.Story;
using App.DB.Support;

namespace App.DB.Custom
{
    public class StoryStationBlockColorCustomType : AbstractScriptableCustomType<StoryStationBlockColor>
    {
        protected override StoryStationBlockColor FindScriptableObject(string value) => Universe.GetStationBlockColor(value);
    }
}
