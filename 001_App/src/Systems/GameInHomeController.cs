/*
 * Handles the home screen's actions: opening the computer, sleeping, entering the lab, and leaving
 * for the space station, which is also where exiting leads. The computer needs the "Terminal"
 * story element opened. Sleep needs the clock at 18:00 or later, plus a confirmation. Each arrival
 * refreshes the hidden gem controller and animates the terminal when the computer controller
 * reports unread mail or new flights.
 */
using App.Game;
using App.Game.Radar;
using App.View;
using Common.DI;
using Common.GFX;
using Common.Types;
using Common.Ext;
using Common.Unity.Attributes;
using Common.UX;
using Common.View;
using UnityEngine;
using L18N = Common.Types.L18N;

namespace App.Systems
{
    public class GameInHomeController : AbstractGameScreenController
    {
        private Inject<GameUniverse> universe;
        private Inject<GameIcons> icons;
        private Inject<GameProtagonist> protagonist;

        [Member("Terminal")] private ProcedureSpriteAnimator terminalAnimator;
        [Autowired] private GameHiddenGemController hiddenGemController;

        public override bool UniversePaused => true;

        private void ShowUnavailable()
        {
            // Shows a short failure hint at the cursor that removes itself after 1.75 seconds.
            HUDTextView.Create("HomeUnavailable")
                .WithText(L18N.T("label.not.available"))
                .AutoDestroy(1.75f)
                .WithIcon(icons.Get.Fail)
                .SlideUp()
                .ShowAtCursor();
        }

        public void OpenComputer()
        {
            // With no universe bound, the computer opens without any check.
            if (!universe || universe.Get.IsOpenedElement("Terminal"))
            {
                Navigator.Current.Navigate("computer");
            }
            else
            {
                ShowUnavailable();
            }
        }

        public void Sleep()
        {
            // Only the hour is compared: 17:59 has hour 17 and is refused, while 18:00 passes.
            if (universe.Get.Now.Hour < 18)
            {
                var msg = L18N.T("game.sleep.failed.by.time.what.msg", RichTexts.Bolded("18:00"));
                Windows.CreateMessage(msg, L18N.T("game.sleep.failed.title")).ShowModal(false);
            }
            else
            {
                // The sleep screen opens only from the confirm callback; dismissing the dialog
                // leaves the player at home.
                Windows.Confirm(L18N.T("game.home.sleep.confirm.action.msg"), "confirm.title", null, () =>
                {
                    Navigator.Current.Navigate("sleep");
                });
            }
        }

        public void Lab()
        {
            Windows.ShowByTemplate("LabEnter");
        }

        public void Station()
        {
            Navigator.Current.Navigate("space_station");
        }

        protected override void ToExit() => Station();

        private void Alarm()
        {
            if (terminalAnimator)
            {
                terminalAnimator.Play();
            }
        }

        private void NoAlarm()
        {
            if (terminalAnimator)
            {
                terminalAnimator.Stop();
            }
        }

        public override void OnNavigate(NavigatorScreen previous)
        {
            base.OnNavigate(previous);
            if (hiddenGemController)
            {
                hiddenGemController.Refresh();
            }

            // If no computer controller is registered, the terminal stays still.
            if (Dependency.TryGet<GameInComputerController>(out var pc))
            {
                if (pc.NotReadCount > 0)
                {
                    Alarm();
                }
                else
                {
                    NoAlarm();
                }
            }
            else
            {
                NoAlarm();
            }
        }
    }
}
