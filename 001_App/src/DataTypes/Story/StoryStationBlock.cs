/*
 * A ScriptableObject asset that defines a station block type: sort order, category, color set,
 * kind, specialization and its buildable variants. Its title and description hold localization
 * keys; OnValidate fills them with keys derived from the asset name when they are blank, and the
 * getters translate them through L18N. The block offers itself for inspection and builds a rich
 * text tooltip that also lists the costs GameCosts reports for it. Nested serializable classes
 * hold preview, building-time and view settings.
 */
using App.DataTypes.Support;
using App.DataTypes.Story.StationObject;
using App.View.Space;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.DataTypes.Story {
    [CreateAssetMenu(fileName = "StationBlock", menuName = "Story/Station Block", order = 22)]
    public class StoryStationBlock : ScriptableObject, IInspectable, IToRichText {

        [SerializeField] private int sort;
        [SerializeField] private bool disabled;
        [SerializeField] private string title;
        [SerializeField] private StoryStationBlockCategory category;
        [SerializeField, TextArea] private string description;
        [SerializeField] private Sprite image;
        [SerializeField] private StoryStationBlockColor color;

        [SerializeField] private StoryStationBlockKind kind;
        [SerializeField] private StoryStationBlockSpecialization specialization;

        [SerializeField, Space] protected StoryStationBlockVariant[] variants;

        public int Sort => sort;

        public bool Disabled => disabled;

        public StoryStationBlockKind Kind => kind;

        public StoryStationBlockSpecialization Specialization => specialization;

        /// <summary>
        /// Falls back to the asset name as the key when title is empty. OnValidate normally fills
        /// title, so this path covers assets whose title was never validated.
        /// </summary>
        public string Title => L18N.T(string.IsNullOrEmpty(title) ? name : title);

        public StoryStationBlockCategory Category => category;

        public string Description => L18N.T(description);

        public Sprite Image => image;

        public StoryStationBlockColor Color => color;

        public StoryStationBlockVariant[] Variants => variants;

        /// <summary>
        /// Only the ROOT and GATEWAY kinds are silent.
        /// </summary>
        public bool NoSounds => kind is StoryStationBlockKind.ROOT or StoryStationBlockKind.GATEWAY;
        
        private string _name;

        public string Name => _name;

        /// <summary>
        /// Name returns this copy of the Unity object name.
        /// </summary>
        private void OnEnable() {
            _name = name;
        }

        public bool IsAbleToInspect() {
            return true;
        }

        public IInspectable GetInspectable() {
            return this;
        }

        public string GetInspectedTitle() {
            return Title;
        }

        public string GetInspectedDescription() {
            return Description;
        }

        public Sprite GetInspectedImage() {
            return Image;
        }

        /// <summary>
        /// Example: an asset named "Solar Panel (Big)" is lowercased, spaces become dots and
        /// parentheses are dropped, giving "station.block.solar.panel.big". The description key
        /// gets ".desc" appended. Only blank or whitespace fields are filled, so hand-written keys
        /// are kept.
        /// </summary>
        private void OnValidate() {
            if (string.IsNullOrWhiteSpace(title)) {
                title = "station.block." + name.ToLowerInvariant().Replace(" ", ".").Replace("(", "").Replace(")", "");
            }

            if (string.IsNullOrWhiteSpace(description)) {
                description = "station.block." + name.ToLowerInvariant().Replace(" ", ".").Replace("(", "").Replace(")", "") + ".desc";
            }
        }

        public string ToRichText() {
            RichTextBuilder b = new RichTextBuilder();
            // A description that is not blank follows the title on its own line, in light grey.
            b
                .AppendBolded(Title)
                .AppendLineIfNotBlank(Description)
                .AppendColored(Description, Colors.LightGray)
                .AppendLine()
            ;
            // The cost section is added only when GameCosts reports a non-empty set. The cost
            // links are joined with two spaces and passed as the argument of the "cost.label"
            // text.
            App.BehaviourX.GameResources costs = App.Game.Support.GameCosts.Of(this);
            if (costs.IsNotEmpty()) {
                b.AppendLine().Append(L18N.T("cost.label", 
                    RichTexts.Links(costs, "  ")));
            }
            return b.ToString();
        }
        
        public enum PreviewCategorySpec {
            COMMON,
            SERVICE,
            EXTRA
        }

        [System.Serializable]
        public class PreviewSpec {
            [SerializeField] private string title;
            [SerializeField] private Sprite image;
            [SerializeField] private PreviewCategorySpec category;

            public string Title => title;
            public Sprite Image => image;
            public PreviewCategorySpec Category => category;
        }

        [System.Serializable]
        public class BuildingSpec {
            /// <summary>
            /// Defaults to 12 hours when the asset sets no other value.
            /// </summary>
            [SerializeField] private int constructionTimeInHours = 12;

            public int ConstructionTimeInHours => constructionTimeInHours;
        }

        [System.Serializable]
        public class ViewSpec {
            [SerializeField] private SpaceStationBlockView prefab;
            [SerializeField] private GameObject connector;
            /// <summary>
            /// Defaults to true.
            /// </summary>
            [SerializeField] private bool gravitation = true;
            [SerializeField] private Sprite inside;
            [SerializeField] private string screen;

            public bool Gravitation => gravitation;
            public SpaceStationBlockView Prefab => prefab;
            public GameObject Connector => connector;
            public string Screen => screen;
            public Sprite Inside => inside;
        }
    }
}
