/*
 * Rolls an inflation rate and adds it as a cost change to the TECHS category of the economy. It
 * then announces the rate through a TV news incident and a yellow storyteller message, both
 * showing it as a whole percent. The rolled rate is also the reported score, and without an
 * economy nothing happens.
 */
using Common;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Incident.Maker
{
    [CreateAssetMenu(fileName = "InflationInScienceIncidentMaker", menuName = "Game/IncidentMaker/InflationInScienceIncidentMaker")]
    public class InflationInScienceIncidentMaker : AbstractIncidentMaker
    {
        public override RangeFloatValue PossibleNegativeScore
        {
            // A new range object is built on every read.
            get { return new RangeFloatValue { min = 0.07f, max = 0.4f }; }
        }

        public override int AmountPer100Days => 7;

        public override IncidentMakerResult Make()
        {
            // Checked first, so no rate is rolled or shown without an economy.
            if (!Deps.Economy.Exists) return IncidentMakerResult.NotMade();

            // Weights total 20: 0.15 is likeliest at 5 in 20, 0.5 rarest at 1 in 20.
            var val = new GameDice<float>()
                .Facet(0.05f, 2)
                .Facet(0.07f, 3)
                .Facet(0.12f, 4)
                .Facet(0.15f, 5)
                .Facet(0.25f, 3)
                .Facet(0.4f, 2)
                .Facet(0.5f, 1)
                .Roll();

            var score = val;

            // The rate is passed as rolled, for example 0.12; how it changes tech prices is
            // decided inside GameEconomy.
            Deps.Economy.GetOrDefault?.AddCostChange(GameEconomy.Category.TECHS, val);

            // P0 rounds to a whole percent, so 0.12 shows as 12%, with spacing that depends on the
            // culture.
            var incident = new GameIncident
            {
                ShowType = GameIncidentShowType.TV_NEWS,
                Title = L18N.T("gm.incident.inflation.of.science.title"),
                Description = L18N.T("gm.incident.inflation.of.science.description", RichTexts.Bolded(val.ToString("P0"))),
                Image = "tv@cover-lab-breakout",
                NewsText = new[]
                {
                    L18N.T_RandomOfSerial("gm.incident.inflation.of.science.news"),
                    "  ",
                    L18N.T_RandomOfSerial("gm.incident.inflation.of.science.what.news", 1, RichTexts.Bolded(val.ToString("P0"))),
                    " ",
                    L18N.T_RandomOfSerial("gm.incident.inflation.of.science.end.news", 1, RichTexts.Bolded(val.ToString("P0")))
                }
            };

            Deps.Storyteller.GetOrDefault?.NewIncident(incident);

            // The storyteller message repeats the same percent, bolded and in yellow, after a
            // percent icon.
            Deps.Storyteller.GetOrDefault?.NewIncident(new GameIncident
            {
                ShowType = GameIncidentShowType.STORYTELLER_MESSAGE,
                Title = RichTexts.ICON_PERCENT + " " + L18N.T("gm.incident.inflation.of.science.tell", RichTexts.Colored(RichTexts.Bolded(val.ToString("P0")), Color.yellow)),
            });

            // Score equals the rate, so 0.12 reports 0.12.
            return IncidentMakerResult.Made(score);
        }
    }
}
