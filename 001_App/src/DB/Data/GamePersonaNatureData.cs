/*
 * Serializable nature of a persona: its station goals, its traits, and a list that pairs traits
 * with the minutes each has left.
 */
using System;
using System.Collections.Generic;
using App.DataTypes.Trait;
using App.Game.Visit.Goal;

namespace App.DB.Data {

    [Serializable]
    public class GamePersonaNatureData {
        public List<AbstractStationGoal> Goals;
        public List<PersonaTrait> Traits;
        public List<GamePersonaNatureExpiringForTraitData> ExpiringForTraits;
    }
}
