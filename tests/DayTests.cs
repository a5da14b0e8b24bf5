/*
 * Plays through the end of a working day and a night at home. The first test follows the
 * end-of-day panel to the next workday, checking the save it makes and the morning news. The
 * second advances the clock past midnight directly and checks that the visitor's day count falls.
 */
using App;
using App.DB.Support;
using App.Game;
using Common.Types;
using Common.UX;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DayTests
    {
        [Fact]
        public void TheEndOfDayPanelLeadsToTheNextWorkDayWithASave()
        {
            using (new NewGame())
            {
                var universe = Deps.Universe.Get;
                var start = universe.Now;
                // At the fastest speed, 90 seconds of play reach the finish hour.
                NewGame.Play("click FastestToggle", "wait 90");

                // At the finish hour the station closes and the panel holds the clock with the day's summary.
                Assert.True(universe.IsPaused);
                Assert.Equal(universe.Story.WorkDayFinishHour, universe.Now.Hour);
                // The day's summary shows its number bold and in cyan, inside the localized
                // end-of-day message.
                Assert.Contains("MainText: " + L18N.T("gm.end.of.day.message", RichTexts.Colored(RichTexts.Bolded(1), Color.cyan)), Player.Program.Look());
                var now = universe.Now;
                Player.Program.Execute("wait 5");
                // Five more seconds leave the time unchanged, which shows the panel holds the
                // clock.
                Assert.Equal(now, universe.Now);

                Player.Program.Execute("click NextDayButton");
                // Add(0, 0, 1) gives the date one day after the start. The tuple then checks the
                // day, the month, the start hour and minute 0 at once.
                var next = start.Add(0, 0, 1);
                Assert.Equal((next.Day, next.Month, universe.Story.WorkDayStartHour, 0), (universe.Now.Day, universe.Now.Month, universe.Now.Hour, universe.Now.Minute));
                Assert.Equal(1, universe.DayLeft);
                Assert.Equal(GameUniverseMode.FREE, universe.Mode);
                // The first save slot must record one day left and the new day's date.
                var saved = Object.FindObjectOfType<SaveManager>(true).Slots[0].Stats;
                Assert.Equal((1, next.Day), (saved.DayLeft, saved.Date.Day));
                // The morning news plays first on the TV, which holds the clock; skipped, it leaves to the station.
                Player.Program.Execute("wait 4");
                Player.Program.Execute("click SkipButton");
                Player.Program.Execute("wait 1");
                Assert.False(universe.IsPaused);
                Assert.DoesNotContain("MainText:", Player.Program.Look());
            }
        }

        [Fact]
        public void TheNightRunningPastMidnightEndsTheVisitorsDayAsSleepDoes()
        {
            using (new NewGame())
            {
                var universe = Deps.Universe.Get;
                var visit = Deps.Protagonist.Get.Visit;
                var days = visit.VisitDays;
                var start = universe.Now;

                // At home no end-of-day panel holds the date; the clock runs on through midnight.
                foreach (var line in new[] { "wait 1", "click HomeButton", "wait 1" }) Player.Program.Execute(line);
                universe.Unpause();
                // The universe is updated by 19 game hours' worth of real seconds, which runs the
                // clock past midnight.
                universe.Update(19 * universe.Story.RealSecondsInHour);
                Assert.Equal(start.Add(0, 0, 1).Day, universe.Now.Day);
                // The visitor's remaining days fall by one, as they would after sleeping.
                Assert.Equal(days - 1, visit.VisitDays);
            }
        }
    }
}
