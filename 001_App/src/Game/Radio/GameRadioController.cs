/*
 * Unity component that turns queued radio signals into on-screen calls. On each universe Tick it
 * checks that neither view is showing and, when onlyScreens is set, that the current screen is
 * listed and not busy; only then does it pull the next signal. A signal goes either straight to
 * the request view, with hot keys locked and the universe paused, or first to the call view, which
 * pauses on answer or runs the ignore path. Handlers attached to the signal release the time-scale
 * lock when the call finishes, is ignored or disconnects.
 */
using System;
using System.Linq;
using App.Support;
using App.Systems;
using App.View;
using Common;
using Common.DI;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Radio
{

    public class GameRadioController : MonoBehaviour
    {

        /// <summary>
        /// Names of the screens on which calls may start. A null or empty array allows any screen,
        /// and the check is skipped when no Navigator exists.
        /// </summary>
        [SerializeField] private string[] onlyScreens;
        [SerializeField] private RadioRequestView radioRequestView;
        [SerializeField] private RadioCallView radioCallView;

        public bool IsSignalShowing => radioRequestView.State != RadioRequestState.IDLE
                                       || radioCallView.Activated;

        private string lastShownTimeScreen;
        private float universeTimeScale = 1f;
        private Action unpauseAction;

        private void Awake()
        {
            // Paired with the Off call in OnDestroy so that a destroyed controller stops receiving
            // ticks.
            GameUniverse.Triggers.On("Tick", Tick);
            radioCallView.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            GameUniverse.Triggers.Off("Tick", Tick);
        }

        private void Tick()
        {            
            if (radioRequestView.State != RadioRequestState.IDLE)
            {
                return;
            }

            if (radioCallView.Activated)
            {
                return;
            }
            
            if (onlyScreens != null && onlyScreens.Length > 0 && Navigator.Exists)
            {
                if (Navigator.Current.IsBusy)
                {
                    return;
                }

                if (!onlyScreens.Contains(Navigator.Current.CurrentScreen.Name))
                {
                    return;
                }
            }

            ExtractNextSignal();
        }

        /// <summary>
        /// Returns true only when a signal was handed to a view, and false when the radio
        /// dependency is absent or no actual signal is queued.
        /// </summary>
        public bool ExtractNextSignal()
        {
            var result = false;
            Deps.Radio.OnExists(radio =>
            {
                if (!radio.TryFindSignal(out var signal))
                {
                    return;
                }
                
                var autoFastAnswer = signal.AutoFastAnswer;

                if (signal.IsActual != null && !signal.IsActual())
                {
                    return;
                }

                // These handlers are combined with any callbacks the signal already carries rather
                // than replacing them.
                signal.OnDone += OnDone;
                signal.OnIgnore += OnIgnore;
                signal.OnDisconnected += OnDisconnected;

                // The call view is skipped when the signal asks for a fast answer or when no call
                // view is assigned (Unity null check).
                if (autoFastAnswer || !radioCallView)
                {
                    LockUnit();
                    radioRequestView.SendSignal(signal);
                }
                else
                {
                    // The first callback is the answer path and is the only place this branch
                    // locks the unit, so an ignored call never pauses the universe. The second
                    // callback runs the signal's IgnoreAction and OnIgnore.
                    radioCallView.SendSignal(signal, () =>
                    {
                        LockUnit();
                        signal.AutoFastAnswer = true;
                        radioRequestView.SendSignal(signal);
                    }, () =>
                    {
                        signal.IgnoreAction?.DoAction();
                        signal.OnIgnore.InvokeSafe();
                    });
                }

                result = true;
            });

            return result;
        }

        private static void OnDone(GameRadioSignalScriptContext context)
        {
            Deps.Universe.OnExists(instance =>
            {
                instance.UnlockTimeScale("Radio");
            });
        }

        private void OnIgnore()
        {
            Deps.Universe.OnExists(instance =>
            {
                instance.UnlockTimeScale("Radio");
            });
        }

        /// <summary>
        /// Only this path unlocks hot keys and runs the stored unpause action, then clears it so it
        /// runs once. OnDone and OnIgnore release only the time-scale lock.
        /// </summary>
        private void OnDisconnected()
        {
            GameController.UnlockHotKeys("Radio");
            Deps.Universe.OnExists(instance =>
            {
                instance.UnlockTimeScale("Radio");
                unpauseAction?.Invoke();
                unpauseAction = null;
            });

            Deps.Storyteller.OnExists(instance =>
            {
                if (Navigator.Current.IsBusy)
                {
                    return;
                }

                // After a call ends on the space_station screen while navigation is idle, the
                // storyteller is asked to tell for an hour.
                if (Navigator.Current.CurrentScreen?.Name == "space_station")
                {
                    instance.TellForHour();
                }
            });
        }

        /// <summary>
        /// Saves the unpause action returned by PauseAndUnpauseAction; OnDisconnected consumes it.
        /// </summary>
        private void LockUnit()
        {
            GameController.LockHotKeys("Radio");

            Deps.Universe.OnExists(instance =>
            {
                universeTimeScale = instance.TimeScale;
                unpauseAction = instance.PauseAndUnpauseAction("Radio");

                lastShownTimeScreen = Navigator.Exists ? Navigator.Current.CurrentScreen?.Name : null;
            });
        }

    }

}
