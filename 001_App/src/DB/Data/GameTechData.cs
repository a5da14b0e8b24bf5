/*
 * Serializable research progress of one tech spec: unlocked and researching flags, points gathered
 * so far, and the date research finished.
 */
using System;
using App.DataTypes.Tech;
using App.Game;

namespace App.DB.Data {

    [Serializable]
    public class GameTechData {
        public TechSpec Spec;
        public bool Unlocked;
        public bool Researching;
        public int ResearchingPoints;
        /// <summary>
        /// GameDate.Empty while not researched.
        /// </summary>
        public GameDate ResearchedAt;
    }
}
