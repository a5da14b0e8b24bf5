using System;
using System.Collections.Generic;
using System.Linq;
using App.DataTypes.Rating;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.DataTypes.Trait
{
    /// <summary>
    /// One effect of a persona trait. The kind says what it acts on; a resource effect adds
    /// EffectValue (VALUE) or scales by EffectFactor (FACTOR), and the station filters limit it to
    /// the listed objects, blocks or block patterns (empty lists mean everywhere).
    /// </summary>
    [Serializable]
    public class PersonaTraitEffect
    {
        [SerializeField] private PersonaTraitEffectKind effectKind;
        [SerializeField] private PersonaTraitEffectKindChange effectKindChange;
        [SerializeField] private StoryResource effectResource;
        [SerializeField] private int effectValue;
        /// <summary>
        /// A fraction: 0.25 adds a quarter of the value it applies to.
        /// </summary>
        [SerializeField] private float effectFactor;
        /// <summary>
        /// A goal, tag, document or data name, depending on the kind.
        /// </summary>
        [SerializeField] private string effectCode;
        [SerializeField] private string effectString;
        [SerializeField] private StoryStationObject[] effectForStationObjects = Array.Empty<StoryStationObject>();
        [SerializeField] private StoryStationBlock[] effectForStationBlocks = Array.Empty<StoryStationBlock>();
        [SerializeField] private StoryStationBlockPattern[] effectForStationBlockPatterns = Array.Empty<StoryStationBlockPattern>();
        [SerializeField] private RatingReviewReason[] effectForReviewReasons = Array.Empty<RatingReviewReason>();

        public PersonaTraitEffectKind EffectKind => effectKind;
        public PersonaTraitEffectKindChange EffectKindChange => effectKindChange;
        public StoryResource EffectResource => effectResource;
        public int EffectValue => effectValue;
        public float EffectFactor => effectFactor;
        public string EffectCode => effectCode;
        public string EffectString => effectString;
        public StoryStationObject[] EffectForStationObjects => effectForStationObjects;
        public StoryStationBlock[] EffectForStationBlocks => effectForStationBlocks;
        public StoryStationBlockPattern[] EffectForStationBlockPatterns => effectForStationBlockPatterns;
        public RatingReviewReason[] EffectForReviewReasons => effectForReviewReasons;

        /// <summary>
        /// The text of the kind's term "trait.effect.&lt;kind&gt;" (SESSION_TIME gives
        /// "trait.effect.session.time") with {0} the signed amount, {1} the resource, {2} the
        /// objects, blocks, patterns or review reasons it is limited to and {3} the code. Kinds
        /// without a term have no text, so the trait tooltip leaves them out.
        /// </summary>
        public string ToRichText()
        {
            var term = "trait.effect." + effectKind.ToString().ToLowerInvariant().Replace('_', '.');
            if (!L18N.HasTerm(term)) return "";

            var amount = effectKindChange == PersonaTraitEffectKindChange.FACTOR
                ? Signed(Mathf.RoundToInt(effectFactor * 100f)) + "%"
                : Signed(effectValue);

            var targets = new List<string>();
            targets.AddRange(Titles(effectForStationObjects, it => RichTexts.Link(it)));
            targets.AddRange(Titles(effectForStationBlocks, it => it.Title));
            targets.AddRange(Titles(effectForStationBlockPatterns, it => it.Title));
            targets.AddRange(Titles(effectForReviewReasons, it => it.Title));

            return term.T(
                amount.Bolded(),
                effectResource ? RichTexts.Link(effectResource) : "",
                string.Join(", ", targets),
                string.IsNullOrEmpty(effectString) ? effectCode : effectString
            );
        }

        private static string Signed(int value) => value > 0 ? "+" + value : value.ToString();

        private static IEnumerable<string> Titles<T>(IEnumerable<T> items, Func<T, string> title) where T : UnityEngine.Object =>
            items == null ? Enumerable.Empty<string>() : items.Where(it => it).Select(title);
    }
}
