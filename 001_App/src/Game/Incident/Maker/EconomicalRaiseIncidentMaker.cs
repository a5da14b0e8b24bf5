/*
 * Rolls a factor, then walks the current visits in random order and, using that factor as a
 * probability, gives each non-free, non-character visitor one random trait from the serialized
 * list if it lacks that trait. When at least one trait was added, it queues a TV news incident and
 * a storyteller message with the count and the traits, and reports the negated factor / 4 as its
 * score.
 */
using App.DataTypes.Trait;
using Common;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Incident.Maker
{
    [CreateAssetMenu(fileName = "EconomicalRaiseIncidentMaker", menuName = "Game/IncidentMaker/EconomicalRaiseIncidentMaker")]
    public class EconomicalRaiseIncidentMaker : AbstractIncidentMaker
    {
        /// <summary>
        /// Negative values mark this event as favourable; Make returns -factor / 4, between -0.0825
        /// and -0.25.
        /// </summary>
        public override RangeFloatValue PossibleNegativeScore { get; } = new RangeFloatValue { min = -0.08f, max = -0.25f };

        [SerializeField] private PersonaTrait[] traits;

        public override IncidentMakerResult Make()
        {
            // An empty trait list stops Make before rolling and reports NotMade.
            if (traits.Length == 0) return IncidentMakerResult.NotMade();
            // Weights 2, 3, 2 and 1 out of 8, so 0.5 is the likeliest factor.
            var factor = new GameDice<float>()
                .Facet(0.33f, 2)
                .Facet(0.5f, 3)
                .Facet(0.7f, 2)
                .Facet(1f, 1)
                .Roll();
            var count = 0;

            Deps.Universe.GetOrDefault?.Migration?.Visits.Randomized().ForEach(visit =>
            {
                if (visit.IsFree) return;
                if (!visit.IsVisitor) return;
                if (visit.IsCharacter) return;
                if (GameRandom.Default.IsTrue(factor))
                {
                    var trait = GameRandom.Default.OneOfOrDefault(traits);
                    // Already having the drawn trait skips the visit without counting it.
                    if (!visit.Nature.HasTrait(trait))
                    {
                        visit.Nature.AddTrait(trait, visit);
                        count++;
                    }
                }
            });

            // Without any new trait there is no news and NotMade is returned.
            if (count == 0) return IncidentMakerResult.NotMade();

            Deps.Storyteller.GetOrDefault?.NewIncident(new GameIncident
            {
                ShowType = GameIncidentShowType.TV_NEWS,
                Title = L18N.T("gm.incident.economical.raise.title"),
                Description = L18N.T("gm.incident.economical.raise.description"),
                NewsText = new[]
                {
                    L18N.T_RandomOfSerial("gm.incident.economical.raise.news"),
                    "   ",
                    L18N.T_RandomOfSerial("gm.incident.economical.raise.news.what"),
                }
            });

            Deps.Storyteller.GetOrDefault?.NewIncident(new GameIncident
            {
                ShowType = GameIncidentShowType.STORYTELLER_MESSAGE,
                Title = L18N.T("gm.incident.economical.raise.tell", RichTexts.Bolded(count), RichTexts.Links(traits)),
            });

            // A factor of 0.7 gives -0.175.
            return IncidentMakerResult.Made(-factor / 4f);
        }
    }
}
