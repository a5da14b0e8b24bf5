/*
 * Tests hiring and firing visitors on the station. A visitor is spawned by a console command,
 * picked in the HUD's visitors list by the Select helper, hired through its stat view, and later
 * fired. The checks follow the money, the work contract, the salary paid at the day's end and, for
 * a receptionist, the desk it works at.
 */
using System.Linq;
using App;
using App.DataTypes.Story;
using App.Game;
using App.Game.Visit.Goal;
using App.Systems;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StaffTests
    {
        /// <summary>
        /// Finds the visit's index among the Visits list view's items and clicks that item.
        /// FindIndex gives -1 when the visit is not listed, so the click misses and the Same check
        /// fails.
        /// </summary>
        private static void Select(GamePersonaVisit visit)
        {
            NewGame.Play("click Visitors", "wait 1");
            var visits = Object.FindObjectsOfType<Common.UX.ListView>().First(it => it.name == "Visits").Items.ToList();
            NewGame.Play($"click Visits/Item [{visits.FindIndex(it => it.Value == visit)}]", "wait 1");
            Assert.Same(visit, SelectableHolder.InspectedSelectedObject);
        }

        [Fact]
        public void AVisitorHiredThroughItsStatViewIsPaidAtTheDaysEndAndFired()
        {
            using (new NewGame())
            {
                var universe = Deps.Universe.Get;
                var protagonist = Deps.Protagonist.Get;
                var money = protagonist.Resources.Get(Resources.Load<StoryResource>("Resources/Money"));
                // A visitor on the station, chosen in the HUD's visitors list, shows its stat view.
                NewGame.Play("visit.new Human 1", "wait 3");
                // The last visit that is a visitor and not a story character is the one just
                // spawned.
                var visit = universe.Migration.Visits.Last(it => it.IsVisitor && !it.IsCharacter);
                Select(visit);
                NewGame.Play("click HireButton", "wait 1");
                var before = money.Value;
                NewGame.Play("click Specs/Item [0]", "wait 1");
                var contract = visit.WorkContract;
                Assert.NotNull(contract);
                // Hiring takes exactly the story's hire cost in money.
                Assert.Equal(before - universe.StoryUniverse.WorkGameplay.HireCost.Get(money.Type).Value, money.Value);
                Assert.Contains("Salary: " + contract.Salary.Links("  "), Player.Program.Look());

                // The salary is paid when the day ends.
                var outcome = protagonist.Stats.Outcome.Get(money.Type)?.Value ?? 0;
                NewGame.Play("click FastestToggle", "wait 90", "click NextDayButton", "wait 1");
                // The outcome drops by exactly the salary. For example, an outcome of 0 and a
                // salary of 20 read -20.
                Assert.Equal(outcome - contract.Salary.Get(money.Type).Value, protagonist.Stats.Outcome.Get(money.Type).Value);

                Select(visit);
                NewGame.Play("click FireButton", "wait 1", "click Options/Item [0]", "wait 1");
                Assert.Null(visit.WorkContract);
                // Firing clears the contract both on the visit and in HumanResources.
                Assert.Null(universe.HumanResources.FindContractOf(visit));
            }
        }

        [Fact]
        public void AHiredReceptionistWorksAtAReceptionDeskWhoseStatViewFiresIt()
        {
            using (new NewGame())
            {
                var universe = Deps.Universe.Get;
                NewGame.BuildReceptionDesk();
                var desk = universe.SpaceStation.AllObjects.Single(it => it.Type.name == "Reception");
                NewGame.Play("visit.new Human 1", "wait 3");
                var visit = universe.Migration.Visits.Last(it => it.IsVisitor && !it.IsCharacter);
                Select(visit);
                // The new hire is assigned to the reception desk by clicking that object.
                NewGame.Play("click HireButton", "wait 1", "click Specs/Item [0]", "click Object [Reception]*", "wait 1");

                // From an hour before its shift (9:00) the receptionist works at the desk.
                NewGame.Play("click FasterToggle", "wait 40");
                // After the wait at the faster speed, the visit's current target must be the work
                // goal at that same desk.
                Assert.Same(Goals.WORK, visit.CurrentTarget?.Goal);
                Assert.Same(desk, visit.CurrentTarget.Object);
                NewGame.Play("click fireButton", "wait 1", "click Options/Item [0]", "wait 1");
                Assert.Null(visit.WorkContract);
            }
        }
    }
}
