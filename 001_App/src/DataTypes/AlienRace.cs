/*
 * Defines an alien race as a Unity ScriptableObject asset that holds visual and generator
 * configuration set in the inspector. It exposes that configuration through read-only properties
 * and ILinkable link data. Gameplay data comes from an AlienSpeciesSpec looked up in the content
 * store under the race's Name and cached on first access; Title, IsGuestType and ToRichText all
 * read through it. Name is copied from the asset name in OnEnable, so Species lookups depend on
 * OnEnable having run. ByName resolves a race through the story universe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Alien;
using App.DataTypes.Story;
using App.DataTypes.Trait;
using App.DataTypes.Generator;
using App.DB.Support;
using App.View;
using Common;
using Common.DI;
using Common.GFX;
using Common.Types;
using Common.Unity;
using Common.UX;
using DataTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using View;

namespace App.DataTypes
{
    //
    // Alien race definition.
    //
    [CreateAssetMenu(fileName = "Race", menuName = "Story/Alien Race", order = 0)]
    public class AlienRace : ScriptableObject, ILinkable
    {
        //
        // Document custom configurations
        //
        [SerializeField] AlienRaceDocumentCustom[] documentCustoms;

        //
        // Lists of similar and very similar races
        //
        [SerializeField] AlienRace[] similarRaces;
        [SerializeField] AlienRace[] verySimilarRaces;

        //
        // Logo and icons
        //
        [SerializeField] Sprite logo;
        [SerializeField] Sprite icon;
        [SerializeField] Sprite personaIcon;

        //
        // Emotionality factor and mouth animation specifications
        //
        [SerializeField] AlienRaceEmotionality emotionality;

        //
        // Language name generator configuration
        //
        [SerializeField] AlienRaceLanguage language;

        //
        // Persona appearance generator configuration
        //
        [SerializeField] AlienRaceConstructor constructor;

        //
        // View properties
        //
        [SerializeField] MiniPersonaView spaceStationView;

        //
        // Parameters
        //
        string _name;
        /// <summary>
        /// Stays null until Species is first read. A lookup that returns null is not cached, so the
        /// next access tries again.
        /// </summary>
        AlienSpeciesSpec _species;

        //
        // Named access properties
        //
        public AlienSpeciesSpec Species =>
            _species == null
                ? _species = Deps.ContentStore.Apply<AlienSpeciesSpec>(new DependencyExistsApplyHandle<AlienSpeciesSpec, ContentStore>(it => it.Find<AlienSpeciesSpec>(Name, true)), null)
                : _species;

        /// <summary>
        /// Human readable race name.
        /// </summary>
        public string Title => Species.Name;

        /// <summary>
        /// Logo representing the race.
        /// </summary>
        public Sprite Logo => logo;

        /// <summary>
        /// Icon representing the race.
        /// </summary>
        public Sprite Icon => icon;

        /// <summary>
        /// Icon representing a persona of the race.
        /// </summary>
        public Sprite PersonaIcon => personaIcon;

        /// <summary>
        /// These return the serialized references themselves, so changing an element of a returned
        /// array changes the asset's data.
        /// </summary>
        public AlienRaceEmotionality Emotionality => emotionality;
        public AlienRaceLanguage Language => language;
        public AlienRace[] SimilarRaces => similarRaces;
        public AlienRace[] VerySimilarRaces => verySimilarRaces;
        public AlienRaceConstructor Constructor => constructor;
        public MiniPersonaView SpaceStationView => spaceStationView;

        /// <summary>
        /// Defined unique name. Not changed even after a rename.
        /// </summary>
        public string Name => _name;

        /// <summary>
        /// Unity calls this when the asset is enabled. Before that, _name is null, and so are Name
        /// and the key Species searches with.
        /// </summary>
        void OnEnable()
        {
            _name = name;
        }

        public override string ToString() => Title;

        readonly IDictionary<StoryEvent.GuestType, bool> cacheIsGuestType = new Dictionary<StoryEvent.GuestType, bool>();

        /// <summary>
        /// The species data answers on every call, without caching.
        /// </summary>
        public bool IsGuestType(StoryEvent.GuestType guestType) => Species.Data.IsGuestType(guestType);

        /// <summary>
        /// Try to find a custom configuration for certain document.
        /// </summary>
        /// <returns>true if custom configuration found</returns>
        public bool TryFindDocumentCustom(StoryDocument document, out AlienRaceDocumentCustom custom)
        {
            // If several entries target the same document, the first one in the array wins.
            custom = documentCustoms.FirstOrDefault(one => one.Document == document);
            return custom != null;
        }

        //
        // ILinkable stuff.
        //
        public string GetLinkID() => "race:" + name;
        /// <summary>
        /// Uses the live asset name, not the Name captured in OnEnable.
        /// </summary>
        public string GetLinkName() => RichTexts.Bolded(Title);
        public string GetLinkSignName() => RichTexts.Bolded(Title);
        public Sprite GetLinkIcon() => Icon;
        public Color? GetLinkColor() => Color.white;

        /// <summary>
        /// Render to a piece of rich text.
        /// </summary>
        public string ToRichText()
        {
            // Lines are added in a fixed order: header, life forms, visible traits, then an
            // essential-resources block. Sections that produce empty text are left out.
            var parts = new List<string>();
            parts.Add(RichTexts.Icon(icon) + " " + RichTexts.Bolded(Title));

            string lifeFormsRichText = GuestTypes.LifeFormsAsRichText(Species.Data.GuestTypes);
            if (lifeFormsRichText != "")
            {
                parts.Add(L18N.T("game.life.form.what.label", lifeFormsRichText));
            }

            // Hidden traits are excluded from the list.
            string traitsRichText = RichTexts.Links(Species.Nature.Traits.Where(it => !it.Hidden), "  ", false, "", null, null, true);
            if (traitsRichText != "")
            {
                parts.Add(L18N.T("game.their.traits.what.label", traitsRichText));
            }

            // Only resources whose type is marked Required are listed, and only by their type.
            var essentialResources = Species.Data.Resources
                .Where(it => it.Type.Required)
                .Select(it => it.Type)
                .ToArray();
            if (essentialResources.Length > 0)
            {
                string resourcesRichText = RichTexts.Links(essentialResources, "  ", false, "", null,
                    linkable => ((StoryResource) linkable).Title, true);
                // A single space is not removed by the final filter, so it shows as a blank spacer
                // line before the needs heading.
                parts.Add(" ");
                parts.Add(RichTexts.Icon("exclamation-mark") + " " + L18N.T("visit.needs.for.label"));
                parts.Add("  " + resourcesRichText);
            }

            // Removes only null or empty entries; whitespace-only entries stay.
            return string.Join("\n", parts.Where(it => !string.IsNullOrEmpty(it)));
        }

        public static AlienRace ByName(string name) => Deps.StoryUniverse.Apply<AlienRace>(new DependencyExistsApplyHandle<AlienRace, StoryUniverse>(it => it.GetRace(name)), null);

        //
        // Customized configuration to choose alien identity from.
        //
        [Serializable]
        public class SkinSpec
        {
            [SerializeField] public string Name;
            /// <summary>
            /// A new SkinSpec starts with an empty colour list rather than null.
            /// </summary>
            [SerializeField] public List<Color> Out = new List<Color>();
        }
    }
}
