/*
 * Drives a new game through console lines to check incidents: TV news, radio calls, the two
 * game-over endings and the beggar-call maker. Each test opens a NewGame and closes the first
 * pane, spawns an incident or tells news by name, then checks the navigator's screen, the
 * incident's state, the pause flag, the achievements or the save file. The Incident helper finds a
 * spawned incident by its spawner's name, so it only works after the line that spawned it has run.
 */
using System.IO;
using System.Linq;
using App;
using App.DataTypes.Story;
using App.Game.Incident;
using App.Game.Radio;
using App.Systems;
using App.View;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class IncidentTests
    {
        /// <summary>
        /// Single throws if no incident, or more than one, has that spawner name; an incident
        /// without a spawner counts as no match through the ?. operator.
        /// </summary>
        private static GameIncident Incident(string spawner) => GameStoryteller.Get().Incidents.Single(it => it.Spawner?.name == spawner);

        [Fact]
        public void ATvIncidentPlaysItsNewsAndBeginsBackOnTheStation()
        {
            using (new NewGame())
            {
                NewGame.Play("wait 1", "click ClosePane", "incident MorningNews", "wait 1");
                var incident = Incident("MorningNews");
                Assert.True(Navigator.Current.IsScreen("tv"));
                Assert.True(Deps.Universe.Get.IsPaused);

                // The host reads the news beside its card, a line at a time.
                var seen = "";
                // Eight one-second waits, each Look appended, because the host shows the news a
                // line at a time and one look would see only the current line.
                for (var i = 0; i < 8; i++)
                {
                    NewGame.Play("wait 1");
                    seen += Player.Program.Look();
                }
                // The TV host's character visit must have a shown result once the news has played.
                Assert.True(Deps.Universe.Get.GetCharacterVisit(StoryCharacter.ByName("TV-Host")).Result.IsShown());
                Assert.Contains(incident.Title, seen);
                Assert.Contains(incident.NewsText[0], seen);

                // The news over, the incident has begun and the station's clock runs again.
                NewGame.Play("wait 10");
                Assert.True(Navigator.Current.IsScreen("space_station"));
                Assert.Equal(GameIncidentState.STARTED, incident.State);
                Assert.False(Deps.Universe.Get.IsPaused);
            }
        }

        [Fact]
        public void ARadioAnswerWithAResultTextEndsTheCallAndTheNextIncidentShows()
        {
            using (new NewGame())
            {
                NewGame.Play("wait 1", "click ClosePane", "incident _InspectorCall", "wait 2", "click AnswerButton", "wait 3");
                // Looked up while the call runs, so the incident is still in the storyteller's
                // list and its answers can be read.
                var incident = Incident("_InspectorCall");
                // The caller's two lines, then its answers: the first one has a result text.
                NewGame.Play("click Item [0]", "wait 3", "click Item [0]", "wait 3");
                Assert.Equal(GameIncidentState.STARTED, incident.State);
                Assert.Contains(incident.Answers[0].ResultText, Player.Program.Look());
                NewGame.Play("click Item [0]", "wait 2");
                // The answer that follows the result text ends the call, and the incident leaves
                // the storyteller's list.
                Assert.DoesNotContain(incident, GameStoryteller.Get().Incidents);

                NewGame.Play("incident MorningNews", "wait 1");
                Assert.True(Navigator.Current.IsScreen("tv"));
            }
        }

        [Fact]
        public void TheGameOverExitSavesTheEndedRun()
        {
            using (new NewGame())
            {
                // Money far below zero crosses the not-good-news threshold: its news ends the game.
                NewGame.Play("wait 1", "click ClosePane", "tell.via NotGoodNews");
                // With the starting money the first NotGoodNews tell opens no news, so the TV
                // screen is not shown.
                Assert.False(Navigator.Current.IsScreen("tv"));
                NewGame.Play("money+ -1500", "tell.via NotGoodNews", "wait 5", "click SkipButton", "wait 3");
                Assert.True(Navigator.Current.IsScreen("game_over_fired"));
                Assert.True(Deps.AchievementManager.Get.IsAchieved("not_good_news"));

                // The ending's movie skipped, the exit saves the run as over and returns to the Menu.
                NewGame.Play("click SkipButton", "wait 3", "click ExitButton", "wait 3");
                Assert.Equal("Menu", SceneManager.GetActiveScene().name);
                // Searches every folder under Saves for Slot-0.save; Single also asserts that
                // exactly one such file exists.
                var saves = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Saves"), "Slot-0.save", SearchOption.AllDirectories);
                Assert.Contains("\"GameOver\"", File.ReadAllText(saves.Single()));
            }
        }

        [Fact]
        public void BadNewsEndsTheGameOnceMoneyAndMoodAreBothBelowZero()
        {
            using (new NewGame())
            {
                // Both conditions are set before the news is told: Mood lowered by 70 and money by
                // 1500.
                NewGame.Play("wait 1", "click ClosePane", "res+ Mood -70", "money+ -1500", "tell.via BadNews", "wait 5", "click SkipButton", "wait 3");
                Assert.True(Navigator.Current.IsScreen("game_over_fired"));
                Assert.True(Deps.AchievementManager.Get.IsAchieved("bad_news"));
            }
        }

        [Fact]
        public void ACallSentWhileTheIgnoredOneSlidesOutRingsAndANextPressedWhileTypingKeepsTheLineInTheTranscript()
        {
            using (new NewGame())
            {
                NewGame.Play("wait 1", "click ClosePane");
                var controller = Object.FindObjectOfType<GameRadioController>();
                var view = Object.FindObjectOfType<RadioCallView>(true);
                // Sends the signal to the radio and makes the controller take it at once with
                // ExtractNextSignal, so the call does not wait for the controller's own turn.
                GameRadioSignal Call(params string[] lines)
                {
                    var signal = new GameRadioSignal { IncomeName = "Caller", Script = new GameRadioSignalScript { Messages = lines } };
                    Deps.Radio.Get.SendSignal(signal);
                    controller.ExtractNextSignal();
                    return signal;
                }
                Call("Hello?");
                NewGame.Play("wait 1", "click IgnoreButton");
                // The next call comes as the ignored one slides out: it rings all the same.
                var first = string.Concat(Enumerable.Repeat("A long first line of the call. ", 20)).Trim();
                var call = Call(first, "Bye.");
                NewGame.Play("wait 1");
                Assert.True(view.Activated && view.gameObject.activeSelf);

                // Next pressed while the first line still types: the mailed transcript holds both lines.
                NewGame.Play("click AnswerButton", "wait 3");
                // Three seconds after answering, the long first line is not yet shown in full.
                Assert.DoesNotContain(first, Player.Program.Look());
                NewGame.Play("click Item [0]", "wait 3", "click Item [0]", "wait 2");
                // Only the transcript elements starting with " - " are the spoken lines, each
                // prefixed with the signal's IncomeName; both must be there, in order.
                Assert.Equal(new[] { " - Caller: " + first, " - Caller: Bye." }, call.MailRecord.Message.Elements.Select(it => it.Text).Where(it => it.StartsWith(" - ")));
            }
        }

        [Fact]
        public void ABeggarCallTakesNoVisitorWhoseVisitIsOver()
        {
            using (new NewGame())
            {
                // The visitors' patience ran out: they are leaving the station, one of them poor.
                NewGame.Play("visit.new Human 1", "wait 1");
                // ToArray takes the list before ToOver changes the visits' state.
                var visitors = Deps.Universe.Get.Migration.Visits.Where(it => it.IsVisitor && !it.IsCharacter).ToArray();
                visitors.First().Nature.AddTrait("Poor", visitors.First());
                foreach (var visit in visitors) visit.ToOver(App.Game.GameVisitOverReason.PATIENCE_OVER);
                // A fresh maker instance reports nothing made, as the only visitors, the poor one
                // among them, are already over.
                Assert.False(ScriptableObject.CreateInstance<App.Game.Incident.Maker.Hourly.BeggarCallIncidentMaker>().Make().IsMade);
            }
        }
    }
}
