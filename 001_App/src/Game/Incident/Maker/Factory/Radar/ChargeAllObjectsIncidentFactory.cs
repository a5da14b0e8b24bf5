/*
 * Builds a radar incident that refills the battery resource of station objects that run on
 * batteries but are not full. Produce declines without a current radar cycle. It then collects the
 * qualifying objects into an array, which the begin action later walks to top each one up to its
 * maximum.
 */
using System.Linq;
using App.DataTypes.Story;
using App.Game.Act;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Incident.Maker.Factory.Radar
{
    [CreateAssetMenu(fileName = "ChargeAllObjectsIncidentFactory",
        menuName = "Game/IncidentFactory/ChargeAllObjectsIncidentFactory")]
    public class ChargeAllObjectsIncidentFactory : AbstractIncidentFactory
    {
        public override Category[] Categories { get; } = {
            Category.ALL_STATION_OBJECTS
        };

        public override IncidentProductionResult Produce()
        {
            if (Deps.Radar.GetOrDefault?.CurrentCycle == null)
            {
                return IncidentProductionResult.NotMade();
            }

            StoryResource batteryResource = StoryResource.Battery;

            // The null-conditional covers the whole chain, so a missing station yields null rather
            // than an empty array, and the check below handles that. Objects at 0.97 of their
            // maximum or above count as charged, and battery stores and producers are left out.
            var chargeObjects = Deps.SpaceStation.GetOrDefault
                ?.AllObjects
                .Where(obj => obj.Resources.Has(batteryResource))
                .Where(obj => obj.Resources.GetValueFactor(batteryResource) < 0.97f)
                .Where(obj => !obj.IsStorageFor(batteryResource))
                .Where(obj => !obj.IsProducerFor(batteryResource))
                .ToArray();

            if (chargeObjects == null || chargeObjects.Length == 0)
            {
                return IncidentProductionResult.NotMade();
            }

            var incidents = new GameIncident()
            {
                Icon = "ui@battery-aa",
                Title = L18N.T("gm.incident.charge.all.objects.title"),
                SubTitle = L18N.T("gm.incident.charge.all.objects.subtitle", RichTexts.Bolded(chargeObjects.Length)),
                BeginAction = new GameAction
                {
                    CustomAction = () =>
                    {
                        chargeObjects.ForEach(info =>
                        {
                            // TryGet skips any object that no longer holds the resource by the
                            // time the incident begins.
                            if (info.Resources.TryGet(batteryResource, out var resource))
                            {
                                resource.Set(
                                    info.Resources.GetMax(batteryResource)
                                );
                            }
                        });
                    }
                }
            };

            return IncidentProductionResult.Made(incidents);
        }
    }
}
