/*
 * Data for story quests: a StoryQuest asset with texts, awards, quotes and options, holding a
 * serialized list of StoryQuestVisitRequest entries that each describe requested visits. Every
 * property has a getter and setter over its field, so code can build or adjust quests at runtime
 * as well as in the editor. Changes made through the setters alter the loaded asset object.
 * Getters hand out the stored lists and objects themselves.
 */
using System;
using System.Collections.Generic;
using App.BehaviourX;
using App.DataTypes.Trait;
using UnityEngine;

namespace App.DataTypes.Story {
    /// <summary>
    /// Plain serializable class stored inline in StoryQuest.visitRequests rather than as an asset
    /// of its own.
    /// </summary>
    [Serializable]
    public class StoryQuestVisitRequest {
        [SerializeField] private string visitScript;
        
        /// <summary>
        /// Field initializers create the trait list and both awards. A request built with new in
        /// code therefore starts with an empty trait list and fresh GameResources instead of null.
        /// </summary>
        [SerializeField] private List<PersonaTrait> customTraits = new List<PersonaTrait>();
        [SerializeField] private bool required = false;
        /// <summary>
        /// Each Vector2Int pair here has a matching flag below (invalidFactorEnabled,
        /// hiddenInvalidFactorEnabled, nonInvalidFactorEnabled), all defaulting to false. The pairs
        /// keep their defaults even while their flag is off.
        /// </summary>
        [SerializeField] private Vector2Int invalidFactor = new Vector2Int(40, 60);
        [SerializeField] private Vector2Int hiddenInvalidFactor = new Vector2Int(15, 30);
        [SerializeField] private bool withoutChecking = false;
        [SerializeField] private Vector2Int nonInvalidFactor = new Vector2Int(10, 30);
        [SerializeField] private GameResources minAward = new GameResources();
        [SerializeField] private GameResources maxAward = new GameResources();
        [SerializeField] private int count = 1;
        [SerializeField] [Space] private StoryCharacter character = null;
        [SerializeField] private AlienRace race;
        [SerializeField] private bool invalidFactorEnabled = false;
        [SerializeField] private bool hiddenInvalidFactorEnabled = false;
        [SerializeField] private bool nonInvalidFactorEnabled = false;

        /// <summary>
        /// Unlike the list and awards, quotes starts as null. Readers of Quotes must allow for null
        /// on requests created in code.
        /// </summary>
        [SerializeField] private string[] quotes = null;

        /// <summary>
        /// This auto-property has no SerializeField, so Unity never stores it. It is null until
        /// code assigns it.
        /// </summary>
        public string Code { get; set; }

        public bool Required {
            get => required;
            set => required = value;
        }

        public int Count {
            get => count;
            set => count = value;
        }

        public StoryCharacter Character {
            get => character;
            set => character = value;
        }

        public AlienRace Race {
            get => race;
            set => race = value;
        }

        public List<PersonaTrait> CustomTraits {
            get => customTraits;
            set => customTraits = value;
        }

        public bool InvalidFactorEnabled {
            get => invalidFactorEnabled;
            set => invalidFactorEnabled = value;
        }

        public Vector2Int InvalidFactor {
            get => invalidFactor;
            set => invalidFactor = value;
        }

        public bool HiddenInvalidFactorEnabled {
            get => hiddenInvalidFactorEnabled;
            set => hiddenInvalidFactorEnabled = value;
        }

        public Vector2Int HiddenInvalidFactor {
            get => hiddenInvalidFactor;
            set => hiddenInvalidFactor = value;
        }

        public bool NonInvalidFactorEnabled {
            get => nonInvalidFactorEnabled;
            set => nonInvalidFactorEnabled = value;
        }

        public Vector2Int NonInvalidFactor {
            get => nonInvalidFactor;
            set => nonInvalidFactor = value;
        }

        public bool WithoutChecking {
            get => withoutChecking;
            set => withoutChecking = value;
        }

        public GameResources MinAward {
            get => minAward;
            set => minAward = value;
        }

        public GameResources MaxAward {
            get => maxAward;
            set => maxAward = value;
        }

        public string[] Quotes {
            get => quotes;
            set => quotes = value;
        }

        public string VisitScript {
            get => visitScript;
            set => visitScript = value;
        }
    }

    [CreateAssetMenu(fileName = "Quest", menuName = "Story/Quest", order = 11)]
    public class StoryQuest : ScriptableObject {
        [SerializeField] private string title;
        [SerializeField] [TextArea] private string description;
        [SerializeField] private bool required = false;
        [SerializeField] private int duration = 1;
        /// <summary>
        /// As in StoryQuestVisitRequest, the awards, quotes and request list start non-null.
        /// requestQuotes uses Array.Empty, which is a single shared empty array.
        /// </summary>
        [SerializeField] private GameResources minRequestAward = new GameResources();
        [SerializeField] private GameResources maxRequestAward = new GameResources();
        [SerializeField] private string[] requestQuotes = Array.Empty<string>();
        [SerializeField] private int maxAcceptedVisit = -1;
        [SerializeField] private int availableLifetime = 0;
        /// <summary>
        /// The list keeps the order set in the editor. shuffleVisitRequests is only stored here,
        /// and this class does no shuffling itself.
        /// </summary>
        [SerializeField] private List<StoryQuestVisitRequest> visitRequests = new List<StoryQuestVisitRequest>();
        [SerializeField] private bool shuffleVisitRequests = false;
        [SerializeField] private bool viewBusArriveScene = false;
        [SerializeField] private bool viewInsideStationScene = false;

        /// <summary>
        /// Title and Description return the raw stored text, with no L18N.T call of the kind
        /// StoryPlanet makes.
        /// </summary>
        public string Title {
            get => title;
            set => title = value;
        }

        public string Description {
            get => description;
            set => description = value;
        }

        public int AvailableLifetime {
            get => availableLifetime;
            set => availableLifetime = value;
        }

        public int MaxAcceptedVisit {
            get => maxAcceptedVisit;
            set => maxAcceptedVisit = value;
        }

        /// <summary>
        /// Setting VisitRequests replaces the list object, so anyone holding the previous list
        /// keeps the old one.
        /// </summary>
        public List<StoryQuestVisitRequest> VisitRequests {
            get => visitRequests;
            set => visitRequests = value;
        }

        public bool Required {
            get => required;
            set => required = value;
        }

        public int Duration {
            get => duration;
            set => duration = value;
        }

        public GameResources MinRequestAward {
            get => minRequestAward;
            set => minRequestAward = value;
        }

        public GameResources MaxRequestAward {
            get => maxRequestAward;
            set => maxRequestAward = value;
        }

        public string[] RequestQuotes {
            get => requestQuotes;
            set => requestQuotes = value;
        }

        public bool ShuffleVisitRequests {
            get => shuffleVisitRequests;
            set => shuffleVisitRequests = value;
        }

        public bool ViewBusArriveScene { 
            get => viewBusArriveScene; 
            set => viewBusArriveScene = value; 
        }

        public bool ViewInsideStationScene { 
            get => viewInsideStationScene; 
            set => viewInsideStationScene = value; 
        }
    }
}
