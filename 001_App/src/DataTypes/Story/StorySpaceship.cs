using UnityEngine;

namespace App.DataTypes.Story
{
    /// <summary>
    /// A kind of spaceship visitors arrive in; its class is shown in documents and leads the
    /// generated ship names.
    /// </summary>
    [CreateAssetMenu(fileName = "Spaceship", menuName = "Story/Spaceship", order = 40)]
    public class StorySpaceship : ScriptableObject
    {
        [SerializeField] private string shipClass;

        /// <summary>
        /// Falls back to the asset name when no class is set.
        /// </summary>
        public string ShipClass => string.IsNullOrEmpty(shipClass) ? name : shipClass;
    }
}
