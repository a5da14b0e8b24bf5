/*
 * Serializable persona group on a flight: the allowed races and traits, bounded by MinCount and
 * MaxCount.
 */
using System;
using App.DataTypes;
using App.DataTypes.Trait;

namespace App.DB.Data {

    [Serializable]
    public class GameFlightPersonaData {
        public AlienRace[] Races;
        public PersonaTrait[] Traits;
        public int MinCount;
        public int MaxCount;
    }
}
