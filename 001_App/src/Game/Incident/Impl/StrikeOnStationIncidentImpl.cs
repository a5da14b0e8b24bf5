/*
 * Strike incident: on Begin it adds the STRIKE_ON_STATION goal to every migration visit that
 * passes IsFit, and on End it removes that goal from the visits that pass IsFit at that later
 * moment. The "Races", "Visits" and "Works" arguments select the strikers, and both hooks run only
 * when a GameUniverseMigration is registered.
 */
using System;
using System.Linq;
using App.DataTypes;
using App.Game.Visit.Goal;
using Common;
using Common.DI;
using Common.Types;
using Common.Unity.Ext;
using UnityEngine;

namespace App.Game.Incident.Impl {
    [GameIncidentInfo("StrikeOnStation", "Races", "Visits", "Works")]
    public class StrikeOnStationIncidentImpl : AbstractIncidentImpl {
        
        AlienRace[] Races;

        public StrikeOnStationIncidentImpl(GameIncident incident) : base(incident) { }

        /// <summary>
        /// Filters are checked in priority order, and the first non-empty one decides: explicit
        /// visit uids, then work names, then race names. For example, with Visits ["a"] and Races
        /// ["X"], only the visit with uid "a" qualifies, whatever its race. With all three filters
        /// empty, every worker qualifies.
        /// </summary>
        private bool IsFit(GamePersonaVisit visit) {
            var races = GetStrings("Races", Array.Empty<string>());
            var visits = GetStrings("Visits", Array.Empty<string>());
            var works = GetStrings("Works", Array.Empty<string>());
            if(races.Length == 0 && visits.Length == 0 && works.Length == 0) return visit.IsWorker;
            if(visits.Length > 0) return Array.IndexOf(visits, visit.Uid) > -1;
            if(works.Length > 0) {
                var workContract = visit.WorkContract;
                // A visit without a work contract never matches a work filter.
                if(workContract == null) return false;
                // Work names and race names are compared case-insensitively; visit uids are
                // compared exactly by Array.IndexOf.
                return works.Any(workName => string.Equals(workContract.Spec.GetName(), workName, StringComparison.OrdinalIgnoreCase));
            }
            return races.Length == 0 || races.Any(name => string.Equals(visit.Race.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public override string GetTitleInfoText() {
            return L18N.T("gm.strike-at.station.label");
        }

        public override void Begin(GameIncidentAnswer gameIncidentAnswer) {
            Dependency.OnExists<GameUniverseMigration>((instance) => {
                
                foreach (var visit in instance.Visits) {
                    if(IsFit(visit)) {
                        visit.Nature.AddGoal(Goals.STRIKE_ON_STATION);
                    }
                }
            });
        }

        /// <summary>
        /// The filter is evaluated again against the current visits, so a visit that stopped
        /// matching since Begin keeps its goal, and a newly matching one has the goal removed.
        /// </summary>
        public override void End() {
            Dependency.OnExists<GameUniverseMigration>((instance) => {
                
                foreach (var visit in instance.Visits) {

                    if(IsFit(visit)) {
                        visit.Nature.RemoveGoal(Goals.STRIKE_ON_STATION);
                    }
                }
            });
        }
    }
}
