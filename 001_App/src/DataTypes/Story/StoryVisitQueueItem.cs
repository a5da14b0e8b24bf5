using System;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using UnityEngine;

namespace DataTypes.Story
{
    /// <summary>
    /// One line of a visit queue: a story character, a race, or a random race from a list, with
    /// how many visitors come, when they appear in the day and how flawed their documents are.
    /// </summary>
    [Serializable]
    public class StoryVisitQueueItem
    {
        /// <summary>
        /// RACE is the default: the item's race, or a random visit race when none is set.
        /// </summary>
        public enum ItemKind
        {
            RACE,
            CHARACTER,
            RANDOM_RACE,
        }

        /// <summary>
        /// ANY visitors are shuffled into the day; FIRST and LAST ones open or close it.
        /// </summary>
        public enum ItemWhenAppearance
        {
            ANY,
            FIRST,
            LAST,
        }

        [SerializeField] private ItemKind kind;
        [SerializeField] private StoryCharacter character;
        [SerializeField] private AlienRace race;
        [SerializeField] private AlienRace[] races = Array.Empty<AlienRace>();
        [SerializeField] private int count = 1;
        [SerializeField] private bool randomCount;
        [SerializeField] private int countMin;
        [SerializeField] private ItemWhenAppearance whenAppearance;
        [SerializeField] private string visitScript;
        [SerializeField] private PersonaRequestInvalidLevel invalidLevel;

        public StoryVisitQueueItem()
        {
        }

        public StoryVisitQueueItem(AlienRace race, int count = 1)
        {
            kind = ItemKind.RACE;
            this.race = race;
            this.count = count;
        }

        /// <summary>
        /// A character comes once, as its own race.
        /// </summary>
        public StoryVisitQueueItem(StoryCharacter character)
        {
            kind = ItemKind.CHARACTER;
            this.character = character;
            count = 1;
        }

        public ItemKind Kind => kind;
        public StoryCharacter Character => character;
        public AlienRace Race => race;

        /// <summary>
        /// The races a RANDOM_RACE item picks from, one per visitor; empty means all visit races.
        /// </summary>
        public AlienRace[] Races => races ?? Array.Empty<AlienRace>();

        /// <summary>
        /// The number of visitors, or the upper bound when RandomCount is set.
        /// </summary>
        public int Count => count;

        /// <summary>
        /// With RandomCount the number of visitors is drawn from CountMin to Count, both included.
        /// </summary>
        public bool RandomCount => randomCount;
        public int CountMin => countMin;

        public ItemWhenAppearance WhenAppearance => whenAppearance;
        public string VisitScript => visitScript;

        public PersonaRequestInvalidLevel InvalidLevel
        {
            get => invalidLevel;
            set => invalidLevel = value;
        }
    }
}
