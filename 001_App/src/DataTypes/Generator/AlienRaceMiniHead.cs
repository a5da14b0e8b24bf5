using UnityEngine;

namespace App.DataTypes.Generator
{
    /// <summary>
    /// The head art of a race's small persona on the space station map, handed to the race's
    /// mini persona view when a persona is spawned.
    /// </summary>
    [CreateAssetMenu(fileName = "Mini Head", menuName = "Alien Race/Mini Head", order = 40)]
    public class AlienRaceMiniHead : ScriptableObject
    {
    }
}
