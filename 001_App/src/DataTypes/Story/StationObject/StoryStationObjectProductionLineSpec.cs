using System;
using App.BehaviourX;

namespace App.DataTypes.Story.StationObject {
    /// <summary>
    /// Production line spec for production stations
    /// </summary>
    [Serializable]
    public class StoryStationObjectProductionLineSpec {
        /// <summary>
        /// Resource consumed by the line, turned into destination.
        /// </summary>
        public GameResource source;
        public GameResource destination;
    }
}
