/*
 * One slot in a block pattern: a grid position and a capacity, which defaults to 2.
 */
using Common.Types;
using UnityEngine;
using UnityEngine.Serialization;

namespace App.DataTypes.Story {
    [System.Serializable]
    public class StoryStationBlockPatternPlace {
        [SerializeField] private Vector2Int position;
        [SerializeField] private int capacity = 2;

        public int Capacity => capacity;

        public Vector2Int Position => position;
    }
}
