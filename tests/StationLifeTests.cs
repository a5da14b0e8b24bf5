using System.Linq;
using System.Text.RegularExpressions;
using App;
using Xunit;

namespace Tests
{
    public class StationLifeTests
    {
        [Fact]
        public void AVisitorUsesTheTableThroughTheDayAndLeavesWhenItsStayEnds()
        {
            using (new NewGame())
            {
                var universe = Deps.Universe.Get;
                var moodType = universe.Story.MoodResource;
                // The radio is muted: a call holds the clock until it is answered.
                NewGame.Play("radio.mute true", "visit.new Human 1");
                var visit = universe.Migration.Visits.Last(it => it.IsVisitor && !it.IsCharacter);
                var mood = visit.Resources.Get(moodType).Value;
                var days = visit.VisitDays;

                // Over the day it walks to the table and sits there: the table's session raises its mood.
                NewGame.Play("click FastestToggle", "wait 90");
                Assert.True(visit.Resources.Get(moodType).Value > mood);

                // Each night counts its stay down; the night its stay runs out it leaves the station.
                for (var night = 1; night <= days; night++)
                {
                    // The morning news plays on the TV first. A morning with nothing else to tell may bring a wanted notice
                    // by mail, which holds the clock until it is closed.
                    NewGame.Play("click NextDayButton", "wait 10", "click FastestToggle", "wait 90", "click EmailView/Container/CloseButton", "wait 90");
                    Assert.Equal(days - night, visit.VisitDays);
                    Assert.Contains(visit, universe.Migration.Visits);
                }
                NewGame.Play("click NextDayButton", "wait 1");
                Assert.True(visit.IsFree);
                Assert.DoesNotContain(visit, universe.Migration.Visits);
            }
        }

        [Fact]
        public void TheAuditWindowOfAVisitorListsWhatHappenedToIt()
        {
            using (new NewGame())
            {
                NewGame.Play("visit.new Human 1", "wait 1");
                var visit = Deps.Universe.Get.Migration.Visits.Last(it => it.IsVisitor && !it.IsCharacter);

                // The HUD's visitors button lists the visitors; choosing one selects it on the station, and its stat view
                // kicks it out through the kick-out window.
                NewGame.Play("click Visitors", "click Visits/Item [0]", "wait 1", "click KickOutButton", "click Options/Item [0]", "wait 1");
                Assert.True(visit.IsKickedOut);
                NewGame.Play("click AuditPane", "wait 1");

                Assert.Equal(new[] { "Accept", "KickOut" }, visit.Audit.Select(it => it.Action));
                var look = Player.Program.Look();
                Assert.Contains("Title: " + visit.FullName, look);
                foreach (var record in visit.Audit) Assert.Contains("[" + record.CreatedAt.ToString("HH:mm") + "] " + record.Action, look);
            }
        }

        [Fact]
        public void AFireScaresOffEveryVisitorOfItsBlockAtOnce()
        {
            using (new NewGame())
            {
                NewGame.Play("visit.new Human 6", "click FasterToggle", "wait 20");

                // Fires until the visitors of burning blocks have panicked a few times: each panic sends every visitor of
                // the block off at once, while the frames go on moving the visitors between blocks.
                var log = "";
                for (var i = 0; i < 30 && Regex.Matches(log, "Goal=FEAR_OF_FIRE").Count < 12; i++)
                    log += GameAssets.Log(() => NewGame.Play("gen.fire", "gen.fire", "gen.fire", "wait 10"));
                Assert.Contains("Goal=FEAR_OF_FIRE", log);
                Assert.DoesNotContain("Collection was modified", log);
            }
        }
    }
}
