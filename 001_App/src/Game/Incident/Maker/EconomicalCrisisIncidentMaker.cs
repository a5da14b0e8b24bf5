/*
 * Rolls a factor, then walks the current visits in random order and, using that factor as a
 * probability, gives each non-free, non-character visitor one random trait from the serialized
 * list if it lacks that trait. When at least one trait was added, it queues a TV news incident and
 * a storyteller message naming the count and the traits, and reports factor / 4 as its score.
 */
using App.DataTypes.Trait;
using Common;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Incident.Maker
{
    [CreateAssetMenu(fileName = "EconomicalCrisisIncidentMaker", menuName = "Game/IncidentMaker/EconomicalCrisisIncidentMaker")]
    public class EconomicalCrisisIncidentMaker : AbstractIncidentMaker
    {
        public override RangeFloatValue PossibleNegativeScore { get; } = new RangeFloatValue { min = 0.08f, max = 0.25f };

        /// <summary>
        /// Set on the asset; an empty array makes Make report NotMade before anything is rolled.
        /// </summary>
        [SerializeField] private PersonaTrait[] traits;

        public override IncidentMakerResult Make()
        {
            if (traits.Length == 0) return IncidentMakerResult.NotMade();
            // Weights 2, 3, 2 and 1 out of 8: 0.5 comes up most often, 1 least often.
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
                    // A visit that already has the drawn trait is skipped and not counted, so
                    // count can be lower than the number of successful rolls.
                    if (!visit.Nature.HasTrait(trait))
                    {
                        visit.Nature.AddTrait(trait, visit);
                        count++;
                    }
                }
            });

            // No trait added means no news and NotMade.
            if (count == 0) return IncidentMakerResult.NotMade();

            Deps.Storyteller.GetOrDefault?.NewIncident(new GameIncident
            {
                ShowType = GameIncidentShowType.TV_NEWS,
                Title = L18N.T("gm.incident.economical.crisis.title"),
                Description = L18N.T("gm.incident.economical.crisis.description"),
                NewsText = new[]
                {
                    L18N.T_RandomOfSerial("gm.incident.economical.crisis.news"),
                    "   ",
                    L18N.T_RandomOfSerial("gm.incident.economical.crisis.news.what"),
                }
            });

            Deps.Storyteller.GetOrDefault?.NewIncident(new GameIncident
            {
                ShowType = GameIncidentShowType.STORYTELLER_MESSAGE,
                Title = L18N.T("gm.incident.economical.crisis.tell", RichTexts.Bolded(count), RichTexts.Links(traits)),
            });

            // Score runs from 0.0825 (0.33 / 4) to 0.25 (1 / 4); a factor of 0.5 gives 0.125.
            return IncidentMakerResult.Made(factor / 4f);
        }
    }
}
