/*
 * Serializable conditions under which a story object is available: enabled and forbidden flags, an
 * inspection state, allowed races, guest types, persona traits and resources, plus display
 * options, all exposed read-only.
 */
using System;
using App.Game.Context;
using App.BehaviourX;
using App.DataTypes.Trait;
using UnityEngine;

namespace App.DataTypes.Story.StationObject {
    /// <summary>
    /// Availability spec for story object
    /// </summary>
    [Serializable]
    public class StoryStationObjectAvailabilitySpec {
        [SerializeField] private bool enabled;
        [SerializeField] private bool forbidden;
        [SerializeField] InspectionStateKind inspectionState;
        [SerializeField] AlienRace[] races;
        [SerializeField] StoryEvent.GuestType[] guestTypes;
        [SerializeField] PersonaTrait[] personaTraits;
        [SerializeField] GameResources resources;
        [SerializeField] Sprite signIcon;
        [SerializeField] bool notShowingModificator;

        public InspectionStateKind InspectionState => inspectionState;

        public bool Enabled => enabled;

        public bool Forbidden => forbidden;

        public AlienRace[] Races => races;

        public StoryEvent.GuestType[] GuestTypes => guestTypes;

        public PersonaTrait[] PersonaTraits => personaTraits;
        
        public GameResources Resources => resources;

        public Sprite Icon {
            get {
                // With no sign icon assigned, the icon falls back to the first listed race's icon,
                // or null when the race list is empty.
                if (!signIcon) {
                    if (Races.Length == 0) {
                        return null;
                    }

                    return Races[0].Icon;
                }

                return signIcon;
            }
        }

        /// <summary>
        /// Stored inverted, so the serialized default of false means the modificator is shown.
        /// </summary>
        public bool ShowingModificator => !notShowingModificator;

        public enum InspectionStateKind { None, Inspected, NotInspected }
    }
}
