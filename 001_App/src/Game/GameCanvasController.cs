/*
 * Handles the game screen's button actions and the counter badge on the terminal button. The
 * flight board, lab, home and terminal buttons each check their StoryElement first and show a
 * failure message when it is unavailable, or broken for the flight board and lab. Otherwise they
 * navigate to a screen or run a command. Pause opens the "Pause" window template.
 */
using App.DataTypes.Story;
using App.View;
using Common;
using Common.DI;
using Common.Ext;
using Common.Input;
using Common.Types;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Views;
using Common.View;
using TMPro;
using App.Game.Command;
using App.Systems;
using UnityEngine;
using UnityEngine.UI;

namespace App.Game {
    public class GameCanvasController : AbstractComponent {
        [OnAction("FlightBoardButton")]
        public void FlightBoard() {
            var element = StoryElement.Get("Flight Board");

            // Only this button null-checks its element, so a missing "Flight Board" element still
            // runs the command.
            if (element != null && (element.IsNotAvailable || element.IsBroken)) {
                GameWindows.ShowFailedAction(L18N.T("label.not.available"));

                return;
            }
            
            GameCommands.GoToFlightBoard().Invoke();
        }
        
        [OnAction("LabButton")]
        public void Lab() {
            // Broken is checked before not-available, so a lab that is both shows the broken
            // message.
            if (StoryElement.Get("Lab").IsBroken) {
                GameWindows.ShowFailedAction(L18N.T("lab.is.broken.label"));

                return;
            }

            if (StoryElement.Get("Lab").IsNotAvailable) {
                GameWindows.ShowFailedAction(L18N.T("label.not.available"));

                return;
            }
            
            SingletonPerScene<Navigator>.Current.Navigate("lab");
        }

        [OnAction("HomeButton")]
        public void Home() {
            if (StoryElement.Get("Home").IsNotAvailable) {
                GameWindows.ShowFailedAction(L18N.T("label.not.available"));

                return;
            }
            
            SingletonPerScene<Navigator>.Current.Navigate("home");
        }
        
        [OnAction("TerminalButton")]
        public void Terminal() {
            if (StoryElement.Get("Terminal").IsNotAvailable) {
                GameWindows.ShowFailedAction(L18N.T("label.not.available"));

                return;
            }
            
            SingletonPerScene<Navigator>.Current.Navigate("computer");
        }

        [OnAction("PauseButton")]
        public void Pause() {
            Windows.ShowByTemplate("Pause");
        }
        
        [Member("Buttons.TerminalButton.Counter")] 
        private RectTransform uiCounter;

        [Member("Buttons.TerminalButton.Counter.Value")]
        private TMP_Text uiCounterValue;

        private bool paused;

        private WindowView pauseWindow;

        private readonly Inject<GameInComputerController> computerController = new();

        /// <summary>
        /// Drives the badge: Start creates it, Update polls it each frame, and RenderComputerCount
        /// draws the value.
        /// </summary>
        private ObservableValue<int> homeCount;

        private void Start() {
            homeCount = ObservableValue<int>.Create(() => 0,
                RenderComputerCount, true);
        }

        /// <summary>
        /// A count of zero or less hides the badge. Any higher count is shown as its number.
        /// </summary>
        private void RenderComputerCount(int count, int oldCount) {
            uiCounter.gameObject.SetActive(count > 0);
            uiCounterValue.text = count.ToString();
        }

        private void Update() {
            // The null check covers frames in which Start has not yet assigned homeCount.
            homeCount?.Update();
        }
    }
}
