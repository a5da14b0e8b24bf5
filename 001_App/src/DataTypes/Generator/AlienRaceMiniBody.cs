using UnityEngine;

namespace App.DataTypes.Generator
{
    /// <summary>
    /// The body art of a race's small persona on the space station map, handed to the race's
    /// mini persona view when a persona is spawned.
    /// </summary>
    [CreateAssetMenu(fileName = "Mini Body", menuName = "Alien Race/Mini Body", order = 41)]
    public class AlienRaceMiniBody : ScriptableObject
    {
    }
}
