/*
 * Serializable work settings for a story station object: a WorkSpec type plus how characters
 * interact with the object during their own sessions and during other sessions.
 */
using System;
using App.DataTypes.Work;
using UnityEngine;

namespace App.DataTypes.Story.StationObject {
    /// <summary>
    /// Work params specification for the story station objects 
    /// </summary>
    [Serializable]
    public class StoryStationObjectWorkSpec {
        [SerializeField] WorkSpec type;
        [Space, SerializeField] StoryStationObject.InteractKindVariant interactKind;
        [SerializeField] bool interactAsInside;
        [SerializeField] StoryStationObject.InteractHeadKindVariant interactHeadKind;
        [SerializeField] StoryStationObject.InteractKindVariant interactOtherSessionKind;
        [SerializeField] StoryStationObject.InteractHeadKindVariant interactOtherSessionHeadKind;
        [SerializeField] bool interactablePlaceIgnored;
        
        /// <summary>
        /// Enabled has no field of its own; it is true exactly when a type is assigned, so clearing
        /// the type turns work off.
        /// </summary>
        public bool Enabled => type != null;
        
        public WorkSpec Type => type;
        public StoryStationObject.InteractKindVariant InteractKind => interactKind;
        public StoryStationObject.InteractHeadKindVariant InteractHeadKind => interactHeadKind;
        public StoryStationObject.InteractKindVariant InteractOtherSessionKind => interactOtherSessionKind;
        public StoryStationObject.InteractHeadKindVariant InteractOtherSessionHeadKind => interactOtherSessionHeadKind;
        public bool InteractablePlaceIgnored => interactablePlaceIgnored;
        public bool InteractAsInside => interactAsInside;
    }
}
