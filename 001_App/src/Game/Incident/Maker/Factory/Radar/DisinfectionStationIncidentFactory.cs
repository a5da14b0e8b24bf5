/*
 * Factory for an optional radar incident that clears parasites from the station. It produces an
 * incident only during a radar cycle and only when more than three parasite visits exist. The
 * incident's begin action disposes of those visits and destroys every station object whose type is
 * one of the configured parasiteHives.
 */
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Act;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;
using Utils = Common.Ext.Utils;

namespace App.Game.Incident.Maker.Factory.Radar {
    [CreateAssetMenu(fileName = nameof(DisinfectionStationIncidentFactory), menuName = "Game/IncidentFactory/" + nameof(DisinfectionStationIncidentFactory))]
    public class DisinfectionStationIncidentFactory : AbstractIncidentFactory {
        [SerializeField]
        private StoryStationObject[] parasiteHives;

        public override IncidentProductionResult Produce() {

            if (Deps.Radar.GetOrDefault?.CurrentCycle == null) return IncidentProductionResult.NotMade();

            var parasiteVisits = new List<GamePersonaVisit>();
            Deps.Universe.Get.Migration.Visits.ForEach(visit => {
                if(visit.IsParasite)
                    parasiteVisits.Add(visit);
            });

            // More than three parasites are required: 3 gives no incident, while 4 produces one
            // that shows the count 4 in its subtitle.
            if(parasiteVisits.Count <= 3) return IncidentProductionResult.NotMade();

            var incident = new GameIncident {
                Icon = "ui@rock-hover",
                Title = L18N.T("gm.incident.disinfection.station.title"),
                SubTitle = L18N.T("gm.incident.disinfection.station.subtitle", parasiteVisits.Count.Bolded()),
                BeginAction = new GameAction {
                    CustomAction = () => {
                        // The list was captured when the incident was produced, so only those
                        // visits are disposed of, even if others have appeared since.
                        parasiteVisits.ForEach(visit => {
                            visit.Dispose();
                        });
                        if (parasiteHives != null && parasiteHives.Length > 0) {
                            // Matching objects are gathered first and destroyed afterwards, so
                            // AllObjects is fully enumerated before any destruction starts.
                            var foundInfos = new List<GameSpaceStation.StationObjectInfo>();
                            foreach (var info in Deps.SpaceStation.Get.AllObjects) {
                                if (parasiteHives.Contains(info.Type)) {
                                    foundInfos.Add(info);
                                }
                            }
                            foundInfos.ForEach(info => {
                                // Each object goes through StartDestroy and then EndDestroy right
                                // away, both with false.
                                info.StartDestroy(false);
                                info.EndDestroy(false);
                            });
                        }
                    }
                },
            };

            return IncidentProductionResult.Made(incident, 0.0f);
        }

        public override Category[] Categories { get; } = new[]{Category.OPTIONAL,};
    }
}
