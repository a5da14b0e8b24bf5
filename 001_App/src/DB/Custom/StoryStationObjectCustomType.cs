/*
 * Supplies AbstractScriptableCustomType with a lookup resolving a stored string to a
 * StoryStationObject via Universe.GetStationObject.
 */
using App.DataTypes.Story.StationObject;
using App.DB.Support;

namespace App.DB.Custom
{
    public class StoryStationObjectCustomType : AbstractScriptableCustomType<StoryStationObject>
    {
        protected override StoryStationObject FindScriptableObject(string value) => Universe.GetStationObject(value);
    }
}
