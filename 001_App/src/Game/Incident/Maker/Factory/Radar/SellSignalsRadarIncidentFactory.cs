/*
 * Factory for an optional radar incident that pays money for signals. The payout is the current
 * radar cycle number times a weighted roll, then varied by up to 10% either way, and it is given
 * as income when the incident begins. No incident is made outside a radar cycle.
 */
using App.BehaviourX;
using App.DataTypes.Story;
using App.Game.Act;
using App.Game.Radar;
using Common;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Incident.Maker.Factory.Radar {
    [CreateAssetMenu(fileName = nameof(SellSignalsRadarIncidentFactory), menuName = "Game/IncidentFactory/" + nameof(SellSignalsRadarIncidentFactory))]
    public class SellSignalsRadarIncidentFactory : AbstractIncidentFactory {

        public override IncidentProductionResult Produce() {

            var currentCycle = Deps.Radar.GetOrDefault?.CurrentCycle;

            if (currentCycle == null) return IncidentProductionResult.NotMade();
            
            // The five facets have weights 1, 2, 3, 2 and 1, so 1000 is the most likely roll. For
            // example, cycle 2 with a roll of 1000 gives a base of 2000.
            var basePrice = currentCycle.Number * new GameDice<int>().Facet(500, weightFactor: 1).Facet(750, weightFactor: 2).Facet(1000, weightFactor: 3).Facet(2000, weightFactor: 2).Facet(4000, weightFactor: 1).Roll();

            var priceResources = GameResources.Of(StoryResource.Money, basePrice);
            // The amount is scaled by a random factor between 0.9 and 1.1, so the base of 2000
            // above pays between 1800 and 2200.
            priceResources.Mul(1.0F + GameRandom.Default.Range(-0.1F, 0.1F));

            var incident = new GameIncident {
                Icon = "ui@coin-stack",
                Title = L18N.T("gm.incident.radar.sell.signals.title"),
                SubTitle = L18N.T("gm.incident.radar.sell.signals.desc",
                    priceResources.Links()
                ),
                BeginAction = new GameAction {
                    Income = new GameActionIncome {
                        Resources = priceResources
                    }
                },
            };

            return IncidentProductionResult.Made(incident, 0.0F);
        }

        public override int AmountPer100 { get; } = 10;

        public override Category[] Categories { get; } = new[]{Category.OPTIONAL,};
    }
}
