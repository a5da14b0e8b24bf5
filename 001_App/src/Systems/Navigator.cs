/*
 * Moves a scene between named screens: each call to Navigate leaves the old screen, repositions
 * the camera onto the new screen's target, enters the new screen, and then notifies the screen
 * controllers, the trigger system, the audio manager and the OnNavigate event. The swap happens
 * inside a camera transition. The busy flag blocks overlapping navigations in play mode until a
 * 0.2 second timer clears it. A short history of left screens lets NavigatePrevious step back
 * without adding new history entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using App.Game;
using App.Game.Trigger;

using Cinemachine;

using Common;
using Common.Audio;
using Common.DI;
using Common.Ext;
using Common.Unity.Ext;
using Common.View;

using Cysharp.Threading.Tasks;

using UnityEngine;
using UnityEngine.Events;

namespace App.Systems
{
    public class Navigator : SingletonPerScene<Navigator>
    {
        public bool IsBusy => busy;
        public NavigatorScreen CurrentScreen => currentScreen;

        [Space]
        [SerializeField] private UnityEvent<NavigatorScreen> OnNavigate = new UnityEvent<NavigatorScreen>();
        [SerializeField] private Camera screenCamera;
        [SerializeField] private CinemachineVirtualCamera cinemachineVirtualCamera;

        /// <summary>
        /// Candidate screens. Navigate matches them by exact name, while GetScreen ignores case.
        /// </summary>
        [SerializeField] private NavigatorScreen[] screens;
        [SerializeField] private bool navigateAtStart;
        [SerializeField] private string startScreen;
        /// <summary>
        /// The serialized value acts as the starting screen, so it must be assigned for the first
        /// Navigate to read its Name and Target.
        /// </summary>
        [SerializeField] private NavigatorScreen currentScreen;

        private Inject<AudioManager> audioManager;

        private GameObject musicObject;
        /// <summary>
        /// Lets the first Navigate run even when the target equals the serialized current screen,
        /// so that screen still gets entered, positioned and announced once.
        /// </summary>
        private bool firstNavigate = true;
        private bool _initialized;
        /// <summary>
        /// Set once a navigation passes its cancel check, and cleared only by the delayed callback
        /// inside the play-mode branch.
        /// </summary>
        private bool busy;
        /// <summary>
        /// The oldest entries are at the front and the newest at the back. NavigatePrevious reads
        /// from the back.
        /// </summary>
        private readonly LinkedList<string> previousScreen = new LinkedList<string>();

        /// <summary>
        /// Guarded so that Awake and the first play-mode Navigate can both call it while the setup
        /// still runs once.
        /// </summary>
        private void Initialize()
        {
            if (_initialized) return;

            _initialized = true;

            musicObject = new GameObject("[Music Object]")
            {
                transform =
                {
                    parent = transform
                }
            };

            // Every screen is left first, so none stays active until Navigate enters one.
            screens.ForEach(navigatorScreen => navigatorScreen.Leave());

            if (!screenCamera)
            {
                // Falls back to the main camera when none is assigned in the inspector.
                screenCamera = Camera.main;
            }
        }

        private void Awake()
        {
            Initialize();
        }

        private void Start()
        {
            if (navigateAtStart)
            {
                Navigate(startScreen);
            }
        }

        public bool IsScreen(string screenName)
        {
            return CurrentScreen != null && CurrentScreen.Name == screenName;
        }

        public bool HasScreen(string screenName)
        {
            return GetScreen(screenName) != null;
        }

        public NavigatorScreen GetScreen(string screenName)
        {
            return screens.FirstOrDefault(screen => string.Equals(screen.Name, screenName, StringComparison.OrdinalIgnoreCase));
        }

        public bool Navigate(string name)
        {
            return Navigate(name, null, false, false, false);
        }

        /// <summary>
        /// Returns false when the navigator is busy, when no screen has this exact name (First
        /// throws, and the catch handles it), or when a BeforeNavigate listener cancels. Otherwise
        /// it returns true, even though the swap itself completes later inside the transition.
        /// </summary>
        public bool Navigate(string name, Action onFinish = null, bool noTransition = false, bool halfTransition = false, bool noHistory = false)
        {
            if (Application.isPlaying)
            {
                if (busy)
                {
                    Debug.LogWarning("Navigate to " + name + " is not available because " + nameof(Navigator) + " is busy!");
                    return false;
                }
            }

            try
            {
                // Outside play mode it refreshes the camera and skips initialization and the
                // same-screen shortcut, so editor tooling can reposition screens.
                if (!Application.isPlaying)
                {
                    screenCamera = Camera.main;
                }
                else
                {
                    Initialize();

                    // Navigating to the screen that is already shown skips the transition but
                    // still reports completion through onFinish.
                    if (currentScreen.Name == name && !firstNavigate)
                    {
                        onFinish?.Invoke();
                        return true;
                    }
                }

                var oldScreen = currentScreen;

                var screen = screens.First(a => a.Name == name);

                // Listeners receive the target in a holder and can cancel through it. Both the
                // generic event and the per-screen event are raised before anything changes.
                var holder = new TriggerHolder<NavigatorScreen>(screen);
                GM.Trigger("BeforeNavigate", holder);
                GM.Trigger("BeforeNavigate-" + name, holder);
                if (holder.IsCanceled)
                {
                    return false;
                }

                busy = true;

                // Any exception from the old controller's hook is logged, so navigation still
                // proceeds.
                if (oldScreen.Target.TryGetComponent<AbstractGameScreenController>(out var oldGameScreenController))
                {
                    try
                    {
                        oldGameScreenController.OnBeforeLeave(screen);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e.Message, screen.Target);
                        Debug.LogError(e.StackTrace);
                    }
                }

                screenCamera.Transit(() =>
                {
                    if (!noHistory)
                    {
                        // Trims down to five entries before appending one, which caps the history
                        // at six. For example, a history of 6 becomes 5 and then 6 again.
                        while (previousScreen.Count > 5)
                        {
                            previousScreen.RemoveFirst();
                        }

                        previousScreen.AddLast(oldScreen.Name);
                    }

                    // The old screen is left before the camera moves and the new screen is
                    // entered, so at no point are both screens active.
                    oldScreen.Leave();

                    if (cinemachineVirtualCamera)
                    {
                        cinemachineVirtualCamera.transform.MoveTo(screen.Target.position);
                    }
                    else
                    {
                        screenCamera.transform.position = screenCamera.transform.position.WithXY(screen.Target.position);
                    }

                    screen.Navigate();
                    Execution.RunSafe(() => OnNavigate?.Invoke(screen));

                    // Updated only after screen.Navigate and OnNavigate have run, so those
                    // handlers still see the old CurrentScreen.
                    currentScreen = screen;

                    if (Application.isPlaying)
                    {
                        if (oldScreen.Target.TryGetComponent<AbstractGameScreenController>(out var oldScreenController))
                        {
                            try
                            {
                                oldScreenController.OnLeave(screen);
                            }
                            catch (Exception e)
                            {
                                Debug.LogError(e.Message, screen.Target);
                                Debug.LogError(e.StackTrace);
                            }
                        }

                        if (screen.Target.TryGetComponent<AbstractGameScreenController>(out var gameScreenController))
                        {
                            try
                            {
                                gameScreenController.OnNavigate(oldScreen);
                            }
                            catch (Exception e)
                            {
                                Debug.LogError(e.Message, screen.Target);
                                Debug.LogError(e.StackTrace);
                            }
                        }

                        // Each notifier below is wrapped by itself, so a failure in one does not
                        // stop the rest.
                        Execution.RunSafe(() => Deps.TriggerManager.OnExists<GameTriggerManager>(instance => instance.NavigateToScreen(screen.Name, oldScreen.Name)));

                        Execution.RunSafe(() =>
                        {
                            SFX.SubGroup = screen.SFXSubGroup;
                            audioManager.Get.SwitchToSubGroup(screen.SFXSubGroup);

                            if (screen.backgroundSFX != null)
                            {
                                screen.backgroundSFX.Play(gameObject);
                            }
                            else
                            {
                                SFX.StopPlaying(gameObject);
                            }
                        });

                        // Highlighting, clearing busy, and the Navigate triggers are all deferred
                        // by 0.2 seconds, so any new navigation during that window is refused.
                        GM.AfterSeconds(0.2f, () =>
                        {
                            Deps.HighlightDirector.OnExists<HighlightDirector>(instance => instance.Highlight());

                            busy = false;

                            // Runs through RunSafe because the new screen may not have had a
                            // controller when it was looked up.
                            Execution.RunSafe(() => gameScreenController.OnAfterLeave(oldScreen));

                            GM.Trigger("Navigate", screen);
                            GM.Trigger("Navigate-" + screen.Name, screen);
                        });
                    }
                }, () => onFinish?.Invoke(), noTransition, halfTransition);

                // Set as soon as Transit is started, not when the transition finishes.
                firstNavigate = false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Steps back through the history with noHistory set, so going back does not push the
        /// screen being left. The last entry is removed after the call regardless of its result.
        /// </summary>
        public void NavigatePrevious(string defaultScreen = null)
        {
            if (previousScreen.Count > 0)
            {
                Navigate(previousScreen.Last.Value, null, false, false, true);
                previousScreen.RemoveLast();
            }
            else
            {
                // When the history is empty this falls back to defaultScreen. A null or unknown
                // name makes Navigate return false.
                Navigate(defaultScreen, null, false, false, true);
            }
        }
    }
}
