/*
 * A ScriptableObject asset that describes one story resource: its bounds, need settings, level
 * thresholds and how it is displayed. Static accessors give the well-known resources. The first
 * read of any of them runs Initialize, which looks up every one by name through ByName in the
 * story universe and caches them all together. ReloadDomain clears that cache at subsystem
 * registration. Each instance copies its asset name in OnEnable, and that copy builds the
 * localization keys, the link id and ToString. GetLevel picks a level threshold for a value, and
 * the color helpers map that level's Index, which OnValidate keeps in step with array order, to a
 * color.
 */
using System;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;
using UnityEngine.Serialization;

namespace App.DataTypes.Story {
    [CreateAssetMenu(fileName = "Resource", menuName = "Story/Resource", order = 22)]
    public class StoryResource : ScriptableObject, IResourceTyped, ILinkable, IToRichText {
        /// <summary>
        /// Set only at the end of Initialize, after all cached resources are assigned. ReloadDomain
        /// resets it so the next accessor read looks everything up again.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// The cached well-known resources are all filled together by Initialize and all set back
        /// to null by ReloadDomain.
        /// </summary>
        private static StoryResource _money;
        private static StoryResource _mood;
        private static StoryResource _patience;

        private static StoryResource _strength;
        private static StoryResource _food;
        private static StoryResource _wash;
        private static StoryResource _health;

        private static StoryResource _noise;
        private static StoryResource _smell;
        private static StoryResource _beauty;

        private static StoryResource _dna;
        private static StoryResource _software;
        private static StoryResource _report;

        private static StoryResource _garbage;

        private static StoryResource _battery;
        private static StoryResource _goods;
        private static StoryResource _spares;
        
        private static StoryResource _galacticIteration;

        [SerializeField] private StoryResourceKind kind;
        [SerializeField] private int initialValue;
        [SerializeField] private int needPriorityWeight;
        [SerializeField] private float needFactor = 1f;
        [SerializeField] private bool usedOnlyForMax;
        [SerializeField] private bool passive;
        /// <summary>
        /// FormerlySerializedAs lets assets that stored this flag under the serialized name "level"
        /// still load into it. IsAsLevel exposes it, and GetLevel returns null while it is false.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("level")] private bool asLevel;
        [SerializeField] private bool asLevelActive;
        [SerializeField] private bool levelColored;
        [SerializeField] private bool minInfinity;
        [SerializeField] private int min;
        [SerializeField] private bool maxInfinity;
        [SerializeField] private int max = 100;
        /// <summary>
        /// GetLevel walks this array from the end and returns the first entry whose Value does not
        /// exceed the input, so it yields the highest reached threshold only when entries are in
        /// ascending Value order.
        /// </summary>
        [SerializeField] private StoryResourceLevel[] levels = Array.Empty<StoryResourceLevel>();
        /// <summary>
        /// Only stored and exposed here. Nothing in this class reads it to limit values.
        /// </summary>
        [SerializeField] private StoryResource maxByResource;
        [SerializeField] private bool viewHidden;
        [SerializeField] private int viewSortingOrder;
        [SerializeField] private Sprite viewUiIcon;
        [SerializeField] private Color viewColor;
        [SerializeField] private Color viewSecondaryColor;
        /// <summary>
        /// FormatValue passes this through L18N.T with the value as its argument. The default "{0}"
        /// is a bare placeholder for the value.
        /// </summary>
        [SerializeField] private string viewTextFormat = "{0}";
        [SerializeField] public bool viewTextFormatWithName;
        [SerializeField] private Sprite viewItemSprite;
        [SerializeField] private bool viewItemWithIcon;
        [SerializeField] private StationObject.StoryStationObject[] viewStationObjects;

        [SerializeField] private bool unnecessary;
        [SerializeField] private bool required;
        [SerializeField] private int needRequired = 65;
        [SerializeField] private int veryNeedRequired = 30;

        /// <summary>
        /// Filled from the Unity object name in OnEnable. Name returns this copy, and Title,
        /// Description, GetLinkID and ToString all read through Name.
        /// </summary>
        private string _name;

        /// <summary>
        /// All static accessors follow this pattern. Reading any one of them triggers the load of
        /// every well-known resource, not only the one asked for.
        /// </summary>
        public static StoryResource Money {
            get {
                if (!_initialized) {
                    Initialize();
                }
                return _money;
            }
        }
        
        public static StoryResource Mood {
            get {
                if (!_initialized) {
                    Initialize();
                }
                return _mood;
            }
        }
        
        public static StoryResource Patience {
            get {
                if (!_initialized) {
                    Initialize();
                }
                return _patience;
            }
        }
        
        public static StoryResource Strength {
            get {
                if (!_initialized) {
                    Initialize();
                }
                return _strength;
            }
        }
        
        public static StoryResource Food {
            get {
                if (!_initialized) {
                    Initialize();
                }
                return _food;
            }
        }
        
        public static StoryResource Wash {
            get {
                if (!_initialized) {
                    Initialize();
                }
                return _wash;
            }
        }
        
        public static StoryResource Health {
            get {
                if (!_initialized) {
                    Initialize();
                }
                return _health;
            }
        }
        
        public static StoryResource Noise {
            get {
                if (!_initialized) {
                    Initialize();
                }
                return _noise;
            }
        }
        
        public static StoryResource Smell {
            get {
                if (!_initialized) {
                    Initialize();
                }
                return _smell;
            }
        }
        
        public static StoryResource Beauty {
            get {
                if (!_initialized) {
                    Initialize();
                }
                return _beauty;
            }
        }
        
        public static StoryResource DNA {
            get {
                if (!_initialized) {
                    Initialize();
                }
                return _dna;
            }
        }
        
        public static StoryResource Software {
            get {
                if (!_initialized) {
                    Initialize();
                }
                return _software;
            }
        }
        
        public static StoryResource Report {
            get {
                if (!_initialized) {
                    Initialize();
                }
                return _report;
            }
        }
        
        public static StoryResource Garbage {
            get {
                if (!_initialized) {
                    Initialize();
                }
                return _garbage;
            }
        }

        public static StoryResource Battery {
            get {
                if (!_initialized) {
                    Initialize();
                }
                return _battery;
            }
        }

        public static StoryResource Goods {
            get {
                if (!_initialized) {
                    Initialize();
                }
                return _goods;
            }
        }

        public static StoryResource Spares {
            get {
                if (!_initialized) {
                    Initialize();
                }
                return _spares;
            }
        }

        public static StoryResource GalacticIteration {
            get {
                if (!_initialized) {
                    Initialize();
                }
                return _galacticIteration;
            }
        }

        public int InitialValue {
            get => initialValue;
            set => initialValue = value;
        }

        public int NeedPriorityWeight {
            get => needPriorityWeight;
            set => needPriorityWeight = value;
        }

        public float NeedFactor {
            get => needFactor;
            set => needFactor = value;
        }

        public int Min {
            get => min;
            set => min = value;
        }
        
        public int Max {
            get => max;
            set => max = value;
        }
        
        public bool UsedOnlyForMax {
            get => usedOnlyForMax;
            set => usedOnlyForMax = value;
        }

        public StoryResource MaxByResource {
            get => maxByResource;
            set => maxByResource = value;
        }

        public bool MinInfinity {
            get => minInfinity;
            set => minInfinity = value;
        }

        public bool MaxInfinity {
            get => maxInfinity;
            set => maxInfinity = value;
        }

        public bool ViewHidden {
            get => viewHidden;
            set => viewHidden = value;
        }

        public int ViewSortingOrder {
            get => viewSortingOrder;
            set => viewSortingOrder = value;
        }

        public Sprite ViewUiIcon {
            get => viewUiIcon;
            set => viewUiIcon = value;
        }

        public Color ViewColor {
            get => viewColor;
            set => viewColor = value;
        }

        public Color ViewSecondaryColor {
            get => viewSecondaryColor;
            set => viewSecondaryColor = value;
        }

        public string ViewTextFormat {
            get => viewTextFormat;
            set => viewTextFormat = value;
        }

        public bool ViewTextFormatWithName {
            get => viewTextFormatWithName;
            set => viewTextFormatWithName = value;
        }

        public Sprite ViewItemSprite {
            get => viewItemSprite;
            set => viewItemSprite = value;
        }

        public bool ViewItemWithIcon {
            get => viewItemWithIcon;
            set => viewItemWithIcon = value;
        }

        public StationObject.StoryStationObject[] ViewStationObjects {
            get => viewStationObjects;
            set => viewStationObjects = value;
        }

        public bool IsAsLevel => asLevel;

        /// <summary>
        /// The key is "resource." plus the lowercased Name, so an asset named "Money" looks up
        /// "resource.money". Description uses the same key with ".desc" appended.
        /// </summary>
        public string Title => L18N.T("resource." + Name.ToLowerInvariant());

        public string Description => L18N.T("resource." + Name.ToLowerInvariant()+".desc");

        public bool Unnecessary {
            get => unnecessary;
            set => unnecessary = value;
        }

        public bool Required {
            get => required;
            set => required = value;
        }

        public int NeedRequired {
            get => needRequired;
            set => needRequired = value;
        }

        public int VeryNeedRequired {
            get => veryNeedRequired;
            set => veryNeedRequired = value;
        }

        public StoryResourceLevel[] Levels {
            get => levels;
            set => levels = value;
        }

        public bool LevelColored {
            get => levelColored;
            set => levelColored = value;
        }

        public bool Passive {
            get => passive;
            set => passive = value;
        }

        public bool AsLevelActive {
            get => asLevelActive;
            set => asLevelActive = value;
        }

        public StoryResourceKind Kind {
            get => kind;
            set => kind = value;
        }

        public string Name {
            get => _name;
        }

        /// <summary>
        /// Runs at SubsystemRegistration, before scenes load. It drops static references held from
        /// a previous play session when entering play mode skips a domain reload, so the accessors
        /// look resources up afresh.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ReloadDomain() {
            _initialized = false;
            _money = null;
            _mood = null;
            _patience = null;
            _strength = null;
            _food = null;
            _wash = null;
            _health = null;
            _noise = null;
            _smell = null;
            _beauty = null;
            _dna = null;
            _software = null;
            _report = null;
            _garbage = null;
            _battery = null;
            _goods = null;
            _spares = null;
            _galacticIteration = null;
        }
        
        /// <summary>
        /// Sets _initialized even when ByName returns null, for example when the story universe
        /// does not exist yet. Those fields then stay null on later reads until ReloadDomain clears
        /// the flag.
        /// </summary>
        private static void Initialize() {
            _money = ByName("Money");
            _mood = ByName("Mood");
            _patience = ByName("Patience");
            _strength = ByName("Strength");
            _food = ByName("Food");
            _wash = ByName("Wash");
            _health = ByName("Health");
            _noise = ByName("Noise");
            _smell = ByName("Smell");
            _beauty = ByName("Beauty");
            _dna = ByName("DNA");
            _software = ByName("Software");
            _report = ByName("Report");
            _garbage = ByName("Garbage");
            _battery = ByName("Battery");
            _goods = ByName("Goods");
            _spares = ByName("Spares");
            _galacticIteration = ByName("GalacticIteration");
            _initialized = true;
        }

        /// <summary>
        /// Example with level Values 0, 30 and 70: for a value of 50 the scan skips 70 and returns
        /// the entry at index 1 (30). For a value below every threshold, such as -5, no entry
        /// matches and levels[0] is returned. It returns null when the resource is not level based
        /// or has no levels.
        /// </summary>
        public StoryResourceLevel GetLevel(int value) {
            if (!IsAsLevel) {
                return null;
            }
            for (var i = levels.Length - 1; i >= 0; i--) {
                if (levels[i].Value <= value) {
                    return levels[i];
                }
            }

            if (levels.Length == 0) {
                return null;
            }

            return levels[0];
        }

        /// <summary>
        /// Returns null when coloring is off or GetLevel finds no level. Otherwise the color comes
        /// from the level's Index together with the total level count through GetColorByLevel.
        /// </summary>
        public Color? GetLevelColor(int value) {
            if (!LevelColored) {
                return null;
            }
            StoryResourceLevel level = GetLevel(value);
            return level?.Index.GetColorByLevel(levels.Length);
        }

        /// <summary>
        /// An index outside the levels array gives null rather than an exception.
        /// </summary>
        public Color? GetLevelColorByIndex(int index) {
            if (!LevelColored) {
                return null;
            }
            if (index < 0 || index >= levels.Length) {
                return null;
            }
            StoryResourceLevel level = Levels[index];
            return level?.Index.GetColorByLevel(levels.Length);
        }

        /// <summary>
        /// Rewrites each level's Index to its array position, so the colors from GetLevelColor
        /// follow the order after levels are added, removed or moved in the inspector.
        /// </summary>
        private void OnValidate() {
            for (var i = 0; i < levels.Length; i++) {
                levels[i].Index = i;
            }
        }


        private void OnEnable() {
            _name = name;
        }

        public StoryResource GetResourceType() {
            return this;
        }

        /// <summary>
        /// An asset named "Money" gives the id "resource:Money".
        /// </summary>
        public string GetLinkID() {
            return "resource:" + Name;
        }

        public string GetLinkName() {
            return "";
        }
        
        public string GetLinkSignName() {
            return "";
        }
        
        public Sprite GetLinkIcon() {
            return viewUiIcon;
        }

        /// <summary>
        /// Always returns viewColor, so the nullable result is never null here.
        /// </summary>
        public Color? GetLinkColor() {
            return viewColor;
        }

        public override string ToString() {
            return Name;
        }

        /// <summary>
        /// When ViewTextFormatWithName is set, a space and the localized Title are appended after
        /// the formatted value.
        /// </summary>
        public string FormatValue(int value) {
            string text = L18N.T(viewTextFormat, value);
            if (ViewTextFormatWithName) {
                text += " " + Title;
            }
            return text;
        }

        /// <summary>
        /// Gives the bold title, a line break, then the localized description.
        /// </summary>
        public string ToRichText() {
            RichTextBuilder b = new RichTextBuilder();
            b.AppendBolded(Title).AppendLine().Append(Description);
            return b.ToString();
        }

        /// <summary>
        /// A null name or a missing story universe both give null. Otherwise the lookup is handed
        /// to the universe's GetResource.
        /// </summary>
        public static StoryResource ByName(string name) {
            if (name == null) {
                return null;
            }
            return Deps.StoryUniverse.Exists ? Deps.StoryUniverse.Get.GetResource(name) : null;
        }
    }
}
