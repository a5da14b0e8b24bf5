/*
 * Builds a radar incident that, once begun, removes every visitor flagged as a violator who is not
 * yet arrested. Produce declines when the radar has no current cycle or when no such visit exists.
 * Otherwise it snapshots the matching visits into one list, which both the subtitle count and the
 * deferred begin action use.
 */
using System;
using System.Collections.Generic;
using App.Game.Act;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Incident.Maker.Factory.Radar
{
    [CreateAssetMenu(fileName = "ArrestAllViolatorsIncidentFactory",
        menuName = "Game/IncidentFactory/ArrestAllViolatorsIncidentFactory")]
    public class ArrestAllViolatorsIncidentFactory : AbstractIncidentFactory
    {
        public override Category[] Categories { get; } = {
            Category.ALL_VISITS
        };

        public override IncidentProductionResult Produce()
        {
            if (Deps.Radar.GetOrDefault?.CurrentCycle == null)
            {
                return IncidentProductionResult.NotMade();
            }

            // The action closure captures this list, so visits that become violators after
            // production are not included when the incident begins.
            var violatorsVisits = new List<GamePersonaVisit>();
            
            Deps.Universe.Get.Migration.Visits.ForEach(visit =>
            {
                if (visit.IsViolator && !visit.IsArrested)
                {
                    violatorsVisits.Add(visit);
                }
            });

            if (violatorsVisits.Count == 0)
            {
                return IncidentProductionResult.NotMade();
            }

            var incident = new GameIncident
            {
                Icon = "ui@handcuffs",
                Title = L18N.T("gm.incident.arrest.all.violators.title"),
                SubTitle = L18N.T("gm.incident.arrest.all.violators.subtitle", RichTexts.Bolded(violatorsVisits.Count)),
                BeginAction = new GameAction
                {
                    CustomAction = () =>
                    {
                        violatorsVisits.ForEach(visit =>
                        {
                            // A null result from MoveToIsolator is treated as a failure to
                            // isolate, and the visit is kicked out instead.
                            if(visit.MoveToIsolator() == null) {
                                visit.KickOut();
                            }
                        });
                    }
                }
            };
            
            return IncidentProductionResult.Made(incident);
        }
    }
}
