/*
 * Rolls an inflation rate and adds it as a cost change to the STATION_OBJECTS category of the
 * economy. It then announces the rate through a TV news incident and a yellow storyteller message,
 * both showing it as a whole percent. The same rate is the reported score, and nothing happens
 * without an economy.
 */
using Common;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Incident.Maker
{
    [CreateAssetMenu(fileName = "InflationIncidentMaker", menuName = "Game/IncidentMaker/InflationIncidentMaker")]
    public class InflationIncidentMaker : AbstractIncidentMaker
    {
        public override RangeFloatValue PossibleNegativeScore
        {
            // Built anew on each read; its ends, 0.03 and 0.3, are the smallest and largest dice
            // values below.
            get { return new RangeFloatValue { min = 0.03f, max = 0.3f }; }
        }

        public override int AmountPer100Days => 8;

        public override IncidentMakerResult Make()
        {
            // Guards everything that follows, so no rate is rolled without an economy.
            if (!Deps.Economy.Exists) return IncidentMakerResult.NotMade();

            // Weights total 17: 0.05 is likeliest at 5 in 17, 0.3 rarest at 1 in 17.
            var val = new GameDice<float>()
                .Facet(0.03f, 2)
                .Facet(0.05f, 5)
                .Facet(0.07f, 4)
                .Facet(0.1f, 3)
                .Facet(0.2f, 2)
                .Facet(0.3f, 1)
                .Roll();

            var score = val;

            // A roll of 0.05 is added to STATION_OBJECTS as 0.05.
            Deps.Economy.GetOrDefault?.AddCostChange(GameEconomy.Category.STATION_OBJECTS, val);

            // Every P0 text shows 0.05 as 5%.
            var incident = new GameIncident
            {
                ShowType = GameIncidentShowType.TV_NEWS,
                Title = L18N.T("gm.incident.inflation.of.objects.title"),
                Description = L18N.T("gm.incident.inflation.of.objects.description", RichTexts.Bolded(val.ToString("P0"))),
                Image = "tv@cover-taozone-logo",
                NewsText = new[]
                {
                    L18N.T_RandomOfSerial("gm.incident.inflation.of.objects.news"),
                    "  ",
                    L18N.T_RandomOfSerial("gm.incident.inflation.of.objects.what.news", 1, RichTexts.Bolded(val.ToString("P0"))),
                    " ",
                    L18N.T_RandomOfSerial("gm.incident.inflation.of.objects.end.news", 1, RichTexts.Bolded(val.ToString("P0")))
                }
            };

            Deps.Storyteller.GetOrDefault?.NewIncident(incident);

            Deps.Storyteller.GetOrDefault?.NewIncident(new GameIncident
            {
                ShowType = GameIncidentShowType.STORYTELLER_MESSAGE,
                Title = RichTexts.ICON_PERCENT + " " + L18N.T("gm.incident.inflation.of.objects.tell", RichTexts.Colored(RichTexts.Bolded(val.ToString("P0")), Color.yellow)),
            });

            // The score is the rate itself, for example 0.05.
            return IncidentMakerResult.Made(score);
        }
    }
}
