using System;
using static App.Game.GameSpaceStation;
using Common.Types;
using UnityEngine;

namespace App.DataTypes.Story.StationObject {
    /// <summary>
    /// Specification for objects that initially created with project
    /// It is default object that put into specified point
    /// </summary>
    [Serializable]
    public class StoryStationObjectInitial {
        [SerializeField] StoryStationObject stationObject;
        [SerializeField] HorizontalPositionKind xPositionKind;
        /// <summary>
        /// When set, customPosition is used in place of the horizontal position kind; offset
        /// applies in both cases.
        /// </summary>
        [SerializeField] bool customPositionEnabled;
        [SerializeField] Vector2Int customPosition = Vector2Int.zero;
        [SerializeField] Vector2Int offset = Vector2Int.zero;

        public StoryStationObject StationObject => stationObject;

        public HorizontalPositionKind XPositionKind => xPositionKind;
        
        public bool CustomPositionEnabled => customPositionEnabled;

        public Vector2Int CustomPosition => customPosition;

        public Vector2Int Offset => offset;
    }
}
