/*
 * Base asset type for station object behaviours: subclasses implement Tick to act on one station
 * object and ToRichText to describe themselves, optionally for a given object.
 */
using static App.Game.GameSpaceStation;
using Common.UX;
using UnityEngine;

namespace App.DataTypes.Story.StationObject.Behaviour {
    /// <summary>
    /// The abstract background behaviour
    /// </summary>
    public abstract class AbstractStoryStationObjectBehaviour : ScriptableObject {
        public abstract void Tick(StationObjectInfo objectInfo);

        public abstract string ToRichText(StationObjectInfo context = null);
    }
}
