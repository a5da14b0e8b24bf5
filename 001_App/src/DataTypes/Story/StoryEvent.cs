/*
 * Unity asset describing one story event: editor-filled arrays of elements, documents, races,
 * station blocks and quests that it adds or retires, plus rewards, display texts and a view kind.
 * It holds no logic. Every property returns its serialized field as is, so consumers read the
 * configuration and decide how to apply it.
 */
using App.BehaviourX;
using Common.Types;
using UnityEngine;

namespace App.DataTypes.Story {
    /// <summary>
    /// Adds a Story/Event entry to the asset creation menu, with order 11 giving its sort position
    /// among the other story assets.
    /// </summary>
    [CreateAssetMenu(fileName = "Event", menuName = "Story/Event", order = 11)]
    public class StoryEvent : ScriptableObject {
        [SerializeField] private bool unique = false;
        [SerializeField] private StoryElement[] newElements = null;
        [SerializeField] private StoryElement[] outdatedElements = null;
        [SerializeField] private GuestType[] guestTypes = null;
        [SerializeField] private AlienRace[] forRacesOnly = null;
        [SerializeField] private StoryDocument[] newDocuments = null;
        [SerializeField] private StoryDocument[] outdatedDocuments = null;
        [SerializeField] private AlienRace[] newRaces = null;
        [SerializeField] private AlienRace[] outdatedRaces = null;
        [SerializeField] [Space] private AlienRace[] allowRaces = null;
        [SerializeField] private AlienRace[] disallowRaces = null;

        [SerializeField] private StoryStationBlock[] newStationBlocks = null;
        [SerializeField] private StoryStationBlock[] outdatedStationBlocks = null;

        [SerializeField] private GameResources rewards = null;

        [SerializeField] private StoryQuest[] newQuests = null;

        [SerializeField] private ViewType view;
        [SerializeField] private string shortText;
        [SerializeField] private string detailText;
        [SerializeField] private string instructionText;

        [SerializeField] private StoryEvent[] outdatedEvents;
        
        [SerializeField] private string customEventClass = null;
        
        [SerializeField] private string[] tutorials = null;

        public bool Unique => unique;

        /// <summary>
        /// The array getters hand out the asset's own arrays, not copies. Changing an element
        /// through them changes the loaded asset for everything that holds it.
        /// </summary>
        public StoryElement[] NewElements => newElements;

        public StoryElement[] OutdatedElements => outdatedElements;

        public AlienRace[] ForRacesOnly => forRacesOnly;

        public GuestType[] GuestTypes => guestTypes;

        public StoryDocument[] NewDocuments => newDocuments;

        public StoryDocument[] OutdatedDocuments => outdatedDocuments;

        public AlienRace[] NewRaces => newRaces;

        public AlienRace[] OutdatedRaces => outdatedRaces;

        public AlienRace[] AllowRaces => allowRaces;

        public AlienRace[] DisallowRaces => disallowRaces;

        public ViewType View => view;

        public StoryStationBlock[] NewStationBlocks => newStationBlocks;

        public StoryStationBlock[] OutdatedStationBlocks => outdatedStationBlocks;

        public GameResources Rewards => rewards;

        public string ShortText => shortText;

        public string DetailText => detailText;

        public string InstructionText => instructionText;

        public StoryEvent[] OutdatedEvents => outdatedEvents;

        public string CustomEventClass => customEventClass;

        public string[] Tutorials => tutorials;

        /// <summary>
        /// Unity serializes enum fields by their integer value. Inserting or reordering members
        /// here changes what existing event assets mean, so append new ones at the end.
        /// </summary>
        public enum ViewType {
            INSTRUCTION,
            EMAIL,
            NEWS,
            ALERT,
            HIDDEN
        }

        /// <summary>
        /// The same storage rule applies here: GuestType values, including those in the guestTypes
        /// array, are kept in assets as integers, so keep the existing order.
        /// </summary>
        public enum GuestType {
            LIKE_ROBOT,
            LIKE_BIO,
            ALIEN,
            SOLAR,
            WORKER,
            LIKE_PARADOX,
            VISITER,
            PARASITE,
            MONSTER,
            CAN_BE_TV_HOST
        }
    }
}
