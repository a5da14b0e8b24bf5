/*
 * Drives the flight board after unlocking the Flights tech. Flights are waited for or requested,
 * then accepted or rejected from the board's buttons. Each is followed until it leaves, and its
 * passengers must join the visits waiting in the CHECKING state. Loops with an upper bound wait on
 * the game's clock so that a flight that never arrives ends the wait instead of hanging.
 */
using System.Linq;
using App;
using App.Game;
using App.Game.Flight;
using Xunit;

namespace Tests
{
    public class FlightTests
    {
        [Fact]
        public void TheBoardListsSpawnedFlightsOneAcceptedLandsOneRejectedLeaves()
        {
            using (new NewGame())
            {
                // The Flights tech (the lab's research) opens the board and its tourist flights, asked for every hour.
                var universe = Deps.Universe.Get;
                universe.Tech.FindTechBySpecName("Flights").Unlock();
                NewGame.Play("click FastestToggle");
                // The loop waits up to 30 one-second steps at the fastest speed and stops once two
                // new flights exist.
                for (var i = 0; i < 30 && universe.FlightBoard.NewFlightCount < 2; i++) NewGame.Play("wait 1");
                NewGame.Play("click FlightBoardButton", "wait 2");
                var flights = universe.FlightBoard.AllFlights.ToList();
                // The first and last NEW flights are different flights only when at least two
                // exist, which the loop above waits for.
                var accepted = flights.First(it => it.State == GameFlightState.NEW);
                var rejected = flights.Last(it => it.State == GameFlightState.NEW);
                Assert.Contains("Spaceship: " + accepted.SpaceShip, Player.Program.Look());
                Assert.Contains("Spaceship: " + rejected.SpaceShip, Player.Program.Look());

                // Board items are addressed by the flight's index in AllFlights, so they follow
                // the same order.
                NewGame.Play($"click Board/Item [{flights.IndexOf(accepted)}]/AcceptButton", $"click Board/Item [{flights.IndexOf(rejected)}]/RejectButton");
                Assert.Equal(GameFlightState.FLYING, accepted.State);
                Assert.Equal(GameFlightState.CANCELED, rejected.State);

                // Back on the station the clock runs: the rejected flight leaves the board, the accepted one lands its
                // passengers, who wait for the check.
                var waiting = universe.Migration.Visits.Count(it => it.State == GamePersonaVisitState.CHECKING);
                NewGame.Play("key Escape", "wait 1");
                Assert.DoesNotContain(rejected, universe.FlightBoard.AllFlights);
                // The loop waits up to 60 seconds while the flight is flying or has arrived.
                // DEPARTING means it has landed and is leaving.
                for (var i = 0; i < 60 && accepted.State is GameFlightState.FLYING or GameFlightState.ARRIVED; i++) NewGame.Play("wait 1");
                Assert.Equal(GameFlightState.DEPARTING, accepted.State);
                // The check uses >= rather than ==, so other visits that enter the checking state
                // meanwhile do not fail the test.
                Assert.True(universe.Migration.Visits.Count(it => it.State == GamePersonaVisitState.CHECKING) >= waiting + accepted.PersonaCount);
            }
        }

        [Fact]
        public void TwoAcceptedFlightsLandingTogetherBothBringTheirPassengers()
        {
            using (new NewGame())
            {
                // Two requests of the same flight time, accepted at the same minute, land together.
                var universe = Deps.Universe.Get;
                universe.Tech.FindTechBySpecName("Flights").Unlock();
                NewGame.Play("click FastestToggle");
                GameFlight[] pair = null;
                // The loop requests tourist flights up to ten times. GroupBy on FlightTime then
                // finds two new flights with the same flight time, and Take(2) picks the pair.
                for (var i = 0; i < 10 && pair == null; i++)
                {
                    NewGame.Play("flights Tourists");
                    pair = universe.FlightBoard.NewFlights.GroupBy(it => it.FlightTime).FirstOrDefault(it => it.Count() > 1)?.Take(2).ToArray();
                }
                NewGame.Play("click FlightBoardButton", "wait 2");
                var flights = universe.FlightBoard.AllFlights.ToList();
                // Both accepts happen in one Play call, so both flights are accepted at the same
                // game minute.
                NewGame.Play($"click Board/Item [{flights.IndexOf(pair[0])}]/AcceptButton", $"click Board/Item [{flights.IndexOf(pair[1])}]/AcceptButton");

                var waiting = universe.Migration.Visits.Count(it => it.State == GamePersonaVisitState.CHECKING);
                NewGame.Play("key Escape");
                for (var i = 0; i < 60 && pair.Any(it => it.State is GameFlightState.FLYING or GameFlightState.ARRIVED); i++) NewGame.Play("wait 1");
                Assert.All(pair, it => Assert.Equal(GameFlightState.DEPARTING, it.State));
                // Both flights' passengers must arrive, so the count rises by at least the sum of
                // their PersonaCount.
                Assert.True(universe.Migration.Visits.Count(it => it.State == GamePersonaVisitState.CHECKING) >= waiting + pair.Sum(it => it.PersonaCount));
            }
        }
    }
}
