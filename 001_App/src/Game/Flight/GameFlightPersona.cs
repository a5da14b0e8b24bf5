/*
 * Describes the passengers of a flight: their races, their traits, and a minimum and maximum
 * count. These are copied to and from the matching data record.
 */
using System;
using System.Linq;
using App.DataTypes;
using App.DataTypes.Trait;
using App.DB.Data;
using App.DB.Support;

namespace App.Game.Flight
{
    [Serializable]
    public class GameFlightPersona : ILoadableData<GameFlightPersonaData>
    {
        /// <summary>
        /// For example, a range of 2 to 4 shows "2 - 4", and 3 to 3 shows just "3".
        /// </summary>
        public string CountFormatted => MinCount == MaxCount ? $"{MinCount}" : $"{MinCount} - {MaxCount}";

        public AlienRace[] Races;
        public PersonaTrait[] Traits = Array.Empty<PersonaTrait>();
        public int MinCount = 1;
        public int MaxCount = 1;

        public GameFlightPersona()
        {
        }

        /// <summary>
        /// The arrays are copied, so later changes to the data do not reach this persona. Data,
        /// Races and Traits must be non-null.
        /// </summary>
        public GameFlightPersona(GameFlightPersonaData data)
        {
            Races = data.Races.ToArray();
            Traits = data.Traits.ToArray();
            MinCount = data.MinCount;
            MaxCount = data.MaxCount;
        }

        /// <summary>
        /// The arrays are copied again, so the returned data shares no array with this persona.
        /// </summary>
        public GameFlightPersonaData ToData() => new GameFlightPersonaData
        {
            Races = Races.ToArray(),
            Traits = Traits.ToArray(),
            MinCount = MinCount,
            MaxCount = MaxCount
        };
    }
}
