/*
 * Serializable inspector data for generating a station: a root block, a lift block with its story
 * elements, and rows of block presets placed on the left and right sides.
 */
using System;
using System.Collections.Generic;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using UnityEngine;

namespace App.Game
{
    [Serializable]
    public class GameUniverseStationGeneration
    {
        public StoryStationBlock RootBlock;

        [Space]
        public StoryStationBlock LiftBlock;

        public StoryElement LiftBlockElement;
        public StoryElement LevelLengthElement;

        /// <summary>
        /// Each row holds separate left and right preset lists, which can differ in length.
        /// </summary>
        public GameUniverseStationRow[] Rows;
    }

    [Serializable]
    public class GameUniverseStationPreset
    {
        public StoryStationBlock Block;
        public StoryStationObjectInitial[] InitialObjects;
        public int Variant;
    }
    
    [Serializable]
    public class GameUniverseStationRow
    {
        public List<GameUniverseStationPreset> leftSide;
        public List<GameUniverseStationPreset> rightSide;
    }
}
