/*
 * Serialized achievement settings: the station blocks, the cinema objects, the additional cinema
 * objects and an amount for those extras, all set in the inspector and exposed read-only.
 */
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using UnityEngine;

namespace App.Game.World.System {
    [global::System.Serializable]
    public class GameAchievementSystemSpaceCinemaAchievement {
        public StoryStationBlock[] Blocks => blocks;
        public StoryStationObject[] CinemaObjects => cinemaObjects;
        public StoryStationObject[] CinemaAdditionalObjects => cinemaAdditionalObjects;
        public int CinemaAdditionalObjectsAmount => cinemaAdditionalObjectsAmount;

        [SerializeField] private StoryStationBlock[] blocks;
        [SerializeField] private StoryStationObject[] cinemaObjects;
        [SerializeField] private StoryStationObject[] cinemaAdditionalObjects;
        /// <summary>
        /// New instances start at 4 unless the inspector sets another value.
        /// </summary>
        [SerializeField] private int cinemaAdditionalObjectsAmount = 4;
    }
}
