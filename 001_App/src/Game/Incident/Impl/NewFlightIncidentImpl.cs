/*
 * Incident that creates new flights when it begins. It reads the spawner spec name from "Spawner",
 * finds that FlightSpawnerSpec in the content store, asks the universe's migration flow for new
 * flights, and accepts them all when "Accepted" is true.
 */
using System;
using App.DataTypes.Flight;
using App.DB.Support;
using Common.DI;
using Common.Types;

namespace App.Game.Incident.Impl {
    [GameIncidentInfo("NewFlights", "Spawner", "Accepted")]
    public class NewFlightIncidentImpl : AbstractIncidentImpl {

        public NewFlightIncidentImpl(GameIncident incident) : base(incident) { }

        public override string GetTitleInfoText() {
            return L18N.T("gm.new.flights.label");
        }

        public override void Begin(GameIncidentAnswer gameIncidentAnswer) {
            base.Begin(gameIncidentAnswer);
            
            // The work is deferred to OnExists, so it runs only once a universe instance is
            // available.
            Deps.Universe.OnExists(instance => {
                var spawnerSpecName = GetString("Spawner");
                
                // When no content store is available, Apply returns the default null spec, which
                // then fails the check below just as a missing name does.
                var spec = Deps.ContentStore.Apply(store => store.Find<FlightSpawnerSpec>(spawnerSpecName, true), default(FlightSpawnerSpec));
                
                // A missing or unresolved spec stops the incident with an exception that names the
                // requested spawner.
                if (!spec) throw new Exception("Failed to find flight spawner spec (" + spawnerSpecName + ")");
                
                var flights = instance.MigrationFlow.NewFlights(spec);

                // The flag is read once; when false, the flights stay created but unaccepted.
                var accepted = GetBool("Accepted");
                foreach (var flight in flights) {
                    if(accepted) flight.Accept();
                }
            });
        }
    }
}
