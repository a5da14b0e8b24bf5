/*
 * Keeps global input state: a static stack of named cancel actions, a static set of hot-key locks
 * with optional per-holder input handlers, UI-camera toggling, and a scripted opening camera pan.
 * Awake and OnDestroy clear that static state and attach or detach the trigger and window
 * handlers. ReloadDomain clears it again before a play session begins. Windows tagged
 * CloseOnCancelAction hold a lock while shown, and that lock is released one frame after they
 * hide. Start sets up the camera and the debug console hooks, then calls Launch.
 */
using System.Collections.Generic;
using App.DataTypes.Story;
using App.DB.Support;
using App.Game.Command;
using App.Game.Notification;
using App.Systems;
using App.View;
using App.View.Table;
using App.View.UX;
using Common;
using Common.DI;
using Common.Ext;
using Common.Input;
using Common.Types;
using Common.Unity;
using Common.View;
using DG.Tweening;
using IngameDebugConsole;
using Steamworks;
using UnityEngine;

namespace App.Game {
    public partial class GameController : MonoBehaviour {
        /// <summary>
        /// The codes and actions are always pushed, popped and cleared together, so the top code
        /// always names the top action.
        /// </summary>
        private static readonly Stack<System.Action> cancelActions = new Stack<System.Action>();
        private static readonly Stack<string> cancelActionCodes = new Stack<string>();
        
        /// <summary>
        /// A push is ignored only when the same code is already on top, compared case-sensitively.
        /// The same code lower in the stack does not block it.
        /// </summary>
        public static void PushCancelAction(string code, System.Action action) {
            if (cancelActionCodes.Count > 0 && cancelActionCodes.Peek() == code) {
                return;
            }
            
            cancelActionCodes.Push(code);
            cancelActions.Push(action);
        }

        /// <summary>
        /// Removes the entry only when the top code matches, ignoring case. A code buried under
        /// another stays put, so pops must come in reverse order of pushes.
        /// </summary>
        public static void PopCancelAction(string code) {
            if (cancelActionCodes.Count > 0 && string.Equals(cancelActionCodes.Peek(), code, System.StringComparison.OrdinalIgnoreCase)) {
                cancelActionCodes.Pop();
                cancelActions.Pop();
            }
        }

        /// <summary>
        /// Pops before invoking, so the action may push a new cancel action without losing it. A
        /// null action is popped silently. A non-matching top code returns false.
        /// </summary>
        public static bool InvokeAndPopCancelAction(string code) {
            if (cancelActionCodes.Count > 0 && string.Equals(cancelActionCodes.Peek(), code, System.StringComparison.OrdinalIgnoreCase)) {
                cancelActionCodes.Pop();
                cancelActions.Pop()?.Invoke();
                
                return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// A set, so repeated locks by one holder count once and a single unlock frees that holder.
        /// </summary>
        private static readonly ISet<string> HotKeyLocks = new HashSet<string>();

        private static readonly IDictionary<string, System.Action> HotKeyLockInputHandlers =
            new Dictionary<string, System.Action>();

        /// <summary>
        /// While both "Menu" and "Screen" hold locks, both must unlock before this turns false.
        /// </summary>
        public static bool IsLockedHotKeys => HotKeyLocks.Count > 0;

        /// <summary>
        /// Runs at subsystem registration, before the first scene loads, so no locks or cancel
        /// actions carry over into a new play session.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ReloadDomain() {
            HotKeyLocks.Clear();
            HotKeyLockInputHandlers.Clear();

            cancelActionCodes.Clear();
            cancelActions.Clear();
        }

        /// <summary>
        /// Passing no handler keeps any handler already stored for that holder.
        /// </summary>
        public static void LockHotKeys(string who, System.Action onInputHandler = null) {
            HotKeyLocks.Add(who);

            if (onInputHandler != null) HotKeyLockInputHandlers[who] = onInputHandler;
        }

        public static void UnlockHotKeys(string who) {
            HotKeyLocks.Remove(who);
            HotKeyLockInputHandlers.Remove(who);
        }

        public static void ShowUI() {
            // Cameras under the main camera on the "UI" layer count as the UI. Camera.main must
            // exist.
            Camera.main.GetComponentsInChildren<Camera>().ForEach(it => {
                if (it.gameObject.layer == LayerMask.NameToLayer("UI")) {
                    it.enabled = true;
                }
            });
        }

        public static void HideUI() {
            Camera.main.GetComponentsInChildren<Camera>().ForEach(it => {
                if (it.gameObject.layer == LayerMask.NameToLayer("UI")) {
                    it.enabled = false;
                }
            });
        }

        public static void ToggleUI() {
            Camera.main.GetComponentsInChildren<Camera>().ForEach(it => {
                if (it.gameObject.layer == LayerMask.NameToLayer("UI")) {
                    it.enabled = !it.enabled;
                }
            });
        }

        /// <summary>
        /// Freezes ticks, disables camera control and jumps the camera to (-28, -101). It pans
        /// right to x 0, then down to y -146, and only then restores the UI, ticks, camera control
        /// and hot keys.
        /// </summary>
        public static void PresentStation() {
            HideUI();

            Deps.Universe.Get.TickFrozen = true;
            
            var cameraMove = Dependency.Get<CameraMovement>();
            cameraMove.enabled = false;

            var moveTransform = cameraMove.CameraTransform;
            var moveTransformPosition = moveTransform.position;
            moveTransform.position = new Vector3(-28, -101, moveTransformPosition.z);
            
            LockHotKeys("PresentStation");
            
            // With SetSpeedBased the 8 is units per second, so the 28-unit pan takes 3.5 s and the
            // 45-unit drop takes about 5.6 s.
            moveTransform.DOMoveX(0, 8, false)
                .SetSpeedBased()
                .SetEase(Ease.Linear)
                .OnComplete(() => {
                    moveTransform.DOMoveY(-146, 8, false)
                        .SetSpeedBased()
                        .SetEase(Ease.Linear)
                        .OnComplete(() => {
                            ShowUI();
                            
                            Deps.Universe.Get.TickFrozen = false;
                            cameraMove.enabled = true;
                            
                            UnlockHotKeys("PresentStation");
                        });            
                });
        }
        
        private void OnDestroy() {
            HotKeyLocks.Clear();
            HotKeyLockInputHandlers.Clear();

            cancelActions.Clear();
            cancelActionCodes.Clear();
            
            GameUniverse.Triggers.Off("NewDay", this.NewDay);
            GameUniverse.Triggers.Off("Date", this.ChangeDate);
            GameUniverse.Triggers.Off("Tick", this.Tick);
            GameUniverse.Triggers.Off("LockScreen", this.LockScreenHandle);
            GameUniverse.Triggers.Off("UnlockScreen", this.UnlockScreen);

            Windows.OnWindowShow -= OnWindowShow;
            Windows.OnWindowHide -= OnWindowHide;
        }
        
        private void Awake() {
            HotKeyLocks.Clear();
            HotKeyLockInputHandlers.Clear();

            cancelActions.Clear();
            cancelActionCodes.Clear();
            
            GameUniverse.Triggers.On("NewDay", this.NewDay);
            GameUniverse.Triggers.On("Tick", this.Tick);
            GameUniverse.Triggers.On("Date", this.ChangeDate);
            GameUniverse.Triggers.On("LockScreen", this.LockScreenHandle);
            GameUniverse.Triggers.On("UnlockScreen", this.UnlockScreen);
            
            Windows.OnWindowShow += OnWindowShow;
            Windows.OnWindowHide += OnWindowHide;
        }

        /// <summary>
        /// The unlock runs after the frame, so the lock still holds during the frame in which the
        /// window closes.
        /// </summary>
        private void OnWindowHide(WindowView window, object res) {
            if (window.HasTag("CloseOnCancelAction")) {
                var windowCancelActionCode = "window@" + window.name;
                
                GM.AfterFrame(() => {
                    UnlockHotKeys(windowCancelActionCode);
                });
            }
        }

        /// <summary>
        /// The lock name is "window@" plus the window name, so two windows with the same name share
        /// one lock.
        /// </summary>
        private void OnWindowShow(WindowView window) {
            if (window.HasTag("CloseOnCancelAction")) {
                LockHotKeys("window@" + window.name, () => {
                    if (UniInput.IsCancelDown()) {
                        window.Hide();
                    }
                });
            }
        }

        private void Start() {
            // A new game starts the camera at the same point that PresentStation pans from.
            if (Dependency.TryGet(out CameraZoom cameraZoom)) {
                cameraZoom.ZoomTo(2);

                if (Deps.SaveManager.GetOrDefault?.LaunchMode == SaveManagerLaunchMode.NEW_GAME) {
                    var moveTransform = Dependency.Get<CameraMovement>().CameraTransform;
                    moveTransform.position = new Vector3(-28, -101, moveTransform.position.z);
                }
            }
            
            if (DebugLogManager.Instance) {
                DebugLogManager.Instance.OnLogWindowShown = () => {
                    LockHotKeys("DebugLogManager");
                };

                DebugLogManager.Instance.OnLogWindowHidden = () => {
                    UnlockHotKeys("DebugLogManager");
                };
            }

            Launch();
        }

        private void Tick() {
            var now = GameDate.Now;

            if (!now.IsNotEmpty()) return;

            var minute = now.Minute;
        }
        
        public void CloseStationWithoutHome() {
            if (Dependency.TryGet(out GameSpaceStation space) && space.IsOpened) {
                FocusMessage.Create()
                    .WithText("The station is closing ..")
                    .Show();
                
                space.Close();
            }
        }

        /// <summary>
        /// Each new day drops every pending cancel action, so codes pushed earlier can no longer be
        /// invoked or popped.
        /// </summary>
        private void NewDay(string trigger, object arg) {
            cancelActions.Clear();
            cancelActionCodes.Clear();
        }
        
        /// <summary>
        /// Lock and unlock share the holder "Screen", so one unlock clears it however many lock
        /// triggers came before.
        /// </summary>
        private void UnlockScreen(string trigger, object arg) {
            GameController.UnlockHotKeys("Screen");
        }

        private void LockScreenHandle(string trigger, object arg) {
            GameController.LockHotKeys("Screen");
        }
        
        /// <summary>
        /// Acts only on the listed screens, and does nothing while "Menu" is locked, so a second
        /// request while the pause window is open is ignored.
        /// </summary>
        private void ShowPauseMenu() {
            var currentScreen = SingletonPerScene<Navigator>.Current.CurrentScreen?.Name;

            if (!(currentScreen is "space_station" or "control_point" or "tv" or "sleep")) {
                return;
            }

            if (HotKeyLocks.Contains("Menu")) return;
            
            LockHotKeys("Menu");

            // When the window closes, the game is unpaused only if this call reported pausing it.
            // With no universe, this counts as not paused.
            var paused = Deps.Universe.GetOrDefault?.Pause(false) ?? false;
            
            Windows.ShowByTemplate("Pause").OnResult(_ => {
                UnlockHotKeys("Menu");
                
                if (paused) {
                    Deps.Universe.GetOrDefault?.Unpause();
                }
            });
        }

        private readonly Inject<GameUniverse> universe = new Inject<GameUniverse>();
        private readonly Inject<GameSpaceStation> spaceStation = new Inject<GameSpaceStation>();
        private readonly Inject<GameNotifications> notifications = new Inject<GameNotifications>();
        private readonly Inject<HighlightManager> highlightManager = new Inject<HighlightManager>();
        private readonly Inject<TableMiniTerminalView> tableMiniTerminalView = new Inject<TableMiniTerminalView>();
        private readonly Inject<GameBuildMenuView> buildMenuView = new Inject<GameBuildMenuView>();
        private readonly Inject<OptionsController> optionsController = new Inject<OptionsController>();
    }
}
