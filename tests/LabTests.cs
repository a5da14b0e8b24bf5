/*
 * Tests the laboratory and the radar by playing through command strings inside a NewGame scope.
 * Tech tests read a tech by its spec name, press through the lab's nodes and its research button,
 * and check the fee taken, the progress shown as a percentage, and the unlocks. Radar tests follow
 * one cycle from SEARCHING through SEARCHED to DONE and check which of its signals stay as
 * incidents. Money is read afresh from the protagonist's resources on every use, so a reading
 * before and after a step gives that step's change.
 */
using System.Linq;
using App;
using App.DataTypes.Story;
using App.Game.Incident;
using App.Game.Radar;
using App.Game.Support;
using App.Systems;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LabTests
    {
        /// <summary>
        /// Loads the Money resource asset and returns the protagonist's current amount on each
        /// read, with no cached value.
        /// </summary>
        private static int Money => Deps.Protagonist.Get.Resources.Get(Resources.Load<StoryResource>("Resources/Money")).Value;

        [Fact]
        public void ResearchPaysItsFeeGainsPointsWithGameTimeAndUnlocksWhenFull()
        {
            using (new NewGame())
            {
                var laboratory = Deps.Universe.Get.Tech.FindTechBySpecName("Laboratory");
                // The fee is the Money entry of the tech's costs, read before research so the drop
                // in money can be compared to it.
                var fee = GameCosts.Of(laboratory).Get(Resources.Load<StoryResource>("Resources/Money")).Value;
                var money = Money;
                NewGame.Play("wait 1", "click LabButton", "wait 1", "click Item [1]", "click Node [Laboratory]", "wait 1", "click ResearchButton");
                Assert.True(laboratory.IsResearching);
                Assert.Equal(money - fee, Money);

                // Research closes the tech's window; the first Escape clears the selected tech, the second leaves the lab.
                NewGame.Play("key Escape", "wait 1", "key Escape", "wait 60");
                // Sixty units of game time must give partial progress: at least one point and
                // fewer than the tech's complexity, so research neither stalled nor finished.
                Assert.InRange(laboratory.ResearchingPoints, 1, laboratory.GetComplexity() - 1);
                NewGame.Play("click LabButton", "wait 1", "click Node [Laboratory]", "wait 1", "point Researching");
                // The shown percentage is integer points times 100 divided by complexity. For
                // example, 30 points of a complexity-120 tech show 25%.
                Assert.Contains($"{laboratory.ResearchingPoints * 100 / laboratory.GetComplexity()}%", Player.Program.Look());

                // The fastest speed lets the rest of the research finish within the wait.
                // Unlocking the Laboratory also opens the constructor element.
                NewGame.Play("click ClosePane", "key Escape", "wait 1", "click FastestToggle", "wait 85");
                Assert.True(laboratory.IsUnlocked);
                Assert.True(Deps.Universe.Get.IsOpenedElement("constructor"));
            }
        }

        [Fact]
        public void EscapeInTheLabClosesTheTechWindowBeforeItLeaves()
        {
            using (new NewGame())
            {
                // The window's title line starts with the tech title and " - ", so the check
                // matches that prefix and lets the rest of the line vary.
                var title = Deps.Universe.Get.Tech.FindTechBySpecName("Laboratory").Spec.Title + " - ";
                NewGame.Play("wait 1", "click LabButton", "wait 1", "click Item [1]", "click Node [Laboratory]", "wait 1");
                Assert.Contains("Title: " + title, Player.Program.Look());
                NewGame.Play("key Escape", "wait 1");
                Assert.DoesNotContain("Title: " + title, Player.Program.Look());
                // The first Escape only closes the tech window and stays in the lab. The second
                // one returns to the station, and no title line is left behind.
                Assert.True(Navigator.Current.IsScreen("lab"));
                NewGame.Play("key Escape", "wait 1");
                Assert.True(Navigator.Current.IsScreen("space_station"));
                Assert.DoesNotContain("Title: " + title, Player.Program.Look());
            }
        }

        [Fact]
        public void ATechWhoseFeeIsNotInHandIsRefused()
        {
            using (new NewGame())
            {
                var flights = Deps.Universe.Get.Tech.FindTechBySpecName("Flights");
                var money = Money;
                NewGame.Play("wait 1", "click LabButton", "wait 1", "click Node [Flights]", "wait 1");
                // Its unlocks: the Flight board element with its title.
                Assert.Contains($"Text: <b>{StoryElement.Get("Flight Board").Title}</b>\n", Player.Program.Look());
                // An empty bold tag would mean an unlock shown without its title.
                Assert.DoesNotContain("Text: <b></b>", Player.Program.Look());
                NewGame.Play("click ResearchButton", "wait 1");
                Assert.False(flights.IsResearching);
                // A refused research leaves the tech not researching and the money unchanged, so
                // no fee was taken.
                Assert.Equal(money, Money);
                // Only the localized message's text before its first brace is matched, because the
                // part after it is filled in when the message is shown.
                Assert.Contains(Common.Types.L18N.T("gm.not.enough.res.what.msg").Split('{')[0], Player.Program.Look());
            }
        }

        [Fact]
        public void ARadarCycleFindsSignalsAndTheChosenOneStartsTheNext()
        {
            using (new NewGame())
            {
                var radar = Deps.Radar.Get;
                NewGame.Play("wait 1", "click LabButton", "wait 1", "click Item [2]", "wait 1");
                Assert.Contains("Number: 1", Player.Program.Look());
                var cycle = radar.CurrentCycle;

                // Game time advances the cycle; the console's radar.done finishes it.
                NewGame.Play("key Escape", "wait 60");
                // The cycle must be only partly ready after the wait, between 1% and 95%, so game
                // time advanced it without finishing it.
                Assert.InRange(cycle.Ready, 0.01f, 0.95f);
                NewGame.Play("radar.done", "wait 1");
                Assert.Equal(GameRadarCycleStatus.SEARCHED, cycle.Status);
                var storyteller = GameStoryteller.Get();
                // Signal uids are resolved to incidents through the storyteller. A uid that does
                // not resolve becomes null, which fails the Title check below.
                var signals = cycle.Signals.Select(uid => storyteller.TryFindByUid(uid, out var it) ? it : null).ToArray();
                Assert.NotEmpty(signals);
                var look = Player.Program.Look();
                Assert.All(signals, it => Assert.Contains(it.Title, look));

                // Clicking the first signal twice chooses it. The cycle turns DONE, only the
                // chosen signal stays an incident, and cycle 2 starts searching.
                NewGame.Play("click Item [0]", "click Item [0]", "wait 1");
                Assert.Equal(GameRadarCycleStatus.DONE, cycle.Status);
                Assert.Equal(signals[0].Uid, cycle.ChosenSignal);
                Assert.Contains(signals[0], storyteller.Incidents);
                Assert.All(signals.Skip(1), it => Assert.False(storyteller.TryFindByUid(it.Uid, out _)));
                Assert.Equal(2, radar.CurrentCycle.Number);
                Assert.Equal(GameRadarCycleStatus.SEARCHING, radar.CurrentCycle.Status);

                // The chosen signal calls by radio: its caller and its own lines.
                NewGame.Play("wait 30");
                look = Player.Program.Look();
                Assert.Contains("Text: " + signals[0].NewsText[0], look);
                // The radio call must show the signal's own news line in place of a generic caller
                // line.
                Assert.DoesNotContain("Text: Who?", look);
            }
        }

        [Fact]
        public void APausedCycleIsNotSearchedOffTheHour()
        {
            using (new NewGame())
            {
                var radar = Deps.Radar.Get;
                NewGame.Play("wait 1", "click LabButton", "wait 1", "click Item [2]", "wait 1", "click GalacticRadar/PauseButton", "key Escape");
                var cycle = radar.CurrentCycle;
                Assert.Equal(GameRadarCycleStatus.PAUSED, cycle.Status);
                // The full iteration amount would complete a running cycle, so the status must
                // still be PAUSED after the wait.
                Deps.Protagonist.Get.Resources.Inc(radar.IterationResource, cycle.MaxIterationAmount);
                NewGame.Play("wait 3");
                Assert.Equal(GameRadarCycleStatus.PAUSED, cycle.Status);
            }
        }

        [Fact]
        public void FinishingASearchedCycleAgainKeepsItsSignals()
        {
            using (new NewGame())
            {
                NewGame.Play("wait 1", "radar.done");
                var cycle = Deps.Radar.Get.CurrentCycle;
                // The same list is compared after a second radar.done: finishing an already
                // searched cycle must not produce new signals.
                var signals = cycle.Signals;
                Assert.NotEmpty(signals);
                NewGame.Play("radar.done");
                Assert.Equal(signals, cycle.Signals);
            }
        }

        [Fact]
        public void CorporateConnectionsSellsASearchedCycleForItsAwardOnce()
        {
            using (new NewGame())
            {
                // The cycle's iterations, as game hours bring them; a minute on it is searched, with its award.
                var radar = Deps.Radar.Get;
                var cycle = radar.CurrentCycle;
                // The full iteration amount is given at once, so the cycle completes during the
                // first wait.
                Deps.Protagonist.Get.Resources.Inc(radar.IterationResource, cycle.MaxIterationAmount);
                NewGame.Play("wait 3", "click LabButton", "wait 1",
                    "click Node [Corporate Connections]", "click ResearchButton", "wait 1", "tech.unlock", "wait 1");
                Assert.Equal(GameRadarCycleStatus.SEARCHED, cycle.Status);
                Assert.True(Deps.Universe.Get.IsOpenedElement("Corporate Connections"));

                NewGame.Play("click TechMenu/Item [2]", "click ChooseButton", "wait 1");
                // The expected line is the localized sell label with the award's links joined by
                // two spaces, followed by the platform newline.
                Assert.Contains($"ExtraText: {Common.Types.L18N.T("gm.radar.sell.what.label", cycle.AwardWithoutChoose.Links("  "))}{System.Environment.NewLine}", Player.Program.Look());
                var money = Money;
                NewGame.Play("click SellButton", "click Buttons/Item [0]", "wait 1");
                Assert.Equal(GameRadarCycleStatus.DONE, cycle.Status);
                // Selling sets the cycle DONE and adds its award's Money exactly once.
                Assert.Equal(money + cycle.AwardWithoutChoose.Get(Resources.Load<StoryResource>("Resources/Money")).Value, Money);
            }
        }

        [Fact]
        public void TheConstructorsSavedLookIsTheProtagonists()
        {
            using (new NewGame())
            {
                var protagonist = Deps.Protagonist.Get;
                // The sleep screen offers the constructor once the Laboratory has opened it.
                NewGame.Play("wait 1", "tech.unlock.all", "time.hour+ 12", "click HomeButton", "wait 1", "click Bed", "click Item [0]", "wait 1");
                Assert.True(Navigator.Current.IsScreen("sleep"));
                // Sleep is ended directly on its controller instead of waiting it out.
                Object.FindObjectOfType<GameInSleepController>().FinishSleeping();
                NewGame.Play("click ConstructorButton", "wait 1");
                Assert.True(Navigator.Current.IsScreen("constructor"));
                var head = protagonist.Visit.Result.Params.head;
                NewGame.Play("click Next", "click SaveButton", "wait 1");
                // One Next flips head between its two values; for example, a head of 0 becomes 1.
                Assert.Equal(1 - head, protagonist.Visit.Result.Params.head);
                // The protagonist's saved data must carry the same head, so the new look persists.
                Assert.Equal(protagonist.Visit.Result.Params.head, protagonist.ToData().ResultParams.head);
                // Opened again once the sleep screen offers it, the race list still shows the race.
                NewGame.Play("wait 8", "click ConstructorButton", "wait 1");
                Assert.Contains("Caption: Human", Player.Program.Look());
            }
        }
    }
}
