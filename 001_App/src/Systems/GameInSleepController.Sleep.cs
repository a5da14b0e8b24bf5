using App.View.UX;
using Common.Types;
using Common.Unity.Attributes;
using Common.UX;
using Common.View;

namespace App.Systems {
    public partial class GameInSleepController {
        /// <summary>
        /// Seconds the protagonist sleeps in the dark before the follow-up actions show.
        /// </summary>
        private const float SleepDuration = 2f;

        /// <summary>
        /// Going to bed: the follow-up actions hide until the sleep is over.
        /// </summary>
        public override void OnNavigate(NavigatorScreen previous) {
            base.OnNavigate(previous);
            foreach (var button in new[] { dailyReportButton, nextDayButton, chillZoneButton, constructorButton }) {
                if (button) button.gameObject.SetActive(false);
            }

            PrepareSleeping();
        }

        /// <summary>
        /// Waking up: the room, the hands and the blanket are as they were before the sleep.
        /// </summary>
        public override void OnLeave(NavigatorScreen next) {
            base.OnLeave(next);
            TurnOn();
            HandsOn();
            if (blanket) blanket.transform.position = blanketPosition;
        }

        /// <summary>
        /// The night is over: the universe goes on to the next work day and the station opens.
        /// </summary>
        [OnAction("NextDayButton")]
        public void NextDay() {
            universe.Get.NewDay(false);
            Navigator.Current.Navigate("space_station");
        }

        /// <summary>
        /// The day's figures: what the protagonist earned and spent today, and today's visitors.
        /// </summary>
        [OnAction("DailyReportButton")]
        public void DailyReport() {
            var money = protagonist.Get.TodayStats;
            var visits = universe.Get.Migration.TodayStats;
            var text = L18N.T("gm.today.stats.income.label", RichTexts.Links(money.Income)) +
                       "\n" + L18N.T("gm.today.stats.outcome.label", RichTexts.Links(money.Outcome)) +
                       "\n" + RichTexts.Bolded(L18N.T("gm.today.stats.new.income.label", RichTexts.Links(money.Earned))) +
                       "\n\n" + L18N.T("game.station.visitors.new.label", visits.NewVisitCount) +
                       "\n" + L18N.T("game.station.visitors.accepted.label", visits.AcceptedVisitCount) +
                       "\n" + L18N.T("game.station.visitors.rejected.label", visits.RejectedVisitCount);
            Windows.CreateMessage(text, L18N.T("game.sleep.daily.report.title")).ShowModal(false);
        }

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
