/*
 * Factory for an optional radar incident that refills one configured resource. It needs a radar
 * cycle and a set loadResource, and it selects station objects that hold that resource below 97%
 * of capacity and are neither storage for it nor producers of it. The incident's begin action sets
 * the resource in each selected object to its maximum.
 */
using System.Linq;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Act;
using App.Game.Work;
using Common;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Incident.Maker.Factory.Radar {
    [CreateAssetMenu(fileName = nameof(LoadAllObjectsIncidentFactory), menuName = "Game/IncidentFactory/" + nameof(LoadAllObjectsIncidentFactory))]
    public class LoadAllObjectsIncidentFactory : AbstractIncidentFactory {
        [SerializeField]
        private StoryResource loadResource;

        public override IncidentProductionResult Produce() {

            if (Deps.Radar.GetOrDefault?.CurrentCycle == null) return IncidentProductionResult.NotMade();

            if (!loadResource) return IncidentProductionResult.NotMade();

            // The null-conditional access yields null when the station or its object list is
            // missing; the check below treats that like an empty result.
            var loadObjects = Deps.SpaceStation.GetOrDefault?.AllObjects?.Where(obj => obj.Resources.Has(loadResource))
                .Where(obj => obj.Resources.GetValueFactor(loadResource) < 0.97F)
                .Where(obj => !obj.IsStorageFor(loadResource))
                .Where(obj => !obj.IsProducerFor(loadResource))
                .ToArray();

            if(loadObjects == null || loadObjects.Length == 0) return IncidentProductionResult.NotMade();

            var linkedLoadResource = RichTexts.Link(loadResource) + loadResource.Title.Bolded();

            var incident = new GameIncident {
                Icon = "resource@" + loadResource.Name,
                Title = L18N.T("gm.incident.load.all.objects.title", linkedLoadResource),
                SubTitle = L18N.T("gm.incident.load.all.objects.subtitle", linkedLoadResource),
                BeginAction = new GameAction {
                    CustomAction = () => {

                        // The objects were fixed when the incident was produced; an object that
                        // has since lost the resource fails TryGet and is skipped.
                        loadObjects.ForEach(info => {

                            if(info.Resources.TryGet(loadResource, out var resource)) {
                                resource.Set(info.Resources.GetMax(loadResource));
                            }
                            
                        });
                        
                    }
                },
            };

            return IncidentProductionResult.Made(incident, 0.0f);
        }

        public override Category[] Categories { get; } = new[]{Category.OPTIONAL,};
    }
}
