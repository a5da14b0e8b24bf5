/*
 * Supplies AbstractScriptableCustomType with a lookup resolving a stored string to a StoryPlanet
 * via Universe.GetPlanet.
 */
using App.DataTypes.Story;
using App.DB.Support;

namespace App.DB.Custom
{
    public class StoryPlanetCustomType : AbstractScriptableCustomType<StoryPlanet>
    {
        protected override StoryPlanet FindScriptableObject(string value) => Universe.GetPlanet(value);
    }
}
