/*
 * Builds a TV-news incident that lowers tech costs by a rolled fraction. Produce rolls the
 * deflation and declines if combining it with current tech inflation would push the total below
 * -0.6. Otherwise it puts the same rolled value into the texts and into the begin action, which
 * records a negative cost change.
 */
using App.Game.Act;
using Common;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Incident.Maker.Factory.Radar
{
    [CreateAssetMenu(fileName = "DeflationInScienceIncidentFactory",
        menuName = "Game/IncidentFactory/DeflationInScienceIncidentFactory")]
    public class DeflationInScienceIncidentFactory : AbstractIncidentFactory
    {
        public override Category[] Categories { get; } = {
            Category.ALL_SCIENCES
        };

        public override int AmountPer100 { get; } = 6;

        public override IncidentProductionResult Produce()
        {
            // The roll happens before the inflation check, and one value is shared by every text
            // and the action, so the shown percent matches the applied change.
            var deflation = new GameDice<float>()
                .Facet(0.03f, 2)
                .Facet(0.05f, 5)
                .Facet(0.07f, 4)
                .Facet(0.1f, 3)
                .Facet(0.2f, 2)
                .Facet(0.3f, 1)
                .Roll();

            var inflation = Deps.Economy.Get.CalculateTotalInflation(GameEconomy.Category.TECHS);

            // Example: inflation -0.4 with a roll of 0.3 gives -0.7, which is below the floor, so
            // nothing is made; with a roll of 0.1 it gives -0.5 and the incident goes ahead.
            if (inflation - deflation < -0.6f)
            {
                return IncidentProductionResult.NotMade();
            }
            
            var incident = new GameIncident
            {
                ShowType = GameIncidentShowType.TV_NEWS,
                Title = L18N.T("gm.incident.deflation.of.science.title"),
                SubTitle = L18N.T("gm.incident.deflation.of.science.subtitle", RichTexts.Bolded(deflation.ToString("P0"))),
                Description = L18N.T("gm.incident.deflation.of.science.description", RichTexts.Bolded(deflation.ToString("P0"))),
                Image = "tv@cover-lab-breakout",
                Icon = "blueprint-roll",
                NewsText = new []
                {
                    L18N.T_RandomOfSerial("gm.incident.deflation.of.science.news", 1),
                    "  ",
                    L18N.T_RandomOfSerial("gm.incident.deflation.of.science.what.news", 1, RichTexts.Bolded(deflation.ToString("P0")))
                },
                BeginAction = new GameAction
                {
                    CustomAction = () =>
                    {
                        Deps.Economy.GetOrDefault?.AddCostChange(GameEconomy.Category.TECHS, -deflation);
                    }
                }
            };
            
            return IncidentProductionResult.Made(incident);
        }
    }
}
