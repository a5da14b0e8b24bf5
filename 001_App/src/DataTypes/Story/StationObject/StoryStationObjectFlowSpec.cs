using System;
using UnityEngine;

namespace App.DataTypes.Story.StationObject {
    /// <summary>
    /// Resource flow spec for story station object
    /// </summary>
    [Serializable]
    public class StoryStationObjectFlowSpec {
        [SerializeField] bool enabled;
        /// <summary>
        /// Only read when enabled is set.
        /// </summary>
        [SerializeField] int size;

        public bool Enabled => enabled;

        public int Size => size;
    }
}
