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
        public void ASelectedObjectShowsItsStrengthAsTheWorldWearsItAndTheRepairRestoresIt()
        {
            using (new NewGame())
            {
                var strength = App.DataTypes.Story.StoryResource.Strength;
                var bed = Deps.SpaceStation.Get.AllObjects.First(it => it.Type.name == "Bed");
                NewGame.Play("click Object [Bed]*", "wait 1");
                // As a fire wears it.
                bed.Resources.Inc(strength, -30);
                NewGame.Play("wait 1");
                Assert.Contains($"strengthView: {bed.Resources.Get(strength).Value}", Player.Program.Look());
                NewGame.Play("object.repair.all", "wait 1");
                Assert.Contains($"strengthView: {bed.Resources.GetMax(strength)}", Player.Program.Look());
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
        public void FiresScareVisitorsOffWithoutAChangedCollectionError()
        {
            using (new NewGame())
            {
                NewGame.Play("visit.new Human 6", "wait 20");

                // Fires until visitors have panicked a few times: a panic walks the visitors of the burning block in the
                // background, while the frames go on moving them between blocks. The clock runs at its normal speed, so
                // the rounds end well before the day does (the panics come from the background passes, which a busy
                // machine runs fewer of per game hour).
                var log = "";
                for (var i = 0; i < 30 && Regex.Matches(log, "Goal=FEAR_OF_FIRE").Count < 12; i++)
                    log += GameAssets.Log(() => NewGame.Play("gen.fire", "gen.fire", "gen.fire", "wait 10"));
                Assert.Contains("Goal=FEAR_OF_FIRE", log);
                Assert.DoesNotContain("Collection was modified", log);
            }
        }

        [Fact]
        public void TheTableMakesItsCabinNoisyAndTheNoiseSystemDrawsItsEffects()
        {
            using (new NewGame())
            {
                // The table's cabin selected, its title shows its levels.
                NewGame.Play("point [Block 'Cabin']", "move 6 0", "key Mouse0", "wait 1");
                Assert.Contains("<link=\"resource:Noise:20\"> 20 <color=#9F9F9FFF>Medium</color>", Player.Program.Look());
                // The effects come from the background passes, which a busy machine runs fewer of per game second.
                for (var i = 0; i < 60 && !UnityEngine.Object.FindObjectsOfType<UnityEngine.SpriteRenderer>(true).Any(it => it.name.StartsWith("LevelEffect")); i++)
                    NewGame.Play("wait 1");
                Assert.Contains(UnityEngine.Object.FindObjectsOfType<UnityEngine.SpriteRenderer>(true), it => it.name.StartsWith("LevelEffect"));
            }
        }

        [Fact]
        public void TrashInAHallBreedsAHive()
        {
            using (new NewGame())
            {
                NewGame.Play("god", "build.fast.mode true", "click BuildButton", "click CategoryPane/Items/Item [1]", "click BlocksPane/Items/Item [0]",
                    "click StationBlock(Clone)", "click CategoryPane/Items/Item [0]", "click BlocksPane/Items/Item [1]", "click StationBlock(Clone)",
                    "click BuildButton", "wait 5");
                var hall = Deps.SpaceStation.Get.AllBlocks.Single(it => it.Type.name == "Hall");
                // Each piece of trash carries 100 parasites: from three in the hall a hive grows there (the low-priority
                // background pass grows it one time in four, and a busy machine skips passes, so the wait is long).
                for (var i = 0; i < 100 && !hall.Objects.Any(it => it.Type.name == "Hive"); i++) NewGame.Play("gen.trash", "wait 2");
                Assert.Contains(hall.Objects, it => it.Type.name == "Hive");
            }
        }
    }
}
