/*
 * Supplies AbstractScriptableCustomType with a lookup resolving a stored string to a TechSpec via
 * Universe.GetTech.
 */
using App.DataTypes.Tech;
using App.DB.Support;

namespace App.DB.Custom
{
    public class StoryTechSpecCustomType : AbstractScriptableCustomType<TechSpec>
    {
        protected override TechSpec FindScriptableObject(string value) => Universe.GetTech(value);
    }
}
