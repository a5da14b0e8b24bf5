/*
 * Tests of the control point cabin, where arriving visitors are called in, their documents
 * compared and each visitor accepted, rejected or ejected. Each test starts a new game, brings
 * flights in with the flight.new command, waits in game time for the visitors to reach the cabin
 * and works the cabin's buttons and levers by name. The outcome is read from the visit's result,
 * the game's counters, the protagonist's money and the visible UI text, and two tests also check
 * the speech bubble and the table hatch.
 */
using System.Linq;
using App;
using App.BehaviourX;
using App.DataTypes.Story;
using App.Game;
using App.Systems;
using Common.Types;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ControlPointTests
    {
        /// <summary>
        /// The money is read again on every use, so two reads taken around an action show what that
        /// action changed.
        /// </summary>
        private static int Money => Deps.Protagonist.Get.Resources.Get(Resources.Load<StoryResource>("Resources/Money")).Value;

        [Fact]
        public void TheDocumentsOnTheDeskLeaveTheEjectButtonFree()
        {
            using (new NewGame())
            {
                // The cabin controller is looked up with inactive objects included, since the
                // cabin's objects need not be active before the control point opens.
                var cabin = Object.FindObjectOfType<GameInCabinController>(true);
                // The twenty seconds give the flight's visitors time to arrive; the documents are
                // taken onto the desk before the eject.
                NewGame.Play("flight.new 2", "wait 20", "click ControlPointButton", "wait 4", "click TakeDocumentsButton", "wait 3");
                var ejected = cabin.CurrentVisit;
                NewGame.Play("click EjectButton", "wait 5");
                Assert.Equal(PersonaResultState.DESTROYED, ejected.Result.State);
            }
        }

        [Fact]
        public void AnInspectionCallsComparesAndAccepts()
        {
            using (new NewGame())
            {
                var cabin = Object.FindObjectOfType<GameInCabinController>(true);
                NewGame.Play("wait 1", "click ControlPointButton", "wait 1", "click NextCallButton");
                // Before any flight has come, a call finds nobody and the cabin shows its
                // no-visitors label.
                Assert.Contains(L18N.T("gm.cabin.no.visitors.label"), Player.Program.Look());

                NewGame.Play("flight.new 1", "wait 20", "click NextCallButton", "wait 3");
                var visit = cabin.CurrentVisit;
                Assert.NotNull(visit);
                var passport = visit.Documents.Single();
                var look = Player.Program.Look();
                Assert.Contains($"Name: {passport.GetValue("Name").Value}", look);
                Assert.Contains($"RecordName: {visit.FullName}", look);

                // The scanner compares the passport's age with the record's: a fake one is flagged.
                NewGame.Play("click CheckerButton", "click [comparable area for 'Age']", "click [comparable area for 'RecordAge']", "wait 1");
                var verdict = passport.IsInvalid("Age") ? "game.cabin.console.not.matched" : "game.cabin.console.matched";
                // A fake age is shown as not matched in red, and a real one as matched in green,
                // in translated text.
                Assert.Contains($"<color=#{(passport.IsInvalid("Age") ? "FF0000" : "00FF00")}>{L18N.T(verdict)}</color>", Player.Program.Look());
                // No untranslated console key may be left in the visible text.
                Assert.DoesNotContain(">game.cabin.console.", Player.Program.Look());

                // The clock held, so no other income (the table's fees) comes meanwhile.
                NewGame.Play("click PauseToggle");
                var money = Money;
                NewGame.Play("click AcceptLever", "wait 4");
                Assert.Equal(PersonaResultState.ACCEPTED, visit.Result.State);
                Assert.Equal(1, Deps.Universe.Get.Stats.GetCounter(GameStatCounter.CABIN_ACCEPTED));
                // Acceptance pays 50 only when every document is valid. For example, 300 becomes
                // 350 in that case and stays 300 otherwise.
                Assert.Equal(money + (visit.IsAllDocumentsValid ? 50 : 0), Money);
            }
        }

        [Fact]
        public void ARejectedVisitorIsSentToTheExitAndAnotherIsEjected()
        {
            using (new NewGame())
            {
                var cabin = Object.FindObjectOfType<GameInCabinController>(true);
                NewGame.Play("flight.new 3", "wait 20", "click ControlPointButton", "wait 3");
                var rejected = cabin.CurrentVisit;
                NewGame.Play("click RejectLever", "wait 4");
                Assert.Equal(PersonaResultState.REJECTED, rejected.Result.State);
                // A rejected visitor is left with the EXIT goal as its target.
                Assert.Equal("EXIT", rejected.CurrentTarget?.Goal?.Name);
                Assert.Equal(1, Deps.Universe.Get.Stats.GetCounter(GameStatCounter.CABIN_REJECTED));

                NewGame.Play("click NextCallButton", "wait 5");
                var ejected = cabin.CurrentVisit;
                Assert.NotSame(rejected, ejected);
                NewGame.Play("click EjectButton", "wait 4");
                Assert.Equal(PersonaResultState.DESTROYED, ejected.Result.State);
                // An ejected visitor is also removed from the visits that are still being checked.
                Assert.DoesNotContain(ejected, Deps.Universe.Get.Migration.CheckingVisits);
                Assert.DoesNotContain(">game.cabin.console.", Player.Program.Look());
            }
        }

        [Fact]
        public void ALongPhraseShowsInItsBubbleAsWrappedOnce()
        {
            using (new NewGame())
            {
                NewGame.Play("wait 1", "click ControlPointButton", "wait 1");
                var phrase = "Welcome aboard, traveller. Please have your passport and your work permit ready for the inspector at the desk.";
                GameObject.Find("SelfSpeech").GetComponent<App.View.Space.SpeechView>().Say(phrase);
                NewGame.Play("wait 6");
                var bubble = Object.FindObjectOfType<App.View.Space.SpeechBubbleView>();
                // Wrapping only turns spaces into line breaks, so turning them back gives the
                // phrase unchanged.
                Assert.Equal(phrase, bubble.Text.Replace('\n', ' '));
                // The wrapped text appears whole in the visible UI; carriage returns are dropped
                // first so the line ends compare alike on any host.
                Assert.Contains("Text: " + bubble.Text + "\n", Player.Program.Look().Replace("\r", ""));
            }
        }

        [Fact]
        public void TheHatchClosedWhileItsDocumentsComeInCallsBackOnceShut()
        {
            using (new NewGame())
            {
                NewGame.Play("wait 1", "click ControlPointButton", "wait 1");
                var hatch = App.View.Table.TableHatchView.Current;
                hatch.Mode = App.View.Table.TableHatchMode.IN;
                hatch.Open();
                NewGame.Play("wait 2");
                var shut = false;
                // The close is asked while the documents are still coming in, and the callback is
                // expected to run only once the hatch is shut.
                hatch.Close(() => shut = true);
                NewGame.Play("wait 2");
                Assert.True(hatch.IsClosed && shut);
            }
        }
    }
}
