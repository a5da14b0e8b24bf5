/*
 * Shows an end-of-workday panel while the space station screen is open and the navigator is idle.
 * On each universe Tick it compares the game clock with the workday finish hour, taken from the
 * story or 23 by default. From 40 minutes before that hour it shows a countdown with a progress
 * bar. Once the hour has passed it calls Finish, which pauses the universe and takes named locks
 * on time scale, next day and hot keys. The panel's next-day or chill-zone callback releases those
 * locks. Update makes the same finish-hour check while the universe is paused.
 */
using App.Game.Context;
using App.Systems;
using App.View;
using Common;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game
{
    public class GameNextDayController : MonoBehaviour
    {
        [SerializeField] NextDayView nextDayView;

        protected void Awake()
        {
            GameUniverse.Triggers.On("Tick", Tick);
            Hide();
        }

        void OnDestroy()
        {
            GameUniverse.Triggers.Off("Tick", Tick);
        }

        void Update()
        {
            var universe = Deps.Universe.GetOrDefault;
            // Only acts while a universe exists and is paused; otherwise returns at once.
            if (universe == null || !universe.IsPaused)
            {
                return;
            }

            var navigator = Navigator.Current;
            if (navigator.IsBusy)
            {
                Hide();
                return;
            }

            if (!navigator.IsScreen("space_station"))
            {
                Hide();
                return;
            }

            var now = universe.Now;

            var workDayFinishHour = Deps.Story.Exists ? Deps.Story.Get.WorkDayFinishHour : 23;
            if (now.Hour >= workDayFinishHour)
            {
                Finish();
            }
        }

        void Tick()
        {
            var navigator = Navigator.Current;
            if (navigator.IsBusy)
            {
                Hide();
                return;
            }

            if (!navigator.IsScreen("space_station"))
            {
                Hide();
                return;
            }

            var now = GameDate.Now;

            var workDayFinishHour = Deps.Story.Exists ? Deps.Story.Get.WorkDayFinishHour : 23;
            var toBeginTime = new GameDate(now.Day, now.Month, now.Year, workDayFinishHour, 0);
            // With a finish hour of 23 the alert starts at 22:20, which makes a 40-minute warning
            // window.
            var alertTime = new GameDate(now.Day, now.Month, now.Year, workDayFinishHour - 1, 20);

            var pastAlert = now.IsAfter(toBeginTime);
            var goingToAlert = now.IsAfter(alertTime) && !pastAlert;

            if (pastAlert)
            {
                Finish();

            }
            else if (goingToAlert)
            {
                // At 22:50 with a finish at 23:00: fullTime is 40, cooldownTime is 30, timeLeft is
                // 10 minutes, and progress is 1 - 30/40 = 0.25, so the bar shrinks toward the
                // deadline.
                var fullTime = toBeginTime.DiffInMinutes(alertTime);
                var cooldownTime = now.DiffInMinutes(alertTime);
                var timeLeft = fullTime - cooldownTime;

                // The float cast avoids integer division, which would make progress jump straight
                // from 1 to 0.
                var progress = 1f - cooldownTime / (float) fullTime;

                if (nextDayView)
                {
                    nextDayView.SetMainText(RichTexts.ICON_EXCLAMATION + " " + L18N.T("gm.end.of.day.warning", RichTexts.Colored(RichTexts.Bolded(timeLeft), Color.yellow)));
                    nextDayView.SetProgress(progress);
                }

                Show();
            }
            else
            {
                Hide();
            }
        }

        void Finish()
        {
            // Every lock uses this class name as its key, so the callback below can release
            // exactly the locks taken here.
            var unpauseAction = Deps.Universe.Get.PauseAndUnpauseAction(nameof(GameNextDayController));
            Deps.Universe.Get.LockTimeScale(nameof(GameNextDayController));
            Deps.Universe.Get.LockNextDayBy(nameof(GameNextDayController));
            GameController.LockHotKeys(nameof(GameNextDayController));

            if (nextDayView)
            {
                nextDayView.OnNextDay = () =>
                {
                    Deps.Universe.Get.UnlockTimeScale(nameof(GameNextDayController));
                    Deps.Universe.Get.UnlockNextDayBy(nameof(GameNextDayController));
                    GameController.UnlockHotKeys(nameof(GameNextDayController));
                    unpauseAction?.Invoke();
                    Hide();
                };
                // The chill-zone choice does the same thing as moving to the next day: it releases
                // the locks, unpauses and hides.
                nextDayView.OnChillZone = nextDayView.OnNextDay;
                nextDayView.SetProgress(0f);
                // Shows DayLeft + 1 as the day count.
                nextDayView.SetMainText(L18N.T("gm.end.of.day.message", RichTexts.Colored(RichTexts.Bolded(Deps.Universe.Get.DayLeft + 1), Color.cyan)));
                Show();
            }
        }

        void Show()
        {
            // Checking activeSelf means the slide animations only run when the visibility actually
            // changes, so repeated ticks don't restart them.
            if (nextDayView && !nextDayView.gameObject.activeSelf)
            {
                nextDayView.gameObject.SetActive(true);
                nextDayView.SlideIn();
            }
        }

        void Hide()
        {
            if (nextDayView && nextDayView.gameObject.activeSelf)
            {
                nextDayView.gameObject.SetActive(false);
                nextDayView.SlideOut();
            }
        }
    }
}
