using System;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Trait;
using Common.Types;
using UnityEngine;

namespace App.DataTypes.Tech
{
    /// <summary>
    /// One node of the tech tree: what researching it unlocks and what it costs. Flight spawners
    /// are named by their content id, since they are loaded as content and not as assets.
    /// </summary>
    [CreateAssetMenu(fileName = "Tech", menuName = "Story/Tech", order = 30)]
    public class TechSpec : ScriptableObject
    {
        [SerializeField] private string title;
        [SerializeField, TextArea] private string description;
        [SerializeField] private Sprite icon;
        [SerializeField] private bool hidden;
        [SerializeField] private bool unlocked;
        /// <summary>
        /// How strongly the chief scientist advises this tech among the researchable ones.
        /// </summary>
        [SerializeField] private float importance;
        [SerializeField] private TechSpec[] children = Array.Empty<TechSpec>();

        [Space]
        [SerializeField] private StoryResource costMainResource;
        [SerializeField] private StoryResource costSecondResource;
        /// <summary>
        /// Base of the research complexity, before the unlocks add theirs.
        /// </summary>
        [SerializeField] private float complexityFactor = 1f;

        [Space]
        [SerializeField] private AlienRace[] unlockRaces = Array.Empty<AlienRace>();
        [SerializeField] private StoryDocument[] unlockDocuments = Array.Empty<StoryDocument>();
        [SerializeField] private StoryElement[] unlockElements = Array.Empty<StoryElement>();
        [SerializeField] private StoryStationBlock[] unlockBlocks = Array.Empty<StoryStationBlock>();
        [SerializeField] private StoryStationObject[] unlockObjects = Array.Empty<StoryStationObject>();
        [SerializeField] private string[] unlockFlightSpawners = Array.Empty<string>();
        /// <summary>
        /// When set, unlocking delivers no samples of the unlocked objects and no new inventory.
        /// </summary>
        [SerializeField] private bool unlockExtraDisabled;
        [SerializeField] private StoryStationObject[] newInventoryObjects = Array.Empty<StoryStationObject>();
        [SerializeField] private PersonaTrait[] newProtagonistTraits = Array.Empty<PersonaTrait>();

        /// <summary>
        /// Researching raises this element to Value, unless it is already higher.
        /// </summary>
        [Space]
        [SerializeField] private StoryElement valueElement;
        [SerializeField] private int value;

        [Space]
        [SerializeField] private Sprite modifierIcon;
        [SerializeField] private int modifierAmount;

        /// <summary>
        /// An empty title falls back to the asset name.
        /// </summary>
        public string Title => L18N.T(string.IsNullOrEmpty(title) ? name : title);
        public string Description => string.IsNullOrEmpty(description) ? "" : L18N.T(description);
        public Sprite Icon => icon;
        public bool Hidden => hidden;
        public bool Unlocked => unlocked;
        public float Importance => importance;
        public TechSpec[] Children => children ?? Array.Empty<TechSpec>();

        public StoryResource CostMainResource => costMainResource;
        public StoryResource CostSecondResource => costSecondResource;
        public float ComplexityFactor => complexityFactor;

        public AlienRace[] UnlockRaces => unlockRaces ?? Array.Empty<AlienRace>();
        public StoryDocument[] UnlockDocuments => unlockDocuments ?? Array.Empty<StoryDocument>();
        public StoryElement[] UnlockElements => unlockElements ?? Array.Empty<StoryElement>();
        public StoryStationBlock[] UnlockBlocks => unlockBlocks ?? Array.Empty<StoryStationBlock>();
        public StoryStationObject[] UnlockObjects => unlockObjects ?? Array.Empty<StoryStationObject>();
        public string[] UnlockFlightSpawners => unlockFlightSpawners ?? Array.Empty<string>();
        public bool UnlockExtraDisabled => unlockExtraDisabled;
        public StoryStationObject[] NewInventoryObjects => newInventoryObjects;
        public PersonaTrait[] NewProtagonistTraits => newProtagonistTraits ?? Array.Empty<PersonaTrait>();

        public StoryElement ValueElement => valueElement;
        public int Value => value;

        /// <summary>
        /// The node shows ModifierIcon ModifierAmount times.
        /// </summary>
        public Sprite ModifierIcon => modifierIcon;
        public int ModifierAmount => modifierAmount;

        public string GetNodeText() => Title;

        public string GetNodeExtraText() => Description;

        public Sprite GetNodeImage() => icon;
    }
}
