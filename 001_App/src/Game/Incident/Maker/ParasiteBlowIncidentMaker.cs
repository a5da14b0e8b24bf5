/*
 * Spawns a group of parasite-race visits at once, starts each of them as accepted and posts a
 * storyteller message naming the count and the race. The race comes from a serialized field on the
 * asset, and without it nothing happens. The returned score grows with the group size.
 */
using Common.Types;
using Common.UX;
using DataTypes.Story;
using UnityEngine;

namespace App.Game.Incident.Maker
{
    [CreateAssetMenu(fileName = "ParasiteBlowIncidentMaker", menuName = "Game/IncidentMaker/ParasiteBlowIncidentMaker")]
    public class ParasiteBlowIncidentMaker : AbstractIncidentMaker
    {
        public override RangeFloatValue PossibleNegativeScore { get; } = new RangeFloatValue { min = 0.2F, max = 0.160F };
        public override int AmountPer100Days => 3;

        [SerializeField] private DataTypes.AlienRace parasiteRace;

        public override IncidentMakerResult Make()
        {
            if (parasiteRace == null) return IncidentMakerResult.NotMade();

            // The group size is one of the first facet values, from 2 to 64. For example, a roll
            // of 16 gives a score of 16 × 0.005 = 0.08.
            var count = new Common.GameDice<int>()
                .Facet(2, 1)
                .Facet(4, 4)
                .Facet(8, 8)
                .Facet(16, 4)
                .Facet(32, 2)
                .Facet(64, 1)
                .Roll();

            var result = new StoryVisitQueueItem(parasiteRace, count) {
                InvalidLevel = GameUniverseMigrationFlow.PersonaInvalidLevelDice.Roll()
            };

            // Every visit that NewVisits returns for the queue item is started immediately as
            // accepted.
            foreach (var it in Deps.Universe.Get.Migration.NewVisits(result))
                Deps.Universe.Get.Migration.StartAcceptedVisit(it);

            if (count > 0) {
                var incident = new GameIncident {
                    ShowType = GameIncidentShowType.STORYTELLER_MESSAGE,
                    Title = "gm.incident.parasite.blow.tell".T(
                              RichTexts.Bolded(count) + " (" + RichTexts.Link(parasiteRace) + ")")
                };
                Deps.Storyteller.GetOrDefault?.NewIncident(incident, false);
                return IncidentMakerResult.Made(count * 0.005f);
            }

            return IncidentMakerResult.NotMade();
        }
    }
}
