/*
 * Defines persona trait assets and the serializable pieces they are built from: an initial-stats
 * wrapper around GameResources, a trait reference with an integer chance, a positivity score whose
 * negativity is its complement, and block level effects tied to a level of a StoryResource.
 * PersonaTrait stores flags, tags, effects, conflicting traits, home objects and wait or stay
 * settings that other code reads through its properties. When validated in the editor, it fills a
 * blank title or description with a localisation key built from the asset name. ToRichText
 * assembles tooltip text in a fixed order: header, description, violator and unnecessary warnings,
 * level-active initial resources, plain effects, then block level effects grouped by resource.
 * ByName looks a trait up by name through Deps.StoryUniverse.
 */
using System;
using System.Collections.Generic;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using Common;
using Common.Audio;
using Common.Ext;
using Common.Types;
using Common.Unity;
using Common.Unity.Ext;
using Common.UX;
using UnityEngine;

namespace App.DataTypes.Trait
{
    [Serializable]
    public class PersonaTraitInitialStats
    {
        [SerializeField] private GameResources resources;

        public GameResources Resources => resources;
    }

    [Serializable]
    public class PersonaTraitSpec
    {
        [SerializeField] private PersonaTrait trait;
        /// <summary>
        /// Defaults to 1 for newly created specs.
        /// </summary>
        [SerializeField] private int chance = 1;

        public PersonaTrait Trait => trait;
        public int Chance => chance;
    }

    [Serializable]
    public class PersonaTraitScore
    {
        /// <summary>
        /// Defaults to the midpoint 0.5, so Negativity is also 0.5; for example 0.8 gives
        /// Negativity 0.2. Nothing clamps it, so a value outside 0..1 gives a negativity outside
        /// 0..1 too.
        /// </summary>
        [SerializeField] private float positivity = 0.5F;

        public float Positivity => positivity;
        public float Negativity => 1f - positivity;
    }

    [CreateAssetMenu(
        fileName = "Persona Trait",
        menuName = "Persona/Trait",
        order = 1
    )]
    public class PersonaTrait : ScriptableObject,
        ILinkable,
        IToRichText
    {
        [SerializeField] private string title;
        [Space]
        [SerializeField] private PersonaTraitScore score = new();
        [SerializeField] private bool always;
        [SerializeField] private bool primary;
        [SerializeField] private bool hidden;
        [SerializeField] private bool violator;
        [SerializeField] private bool unnecessary;
        [SerializeField] private string[] tags;

        [TextArea]
        [SerializeField] private string description;
        [SerializeField] private Sprite icon;
        [SerializeField] private List<PersonaTraitEffect> effects = new();
        [SerializeField] private List<PersonaTraitBlockLevelEffect> blockLevelEffects = new();
        [SerializeField] private PersonaTrait[] conflictTraits;
        [SerializeField] private PersonaTraitInitialStats initialStats;
        [SerializeField] private bool chanceToOutIfNoOvernightStayEnabled;
        /// <summary>
        /// Defaults to 100 and sits beside chanceToOutIfNoOvernightStayEnabled, which switches it
        /// on or off.
        /// </summary>
        [SerializeField] private int chanceToOutIfNoOvernightStay = 100;

        [Space]
        [SerializeField] private StoryStationObject[] homeObjects;

        [Space]
        [SerializeField] private bool alwaysStayOnStation;

        [SerializeField] private bool customWaitTime;
        /// <summary>
        /// Defaults to 5..10 and sits beside the customWaitTime flag.
        /// </summary>
        [SerializeField] private Vector2Int waitTime = new Vector2Int(5, 10);

        [SerializeField] private bool disableWorkContracts;

        /// <summary>
        /// An empty title falls back to the asset name; either way the string goes through T(), so
        /// the stored value acts as a translation key.
        /// </summary>
        public string Title => (string.IsNullOrEmpty(title) ? name : title).T();
        public string Description => description.T();
        public bool Unnecessary => unnecessary;
        public Sprite Icon => icon;
        public PersonaTraitScore Score => score;

        public bool Always => always;
        public bool Hidden => hidden;
        public bool Violator => violator;
        public bool Primary => primary;
        public string[] Tags => tags;

        public PersonaTraitInitialStats InitialStats => initialStats;

        public List<PersonaTraitEffect> Effects => effects;
        public PersonaTrait[] ConflictTraits => conflictTraits;
        public bool ChanceToOutIfNoOvernightStayEnabled => chanceToOutIfNoOvernightStayEnabled;
        public int ChanceToOutIfNoOvernightStay => chanceToOutIfNoOvernightStay;

        public StoryStationObject[] HomeObjects => homeObjects;

        public bool AlwaysStayOnStation => alwaysStayOnStation;

        public bool CustomWaitTime => customWaitTime;
        public Vector2Int WaitTime => waitTime;
        public bool DisableWorkContracts => disableWorkContracts;
        public List<PersonaTraitBlockLevelEffect> BlockLevelEffects => blockLevelEffects;

        /// <summary>
        /// Runs in the editor and only fills blank fields, so an authored title or description is
        /// never overwritten. The key is the asset name lowercased, with spaces turned into dots
        /// and parentheses removed. For example, "Night Owl (Rare)" becomes "night.owl.rare",
        /// giving the title "persona.trait.night.owl.rare" and the description
        /// "persona.trait.night.owl.rare.desc".
        /// </summary>
        private void OnValidate()
        {
            if (string.IsNullOrWhiteSpace(title))
                title = "persona.trait." + name.ToLowerInvariant().Replace(" ", ".").Replace("(", "").Replace(")", "");

            if (string.IsNullOrWhiteSpace(description))
                description = "persona.trait." + name.ToLowerInvariant().Replace(" ", ".").Replace("(", "").Replace(")", "") + ".desc";
        }

        public override string ToString() => "Trait(" + this.GetName() + ")";

        /// <summary>
        /// Built from the raw asset name rather than the translated Title, so the ID does not
        /// change with the language.
        /// </summary>
        public string GetLinkID() => "trait:" + name;
        public string GetLinkName() => Title;
        public string GetLinkSignName() => GetLinkName();
        public Sprite GetLinkIcon() => icon;
        public Color? GetLinkColor() => null;

        /// <summary>
        /// Delegates to the overload with a default-valued RichTextRequest.
        /// </summary>
        public string ToRichText() => ToRichText(default);
        
        public string ToRichText(RichTextRequest request)
        {
            var description = Description;
            // The header is the icon plus the bold title on its own line, unless the request asks
            // for no title.
            var s = request.WithoutTitle
                ? ""
                : RichTexts.Icon(Icon) + " <b>" + Title + "</b>\n";

            // A blank translated description adds nothing, so the text contains no empty line for
            // it.
            if (!string.IsNullOrWhiteSpace(description))
                s += description + "\n";

            // The violator and unnecessary warnings each add a labelled icon line when their flag
            // is set.
            if (Violator)
                s += "\n" + RichTexts.Icon("hazard-nuclear") + " " + RichTexts.Bolded("trait.violator.label".T());

            if (Unnecessary)
                s += "\n\n" + RichTexts.Icon("warn-sign") + " " + RichTexts.Bolded("trait.unnecessary.label".T());

            // Only initial resources whose type is level-active are listed; a trait without
            // initialStats lists none.
            var levels = InitialStats?.Resources.Filtered(resource => resource.Type.AsLevelActive);

            // levels is null when initialStats is unset; then, as with an empty filter result, the
            // levels line is left out.
            if (levels != null && levels.IsNotEmpty())
                s += "\n" + "game.levels.what.label".T(levels.ToRichText()) + "\n";

            // Effects whose rich text is blank are skipped, so they leave no empty indented lines.
            foreach (var effect in Effects)
            {
                var richText = effect.ToRichText();

                if (!string.IsNullOrWhiteSpace(richText))
                    s += "\n " + richText;
            }

            // Groups block level effects by LevelResource, so each resource gets one heading
            // followed by its levels.
            var blocks = new Dictionary<StoryResource, List<PersonaTraitBlockLevelEffect>>();

            foreach (var effect in BlockLevelEffects)
            {
                if (!blocks.ContainsKey(effect.LevelResource))
                    blocks[effect.LevelResource] = new List<PersonaTraitBlockLevelEffect>();

                blocks[effect.LevelResource].Add(effect);
            }

            if (blocks.Count > 0)
                foreach (var pair in blocks)
                {
                    var resource = pair.Key;
                    var efs = pair.Value;

                    // Sorts each group by ascending level index. These are lists built here, so
                    // the serialized BlockLevelEffects order is left untouched.
                    efs.Sort((effect, levelEffect) => effect.Level.CompareTo(levelEffect.Level));

                    s += "\n\n" + "trait.block.level.effect.label".T(
                        RichTexts.Link(resource, false, str => RichTexts.Bolded(resource.Title), null, true)
                    );

                    foreach (var levelEffect in efs)
                    {
                        // Level is used directly as an index into resource.Levels, so it must be a
                        // valid index into that resource's levels.
                        var levelName = resource.Levels[levelEffect.Level].Title;
                        // When no colour is returned, the level name stays uncoloured.
                        var color = resource.GetLevelColorByIndex(levelEffect.Level);

                        if (color != null)
                            levelName = levelName.Colored(color.Value);
                        
                        // An entry with effects prints the level, the chance and effect links,
                        // then its nested traits. An entry with only traits uses the traits-only
                        // line instead. An entry with neither adds no text.
                        if (levelEffect.Effects.IsNotEmpty())
                        {
                            s += "\n  " + "trait.block.level.effect.one".T(
                                levelName,
                                Mathf.RoundToInt(levelEffect.Chance * 100).Bolded(),
                                RichTexts.Links(levelEffect.Effects, "  ", true, "", null, null, true)
                            );

                            if (levelEffect.Traits.Length > 0)
                                foreach (var trait in levelEffect.Traits)
                                {
                                    // Specs whose Trait is null are skipped rather than rendered.
                                    if (trait.Trait == null)
                                        continue;

                                    s += "\n    " + trait.ToRichText();
                                }
                        }
                        else if (levelEffect.Traits.Length > 0)
                        {
                            s += "\n  " + "trait.block.level.effect.one.traits".T(
                                levelName,
                                Mathf.RoundToInt(levelEffect.Chance * 100).Bolded()
                            );

                            foreach (var trait in levelEffect.Traits)
                            {
                                if (trait.Trait == null)
                                    continue;

                                s += "\n    " + trait.ToRichText();
                            }
                        }
                    }
                }

            return s;
        }

        /// <summary>
        /// Asks the story universe for the trait through Apply, passing null as its second
        /// argument.
        /// </summary>
        public static PersonaTrait ByName(string name)
        {
            return Deps.StoryUniverse.Apply(
                it => it.GetTrait(name),
                null
            );
        }
    }

    [Serializable]
    public class PersonaTraitBlockLevelEffect
    {
        [SerializeField] private StoryResource levelResource;
        [SerializeField] private int level;
        /// <summary>
        /// Defaults to 1, which the tooltip shows as 100.
        /// </summary>
        [SerializeField] private float chance = 1f;
        [SerializeField] private GameResources effects = new();
        [SerializeField] private StoryStationObjectSessionTraitSpec[] traits = Array.Empty<StoryStationObjectSessionTraitSpec>();

        public StoryResource LevelResource { get => levelResource; set => levelResource = value; }
        public int Level { get => level; set => level = value; }
        public GameResources Effects { get => effects; set => effects = value; }
        public StoryStationObjectSessionTraitSpec[] Traits { get => traits; set => traits = value; }
        public float Chance { get => chance; set => chance = value; }
    }
}
