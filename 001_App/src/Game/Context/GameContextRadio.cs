/*
 * Checks the radio: whether a signal is showing on the controller and whether the radio waits for
 * a named signal. Each set check requires its service to exist.
 */
using System;
using App.Game.Radio;
using Common.DI;

namespace App.Game.Context {
    [Serializable]
    public class GameContextRadio : IGameContextCondition {
        public bool? Busy;
        public string WaitingSignal;

        public bool IsTrue(object source = null) {
            if (Busy != null) {
                if (Dependency.TryGet(out GameRadioController it)) {
                    if (it.IsSignalShowing != Busy) {
                        return false;
                    }
                } else {
                    return false;
                }
            }

            // WaitingSignal is passed as it stands, so an empty string is still checked.
            if (WaitingSignal != null) {
                if (!Deps.Radio.Exists) {
                    return false;
                }

                if (!Deps.Radio.Get.IsWaitingSignal(WaitingSignal)) {
                    return false;
                }
            }

            return true;
        }
    }
}
