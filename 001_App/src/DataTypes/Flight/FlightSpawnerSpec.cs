/*
 * Defines a flight spawner asset created from the Flight/Spawner menu. Its inspector-edited
 * settings cover titles, races, traits, passenger ranges, flight and availability timings,
 * spaceship naming choices, cost, weight and signal, and each is exposed through a property. Many
 * settings are integer or string arrays holding alternative values rather than one value. Title
 * and Description return text through L18N.T, while their setters store the raw value. The asset
 * also acts as a link target whose ID is built from its asset name, and it renders a rich-text
 * summary whose layout depends on whether the asset name marks it as a delivery.
 */
using App.BehaviourX;
using Common.GFX;
using Common.Types;
using Common.UX;
using App.DataTypes.Story;
using App.DataTypes.Trait;
using App.Game.Act;
using System;
using System.Linq;
using UnityEngine;
using static UnityEngine.Color;
namespace App.DataTypes.Flight
{
    /// <summary>
    /// One named inventory entry with a count, used in the jagged inventory array below.
    /// </summary>
    [Serializable]
    public class FlightSpawnerInventoryItem
    {
        public string Name;
        public int Count;
    }

    [CreateAssetMenu(fileName = "Flight Spawner", menuName = "Flight/Spawner", order = 0)]
    public class FlightSpawnerSpec : ScriptableObject, ILinkable, IToRichText
    {
        #region inspector
        [SerializeField]
        [Tooltip("When available, author flights will spawn for each available at entire game period. Besides that, user-defined flights will be created at the specified time")]
        private bool[] accepted;
        [SerializeField]
        [Tooltip("Flight title")]
        private string title;
        [SerializeField]
        [Tooltip("Whatever when there bands can be spawn")]
        private SpawnTime spawnTime;
        [SerializeField]
        [TextArea]
        [Tooltip("Wrtitable description")]
        private string description;
        [SerializeField]
        [Tooltip("Some species of aliens")]
        private AlienRace[] useRaces;
        [SerializeField]
        [Tooltip("Useless now")]
        private bool useRacesAlways = false;
        [SerializeField]
        [Tooltip("Some traits of aliens")]
        private PersonaTrait[] useTraits;
        [Tooltip("Actions when accepting")]
        [SerializeField]
        private GameAction acceptAction;
        [Tooltip("Actions when rejecting")]
        [SerializeField]
        private GameAction rejectAction;
        [Tooltip("Signal of this band")]
        [SerializeField]
        private FlightSignalSpawnerSpec signal;
        /// <summary>
        /// Values below 1 make ToRichText show a probability line, with 0.25 rendered as 25.
        /// </summary>
        [Tooltip("<25 percent - 0.25f, 50percent - 0.5f and etc.")]
        [SerializeField]
        private float spawnProbability = 1f;
        /// <summary>
        /// ToRichText reads the min and max of this array, so it must hold at least one value. The
        /// default {1} gives a maximum of 1, so no per-day amount line is shown.
        /// </summary>
        [Tooltip("How many bands may be deliver this type with this config")]
        [SerializeField]
        private int[] spawnAmount = new int[] { 1 };
        /// <summary>
        /// A jagged array of item lists, empty by default rather than null.
        /// </summary>
        [Tooltip("Inventory of the gun")]
        [SerializeField]
        private FlightSpawnerInventoryItem[][] inventory = Array.Empty<FlightSpawnerInventoryItem[]>();
        /// <summary>
        /// ToRichText shows only this range's min and maxCount's max as the passenger span, so the
        /// defaults give 1-5.
        /// </summary>
        [SerializeField]
        [Tooltip("Min passenger count")]
        private RangeValue minCount = new RangeValue()
        {
            min = 1,
            max = 2
        };
        [SerializeField]
        [Tooltip("Max passenger count")]
        private RangeValue maxCount = new RangeValue()
        {
            min = 2,
            max = 5
        };
        [SerializeField]
        [Tooltip("Max passenger count of a race")]
        private RangeValue useRaceCount = new RangeValue()
        {
            min = 1,
            max = 5
        };

        [SerializeField]
        [Tooltip("What are the options of the starting points of the bands?")]
        private StoryPlanet[] from = Array.Empty<StoryPlanet>();
        /// <summary>
        /// Must be non-empty, because ToRichText takes its Min and Max. The defaults produce the
        /// text 90-180.
        /// </summary>
        [SerializeField]
        [Tooltip("Variations of time of the day flight takes")]
        private int[] flightTime = new int[] { 90, 120, 180 };

        [SerializeField]
        [Tooltip("Variations when a flight will stop sending you bip when available at game period")]
        private int[] availableDuration = new int[] { 4 * 60, 5 * 60, 7 * 60 + 30, 15 * 60, 20 * 60 };
        [SerializeField]
        [Tooltip("Variations when flight availability may be extended to a day")]
        private int[] flightDays = new int[] { 1 };
        [SerializeField]
        [Tooltip("In case if this flight must be delivered at a definite spaceship, names of this spaceship models")]
        private string[] spaceshipName = new string[] { "Fenix", "Ghost", "Firestar", "Dolpin", "Interstellar" };
        [SerializeField]
        [Tooltip("Series of spaceship models")]
        private string[] spaceshipSeries = new string[] { "X", "Y", "Z", "A", "C", "D", "E", "F" };
        [SerializeField]
        [Tooltip("Amount of dollars")]
        private GameResourceRanges cost = new GameResourceRanges();
        /// <summary>
        /// The delivery summary shows the largest entry, so this array must not be empty for
        /// delivery assets.
        /// </summary>
        [SerializeField]
        [Tooltip("Max weight and amount of inventory items")]
        private int[] maxWeight = new int[] { 1000 };
        #endregion

        #region pub
        /// <summary>
        /// The getter passes the stored value through L18N.T on every read, while the setter stores
        /// the value as given. Reading back a value just set therefore returns L18N.T of it, not
        /// the same string.
        /// </summary>
        public string Title { get => L18N.T(this.title); set => this.title = value; }
        public string Description { get => L18N.T(this.description); set => this.description = value; }
        public float SpawnProbability { get => this.spawnProbability; set => this.spawnProbability = value; }
        public int[] SpawnAmount { get => this.spawnAmount; set => this.spawnAmount = value; }
        public AlienRace[] UseRaces { get => this.useRaces; set => this.useRaces = value; }
        public bool UseRacesAlways { get => this.useRacesAlways; set => this.useRacesAlways = value; }
        public PersonaTrait[] UseTraits { get => this.useTraits; set => this.useTraits = value; }
        public RangeValue UseRaceCount { get => this.useRaceCount; set => this.useRaceCount = value; }
        public StoryPlanet[] From { get => this.from; set => this.from = value; }
        public RangeValue MinCount { get => this.minCount; set => this.minCount = value; }
        public RangeValue MaxCount { get => this.maxCount; set => this.maxCount = value; }
        public int[] FlightTime { get => this.flightTime; set => this.flightTime = value; }
        public int[] FlightDays { get => this.flightDays; set => this.flightDays = value; }
        public int[] AvailableDuration { get => this.availableDuration; set => this.availableDuration = value; }
        public string[] SpaceshipName { get => this.spaceshipName; set => this.spaceshipName = value; }
        public string[] SpaceshipSeries { get => this.spaceshipSeries; set => this.spaceshipSeries = value; }
        public GameResourceRanges Cost { get => this.cost; set => this.cost = value; }
        public FlightSignalSpawnerSpec Signal { get => this.signal; set => this.signal = value; }
        public bool[] Accepted { get => this.accepted; set => this.accepted = value; }
        public int[] MaxWeight { get => this.maxWeight; set => this.maxWeight = value; }
        public SpawnTime SpawnTime { get => this.spawnTime; set => this.spawnTime = value; }
        public GameAction RejectAction { get => this.rejectAction; set => this.rejectAction = value; }
        public GameAction AcceptAction { get => this.acceptAction; set => this.acceptAction = value; }
        public FlightSpawnerInventoryItem[][] Inventory { get => this.inventory; set => this.inventory = value; }
        #endregion

        #region ILinkable Implementation
        /// <summary>
        /// Builds the ID from the Unity asset name, not the localized title, so renaming the asset
        /// changes the link ID. For example, an asset named Ships gives flightSpawner:Ships.
        /// </summary>
        public string GetLinkID()
        {
            return $"flightSpawner:{this.name}";
        }

        public string GetLinkName()
        {
            return this.Title;
        }

        public string GetLinkSignName()
        {
            return this.GetLinkName();
        }

        public Sprite GetLinkIcon()
        {
            return IconPacks.Get("rocket-toyish");
        }

        public Color? GetLinkColor()
        {
            return Color.cyan;
        }
        #endregion

        #region IToRichTextProvider Members
        /// <summary>
        /// Starts with the bolded title. If the localized description is not blank, a light-gray
        /// description line follows.
        /// </summary>
        public string ToRichText()
        {
            string ret = RichTexts.Bolded(this.Title);
            if (!string.IsNullOrWhiteSpace(this.Description))
            {
                ret += "\n";
                ret += RichTexts.Colored(this.Description, Colors.LightGray);
            }

            // Enumerable.Min and Max throw on an empty array, so FlightTime must have at least one
            // entry. A single value such as {120} prints 120, while {90,120,180} prints 90-180.
            int minFlightTime = this.FlightTime.Min();
            int maxFlightTime = this.FlightTime.Max();
            string flightTimeOut = minFlightTime == maxFlightTime ? minFlightTime.ToString() : minFlightTime.ToString() + "-" + maxFlightTime.ToString();

            // Assets whose name begins with "Delivery." get a one-line summary of the maximum
            // cost, the largest MaxWeight entry and the flight time. They return here, without
            // passenger, species, trait or spawn lines.
            if (this.name.StartsWith("Delivery."))
            {
                ret += "\n";
                string timeOut = L18N.T("time.what.label", flightTimeOut);
                ret += L18N.T("cost.label", this.Cost.GetMax().ToRichText()) + "  " + L18N.T("game.shop.delivery.max.weight.what.label", L18N.T("weight.what.label", this.MaxWeight.Max())) + "  " + L18N.T("game.shop.delivery.time.what.label", timeOut);
                return ret;
            }

            // The span runs from the lower bound of MinCount to the upper bound of MaxCount. If
            // both are 3 it prints 3, otherwise it prints a range such as 1-5.
            int minCount = this.MinCount.min;
            int maxCount = this.MaxCount.max;
            ret += "\n\n" + L18N.T("game.flight.passengers.what.count", RichTexts.Bolded(minCount == maxCount ? minCount.ToString() : string.Format("{0}-{1}", minCount, maxCount)));
            ret += "\n" + L18N.T("game.flight.time.what.label", RichTexts.Bolded(flightTimeOut));
            // The species and traits lines are added only when their arrays are non-null and
            // non-empty. Each entry is rendered as a link, separated by two spaces.
            if (this.UseRaces != null && this.UseRaces.Length > 0)
            {
                ret += "\n" + L18N.T("game.flight.species.what.label", RichTexts.Links(this.UseRaces, "  "));
            }
            if (this.UseTraits != null && this.UseTraits.Length > 0)
            {
                ret += "\n" + L18N.T("game.flight.traits.what.label", RichTexts.Links(this.UseTraits, "  "));
            }
            int minSpawnAmount = this.SpawnAmount.Min();
            int maxSpawnAmount = this.SpawnAmount.Max();
            string messSpawnAo = minSpawnAmount == maxSpawnAmount ? minSpawnAmount.ToString() : minSpawnAmount.ToString() + "-" + maxSpawnAmount.ToString();
            // The percent is truncated by the int cast, so 0.999 shows 99 and 0.255 shows 25. A
            // probability of 1 or more adds no line.
            if (this.SpawnProbability < 1f)
            {
                ret += "\n\n" + L18N.T("game.flight.spawn.what.probability", RichTexts.Bolded((int)(this.SpawnProbability * 100f)));
            }
            // The amount line appears only when more than one flight can spawn. At probability
            // 0.99 or above, an extra newline keeps a blank line before it, matching the gap that
            // the probability block opens with.
            if (maxSpawnAmount > 1)
            {
                if (this.SpawnProbability >= 0.99f)
                {
                    ret += "\n";
                }
                ret += "\n" + L18N.T("game.flight.spawn.what.amount.per.day", RichTexts.Bolded(messSpawnAo));
            }
            return ret;
        }
        #endregion
    }
}
