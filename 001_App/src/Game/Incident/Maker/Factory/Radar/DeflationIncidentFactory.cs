/*
 * Builds a TV-news incident that lowers station object costs by a rolled fraction. The fraction
 * comes from facets between 0.03 and 0.3 and is checked against current station object inflation.
 * It is then reused for the subtitle, the description, the second news line and the begin action,
 * which adds it as a negative cost change.
 */
using App.Game.Act;
using Common;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Incident.Maker.Factory.Radar
{
    [CreateAssetMenu(fileName = "DeflationIncidentFactory",
        menuName = "Game/IncidentFactory/DeflationIncidentFactory")]
    public class DeflationIncidentFactory : AbstractIncidentFactory
    {
        public override Category[] Categories { get; } = {
            Category.ALL_STATION_OBJECTS,
        };

        public override int AmountPer100 { get; } = 7;

        public override IncidentProductionResult Produce()
        {
            var deflation = new GameDice<float>()
                .Facet(0.03f, 2)
                .Facet(0.05f, 5)
                .Facet(0.07f, 4)
                .Facet(0.1f, 3)
                .Facet(0.2f, 2)
                .Facet(0.3f, 1)
                .Roll();

            var inflation = Deps.Economy.Get.CalculateTotalInflation(GameEconomy.Category.STATION_OBJECTS);

            // This keeps the total change from sinking under -0.6: inflation -0.5 with deflation
            // 0.2 gives -0.7 and is rejected, while deflation 0.05 gives -0.55 and passes.
            if (inflation - deflation < -0.6f)
            {
                return IncidentProductionResult.NotMade();
            }

            var incident = new GameIncident
            {
                ShowType = GameIncidentShowType.TV_NEWS,
                Title = L18N.T("gm.incident.deflation.of.objects.title"),
                SubTitle = L18N.T("gm.incident.deflation.of.objects.subtitle", RichTexts.Bolded(deflation.ToString("P0"))),
                Description = L18N.T("gm.incident.deflation.of.objects.description", RichTexts.Bolded(deflation.ToString("P0"))),
                Image = "tv@cover-taozone-logo",
                Icon = "golden-percent",
                NewsText = new []
                {
                    L18N.T_RandomOfSerial("gm.incident.deflation.of.objects.news", 1),
                    "  ",
                    L18N.T_RandomOfSerial("gm.incident.deflation.of.objects.what.news", 1, RichTexts.Bolded(deflation.ToString("P0")))
                },
                BeginAction = new GameAction
                {
                    CustomAction = () =>
                    {
                        // The economy is looked up again when the incident begins, and the change
                        // is skipped if it is unavailable at that point.
                        Deps.Economy.GetOrDefault?.AddCostChange(GameEconomy.Category.STATION_OBJECTS, -deflation);
                    }
                }
            };

            return IncidentProductionResult.Made(incident);
        }
    }
}
