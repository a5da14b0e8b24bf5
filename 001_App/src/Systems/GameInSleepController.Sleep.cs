using App.View.UX;
using Common.Types;
using Common.UX;

namespace App.Systems {
    public partial class GameInSleepController {
        /// <summary>
        /// Seconds the protagonist sleeps in the dark before the follow-up actions show.
        /// </summary>
        private const float SleepDuration = 2f;

        /// <summary>
        /// Tells, as the lights go off, which day of the station has just ended.
        /// </summary>
        private void ShowMessage() {
            var day = universe.Try(out var instance) ? instance.DayLeft + 1 : 1;
            FocusMessage.Create()
                .WithFlashingText(L18N.T("game.sleep.day.over.msg", RichTexts.Bolded(day)))
                .AutoDone()
                .Show();
        }

        /// <summary>
        /// Runs once the room is dark: the protagonist closes its eyes and, after a while, the
        /// follow-up actions are offered.
        /// </summary>
        private void StartSleeping() {
            if (protagonist.Try(out var instance) && instance.Visit?.Controller) {
                instance.Visit.Controller.CloseEyes();
            }

            Invoke(nameof(FinishSleeping), SleepDuration);
        }
    }
}
