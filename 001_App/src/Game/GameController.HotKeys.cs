using System.Linq;
using Common.Ext;
using Common.Input;
using UnityEngine;

namespace App.Game {
    public partial class GameController {
        private int hotKeysFrame = -1;

        /// <summary>
        /// Runs each frame the universe reports its date. While hot keys are locked, the lock owners
        /// handle the input themselves; otherwise the pause and speed keys set the time scale (as the
        /// time-scale toggles do, only while the universe is FREE), and the cancel key runs the newest
        /// cancel action, or opens the pause menu when there is none.
        /// </summary>
        private void ChangeDate(string trigger, object date) {
            // The universe may report its date more than once a frame; a key counts once.
            if (hotKeysFrame == Time.frameCount) return;
            hotKeysFrame = Time.frameCount;

            if (IsLockedHotKeys) {
                HotKeyLockInputHandlers.Values.ToArray().ForEach(handler => handler());
                return;
            }

            if (universe.Get.Mode == GameUniverseMode.FREE) {
                if (UniInput.IsPauseDown()) universe.Get.Pause();
                else if (UniInput.IsSpeed1XDown()) universe.Get.TimeScaleIndex = 1;
                else if (UniInput.IsSpeed2XDown()) universe.Get.TimeScaleIndex = 2;
                else if (UniInput.IsSpeed3XDown()) universe.Get.TimeScaleIndex = 3;
                else if (UniInput.IsSpeedNextDown()) universe.Get.TimeScaleIndex = universe.Get.TimeScaleIndex % 3 + 1;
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
