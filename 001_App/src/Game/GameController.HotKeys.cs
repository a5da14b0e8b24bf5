using System.Linq;
using Common.Ext;
using Common.Input;

namespace App.Game {
    public partial class GameController {
        /// <summary>
        /// Runs each frame the universe reports its date. While hot keys are locked, the lock owners
        /// handle the input themselves; otherwise the cancel key runs the newest cancel action, or
        /// opens the pause menu when there is none.
        /// </summary>
        private void ChangeDate(string trigger, object date) {
            if (IsLockedHotKeys) {
                HotKeyLockInputHandlers.Values.ToArray().ForEach(handler => handler());
                return;
            }

            if (!UniInput.IsCancelDown()) return;

            if (cancelActions.Count > 0) {
                cancelActionCodes.Pop();
                cancelActions.Pop()?.Invoke();
            } else {
                ShowPauseMenu();
            }
        }
    }
}
