using App.DataTypes;
using App.DB.Support;

namespace App.DB.Custom
{
    public class AlienRaceCustomType : AbstractScriptableCustomType<AlienRace>
    {
        /// <summary>
        /// Resolves a saved name back to the race asset in the universe.
        /// </summary>
        protected override AlienRace FindScriptableObject(string value) => Universe.GetRace(value);
    }
}
