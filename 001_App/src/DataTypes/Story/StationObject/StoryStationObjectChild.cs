using System;
using static App.Game.GameSpaceStation;
using Common.Ext;
using UnityEngine;

namespace App.DataTypes.Story.StationObject {
    /// <summary>
    /// Specification for story object children
    /// Children used to define custom appearances of object and it denotations  
    /// </summary>
    [Serializable]
    public class StoryStationObjectChild {
        /// <summary>
        /// Another station object drawn as part of this one, shifted by offset and drawn in
        /// sortingOrder.
        /// </summary>
        [SerializeField] StoryStationObject stationObject;
        [SerializeField] Vector2 offset;
        [SerializeField] int sortingOrder;

        public StoryStationObject StationObject => stationObject;
        public Vector2 Offset => offset;
        public int SortingOrder => sortingOrder;
    }
}
