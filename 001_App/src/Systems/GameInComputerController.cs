/*
 * Drives the in-game computer desktop: program windows, their taskbar entries and the badge
 * counters on the desktop. On Start, each program's content is wrapped in a clone of a window
 * template, and its desktop icon, close button and minimize button are wired to LaunchProgram and
 * CloseProgram. LaunchProgram hides the other programs before showing one, and it adds the code to
 * launchedPrograms once the window is shown. launchedPrograms feeds the taskbar through a watcher.
 * A full close removes the code from that list, while minimizing keeps it. Update polls the
 * counters, the taskbar watcher, the broken-state watchers and the localization watcher every
 * frame.
 */
using App.DataTypes.Story;
using App.Game;
using App.Game.Achievement;
using App.Game.Radar;
using App.View;
using App.View.Support;
using Common.DI;
using Common.GFX;
using Common.Types;
using Common.UX;
using Common.Unity.Attributes;
using Common.Unity.Views;
using Common.Unity.Ext;
using Common.View;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Common.Ext;
using TMPro;

namespace App.Systems
{
    public class GameInComputerController : AbstractGameScreenController
    {
        /// <summary>
        /// Programs are matched by Code without regard to case, under the current culture,
        /// everywhere in this class. Start replaces each entry's Content with its window wrapper,
        /// so afterwards Content means the frame and InsideContent means the program's own pane.
        /// </summary>
        [SerializeField] private GameInComputerProgram[] programs;
        // Controls
        [Member("MainMenu")] private ListView mainMenu;
        [Member("Contents")] private new Transform uiContents;
        [Member("Contents.Requests")] private new ListView requestsView;
        [Member("Desktop.Mail.Counter")] private RectTransform mailCounter;
        [Member("Desktop.Mail.Counter.Value")] private TMP_Text mailCounterValue;
        [Member("Desktop.Radar.Counter")] private RectTransform radarCounter;
        [Member("Desktop.Radar.Counter.Value")] private TMP_Text radarCounterValue;
        [Member("Desktop.Guestbook.Rating.Value")] private TMP_Text guestbookRatingValue;
        [Member("Desktop.FlightBoard.Counter")] private RectTransform flightBoardCounter;
        [Member("Desktop.FlightBoard.Counter.Value")] private TMP_Text flightBoardCounterValue;

        /// <summary>
        /// Its items are rebuilt from launchedPrograms by the watcher set up in Awake. Selecting an
        /// item launches its program, and unselecting one hides that program.
        /// </summary>
        [Member("TaskBar.Programs", Required = true)] private ListView taskbarPrograms;
        /// <summary>
        /// This window frame is cloned once per program in Start, and the template itself is kept
        /// inactive.
        /// </summary>
        [Member("ProgramTemplate")] private RectTransform programTemplate;
        // Dependencies
        private Inject<GameUniverse> universe;
        // Members
        private bool canEndDay;
        private int oldSpeed;
        private ObservableValue<int> mailCount;
        private ObservableValue<int> flightBoardCount;
        private ObservableValue<string> guestbookRating;
        private ObservableValue<int> radarCount;
        /// <summary>
        /// Holds the code of the last program shown with a content pane; it is selected again in
        /// the taskbar whenever the item list is rebuilt.
        /// </summary>
        private string selectedProgram;
        /// <summary>
        /// Codes are added only once a window has finished showing, and they are removed only by a
        /// full close, never by minimizing.
        /// </summary>
        private readonly List<string> launchedPrograms = new List<string>();
        /// <summary>
        /// A watcher is created the first time a program is launched and is then polled every
        /// frame; it swaps the program's BrokenPane against its InsideContent.
        /// </summary>
        private readonly IDictionary<GameInComputerProgram, ObservableValue<bool>> programBrokenWatchers = new Dictionary<GameInComputerProgram, ObservableValue<bool>>();
        private ObservableValueEnumerable<string> launchedProgramsWatcher;
        private ObservableValue<ulong> obsL18N;

        public override bool NextDayLocked => true;
        public override bool UniversePaused => true;
        /// <summary>
        /// Sums unread emails and new flights, so 2 unread emails and 1 new flight give 3. The home
        /// screen animates its terminal when this is above zero. It is 0 when no universe is bound.
        /// </summary>
        public int NotReadCount => universe.Exists ? universe.Get.Emailbox.NotReadCount + universe.Get.FlightBoard.NewFlightCount : 0;

        protected override void Awake()
        {
            base.Awake();
            programTemplate.gameObject.SetActive(false);
            // The callback runs when the observed localization version changes and forces a
            // taskbar rebuild, so titles passed through L18N.T are translated again.
            obsL18N = L18N.VersionEffector(new ObservableOneValueChange<ulong>(value =>
            {
                launchedProgramsWatcher?.ForceUpdate();
            }));
            // Rebuilds the taskbar from launchedPrograms and drops codes that match no program.
            // Each item carries its program as Value, which the selection listeners below depend
            // on.
            launchedProgramsWatcher = ObservableValueEnumerable<string>.Create(() => launchedPrograms, new ObservableOneValueChange<IEnumerable<string>>(value =>
            {
                taskbarPrograms.Items = value
                    .Select(code => programs.FirstOrDefault(program => string.Equals(program.Code, code, System.StringComparison.CurrentCultureIgnoreCase)))
                    .Where(program => program != null)
                    .Select(program => new ListViewItem(L18N.T(program.Title), program.TaskbarIcon) { Value = program })
                    .ToArray();
                var selectedProgramEntry = programs.FirstOrDefault(program => string.Equals(program.Code, selectedProgram, System.StringComparison.CurrentCultureIgnoreCase));
                if (selectedProgramEntry != null)
                {
                    taskbarPrograms.SelectByValue(selectedProgramEntry, false);
                }
            }));
            // A taskbar click launches without animation but hides with animation, and the hide
            // keeps the taskbar entry because onlyHide defaults to true.
            taskbarPrograms.OnSelected.AddListener((item, tr) =>
            {
                if (item.Value is GameInComputerProgram program)
                {
                    LaunchProgram(program.Code, false);
                }
            });
            taskbarPrograms.OnUnselected.AddListener((item) =>
            {
                if (item.Value is GameInComputerProgram program)
                {
                    CloseProgram(program.Code, true);
                }
            });
            // Every content pane starts hidden, and ShowContent reveals them one at a time.
            if (uiContents)
            {
                foreach (Transform child in uiContents)
                {
                    child.gameObject.SetActive(false);
                }
            }
            // The badge counters are polled each frame from Update; with no universe bound they
            // fall back to 0, or to "--" for the rating.
            mailCount = ObservableValue<int>.Create(
                () => universe ? universe.Get.Emailbox.Inbox.Count(email => !email.Read) : 0,
                RenderEmailCount,
                true);
            flightBoardCount = ObservableValue<int>.Create(
                () => universe ? universe.Get.FlightBoard.NewFlightCount : 0,
                RenderFlightBoardCount,
                true);
            // Gives radar readiness as a whole percentage: a Ready of 0.5 becomes 50 and is shown
            // as "50%". A radar with no current cycle yields -1, so -100, which RenderRadarCount
            // hides. The Apply fallback of 0 shows "0%".
            radarCount = ObservableValue<int>.Create(
                () => (int)(Deps.Radar.Apply((GameRadar instance) => instance.CurrentCycle?.Ready ?? -1f, 0f) * 100f),
                RenderRadarCount,
                true);
            guestbookRating = ObservableValue<string>.Create(
                () => universe ? universe.Get.Rating.GetAsString() : "--",
                value =>
                {
                    if (guestbookRatingValue != null)
                    {
                        guestbookRatingValue.text = value;
                    }
                },
                true);
        }

        /// <summary>
        /// Hides every program but keeps all taskbar entries.
        /// </summary>
        public void CloseAllPrograms(bool animated = true)
        {
            foreach (var program in programs)
            {
                CloseProgram(program.Code, animated);
            }
        }

        /// <summary>
        /// onlyHide true acts as minimize and keeps the taskbar entry, while false is a full close
        /// that also drops the code from launchedPrograms. An animated close disables the desktop
        /// icon until the hide finishes, and only then clears Visibled.
        /// </summary>
        public void CloseProgram(string code, bool animated = true, bool onlyHide = true)
        {
            var program = programs.FirstOrDefault(a => string.Equals(a.Code, code, System.StringComparison.CurrentCultureIgnoreCase));
            if (program != null)
            {
                // A program that is not visible returns here even on a full close, so its taskbar
                // entry, if it has one, stays.
                if (!program.Visibled)
                {
                    return;
                }
                if (animated)
                {
                    var icon = program.Icon.gameObject.GetComponentOrCreate<Button>();
                    icon.interactable = false;
                    program.Content.DOHide(() =>
                    {
                        if (!onlyHide)
                        {
                            launchedPrograms.Remove(program.Code);
                        }
                        icon.interactable = true;
                        program.Visibled = false;
                    });
                }
                else
                {
                    if (!onlyHide)
                    {
                        launchedPrograms.Remove(program.Code);
                    }
                    program.Visibled = false;
                    // Scale is set back to one before the window is deactivated, so it is at its
                    // normal size when next shown.
                    program.Content.localScale = Vector3.one;
                    program.Content.gameObject.SetActive(false);
                }
            }
            else
            {
                Debug.LogError($"Failed to close program '{code}', is not found");
            }
        }

        /// <summary>
        /// Returns null when the program is under construction or its story element is not yet
        /// opened. Otherwise it returns the program, including when the program is already visible,
        /// has no content pane, or is still animating in. An unknown code logs an error and returns
        /// null.
        /// </summary>
        public GameInComputerProgram LaunchProgram(string code, bool animated = true)
        {
            var program = programs.FirstOrDefault(a => string.Equals(a.Code, code, System.StringComparison.CurrentCultureIgnoreCase));
            if (program != null)
            {
                if (program.UnderConstruction)
                {
                    App.View.GameWindows.ShowFailedAction("The program is not available right now.");
                    return null;
                }
                // Visibled is set only after a show completes, so this early return applies only
                // to fully shown windows.
                if (program.Visibled)
                {
                    return program;
                }
                // The other windows are hidden first and keep their taskbar entries. This runs
                // even for a program that then fails the story check below.
                CloseAllPrograms(animated);
                if (program.StoryElement != null && !(universe && universe.Get.IsOpenedElement(program.StoryElement)))
                {
                    App.View.GameWindows.ShowFailedAction(L18N.T("game.program.not.available.now.what.label", L18N.T(program.Title)), program.StoryElement.name);
                    return null;
                }
                // A program without a content pane is a whole screen: its code is the navigation
                // target, and its icon stays disabled until the navigation calls back.
                if (program.Content == null)
                {
                    var icon = program.Icon.gameObject.GetComponentOrCreate<Button>();
                    icon.interactable = false;
                    Navigator.Current.Navigate(program.Code, () =>
                    {
                        icon.interactable = true;
                    });
                }
                else
                {
                    selectedProgram = program.Code;
                    // Each program gets one watcher. Its getter is false when there is no story
                    // element or no universe.
                    if (!programBrokenWatchers.ContainsKey(program))
                    {
                        programBrokenWatchers[program] = ObservableValue<bool>.Create(
                            () => program.StoryElement && Deps.Universe.Apply((GameUniverse instance) => instance.IsBrokenElement(program.StoryElement), false),
                            value =>
                            {
                                if (program.Content.TryFindDeepChild<RectTransform>("BrokenPane", out var brokenPane))
                                {
                                    brokenPane.gameObject.SetActive(value);
                                    program.InsideContent.gameObject.SetActive(!value);
                                }
                            }, true);
                        }
                    // The update is forced here so the broken-pane state is right before the
                    // window appears, instead of waiting for the next frame's poll.
                    programBrokenWatchers[program].Update();
                    if (animated)
                    {
                        var icon = program.Icon.gameObject.GetComponentOrCreate<Button>();
                        icon.interactable = false;
                        // Layout is rebuilt both before the show animation starts and again after
                        // it completes.
                        LayoutRebuilder.ForceRebuildLayoutImmediate(program.Content);
                        program.Content.DOShow(() =>
                        {
                            // The code is registered only after the animation, so the taskbar
                            // entry appears once the window is fully shown. Contains keeps a
                            // relaunch from adding a duplicate.
                            if (!launchedPrograms.Contains(program.Code))
                            {
                                launchedPrograms.Add(program.Code);
                            }
                            icon.interactable = true;
                            program.Visibled = true;
                            LayoutRebuilder.ForceRebuildLayoutImmediate(program.Content);
                            Deps.HighlightDirector.OnExists((HighlightDirector instance) =>
                            {
                                instance.Highlight();
                            });
                        });
                    }
                    else
                    {
                        // This does the same registration as the animated path, but immediately.
                        if (!launchedPrograms.Contains(program.Code))
                        {
                            launchedPrograms.Add(program.Code);
                        }
                        program.Visibled = true;
                        program.Content.localScale = Vector3.one;
                        program.Content.gameObject.SetActive(true);
                        LayoutRebuilder.ForceRebuildLayoutImmediate(program.Content);
                        Deps.HighlightDirector.OnExists((HighlightDirector instance) =>
                        {
                            instance.Highlight();
                        });
                    }
                }
            }
            else
            {
                Debug.LogError($"Failed to launch program '{code}', is not found");
            }
            return program;
        }

        /// <summary>
        /// Icons appear only for programs that have no story element or whose element is opened;
        /// this is checked again each time the screen is enabled.
        /// </summary>
        private void OnEnable()
        {
            foreach (var program in programs)
            {
                var active = program.StoryElement == null || (universe && universe.Get.IsOpenedElement(program.StoryElement));
                program.Icon.gameObject.SetActive(active);
            }
        }

        private void Start()
        {
            foreach (var program in programs)
            {
                var active = program.StoryElement == null || (universe && universe.Get.IsOpenedElement(program.StoryElement));
                program.Icon.gameObject.SetActive(active);
                if (program.Content != null)
                {
                    // Wraps the pane: the template clone, named after the code, becomes Content,
                    // and the original pane moves inside it as InsideContent. The pane is
                    // activated before it is moved, so it shows whenever the frame is active.
                    var content = Instantiate(programTemplate, programTemplate.parent);
                    content.name = $"[{program.Code}] Program";
                    program.Content.gameObject.SetActive(true);
                    program.Content.parent = content;
                    program.InsideContent = program.Content;
                    program.Content = content;
                    program.Content.gameObject.SetActive(program.Visibled);
                    // Close removes the taskbar entry, while minimize below keeps it. Listeners
                    // are cleared first so each button calls only its handler.
                    if (program.Content.TryFindDeepChild<Button>("CloseButton", out var closeButton))
                    {
                        closeButton.onClick.RemoveAllListeners();
                        closeButton.onClick.AddListener(() =>
                        {
                            CloseProgram(program.Code, true, false);
                        });
                    }
                    if (program.Content.TryFindDeepChild<Button>("MinimizeButton", out var minimizeButton))
                    {
                        minimizeButton.onClick.RemoveAllListeners();
                        minimizeButton.onClick.AddListener(() =>
                        {
                            CloseProgram(program.Code, true, true);
                        });
                    }
                    // The title text and the localization component's term both get the raw title,
                    // which elsewhere is passed through L18N.T.
                    if (program.Content.TryFindDeepChild<TMP_Text>("TitlePane.Title", out var title))
                    {
                        title.text = program.Title;
                        if (title.TryGetComponent<L18NComponent>(out var l18nTitle))
                        {
                            l18nTitle.Term = program.Title;
                            l18nTitle.FallbackText = program.Title;
                        }
                    }
                    if (program.Content.TryFindDeepChild<Image>("TitlePane.Icon", out var titleIcon))
                    {
                        titleIcon.sprite = program.TaskbarIcon;
                        titleIcon.SetNativeSize();
                    }
                }
                // Desktop icons launch with animation; a Button is added if the icon has none.
                var icon = program.Icon.gameObject.GetComponentOrCreate<Button>();
                icon.onClick.RemoveAllListeners();
                icon.onClick.AddListener(() =>
                {
                    LaunchProgram(program.Code);
                });
            }
            Render();
        }

        /// <summary>
        /// Polls every observable once per frame, including each program's broken-state watcher.
        /// </summary>
        private void Update()
        {
            mailCount?.Update();
            flightBoardCount?.Update();
            guestbookRating?.Update();
            launchedProgramsWatcher?.Update();
            radarCount?.Update();
            programBrokenWatchers?.ForEach(it => it.Value.Update());
            obsL18N?.Update();
        }

        [OnAction("Lab")]
        private void Lab()
        {
            Navigator.Current.Navigate("lab");
        }

        private void RenderEmailCount(int value, int oldValue)
        {
            if (mailCounter)
            {
                // The mail badge hides at zero, but the number is still written.
                mailCounter.gameObject.SetActive(value > 0);
            }
            if (mailCounterValue)
            {
                mailCounterValue.text = value.ToString();
            }
        }

        private void RenderRadarCount(int value, int oldValue)
        {
            if (radarCounter)
            {
                // The radar badge is hidden only for negative readings, so 0% still shows.
                radarCounter.gameObject.SetActive(value > -1);
            }
            if (radarCounterValue)
            {
                radarCounterValue.text = $"{value}%";
            }
        }

        private void RenderFlightBoardCount(int value, int oldValue)
        {
            if (flightBoardCounter)
            {
                flightBoardCounter.gameObject.SetActive(value > 0);
            }
            if (flightBoardCounterValue)
            {
                flightBoardCounterValue.text = value.ToString();
            }
        }

        public void Exit()
        {
            Navigator.Current.NavigatePrevious("home");
        }

        protected override void ToExit() => Exit();

        public override void OnNavigate(NavigatorScreen previous)
        {
            base.OnNavigate(previous);
            // Arriving from any screen other than "home" allows finishing the work day; arriving
            // from home makes the finish action sleep into a new day instead.
            canEndDay = previous.Name != "home";
            Render();
            // Windows left open are hidden at once on arrival and keep their taskbar entries.
            foreach (var program in programs)
            {
                if (program.Visibled)
                {
                    CloseProgram(program.Code, false);
                }
            }
        }

        private void Render()
        {
        }

        private void OnMainMenuSelected(ListViewItem item, Transform itemTransform)
        {
            // Only the "finish" item does anything, and canEndDay decides which branch runs.
            if (item.Uid == "finish")
            {
                if (canEndDay)
                {
                    HUDTextView.Debug("Finishing work ...");
                    universe.Get.ToMode(GameUniverseMode.HOME, false);
                }
                else
                {
                    HUDTextView.Debug("Sleeping ...");
                    universe.Get.NewDay(false);
                }
            }
        }

        /// <summary>
        /// Hides every pane under Contents, then shows the one named by the item's Uid, searching
        /// at any depth. A Uid that matches nothing leaves all panes hidden.
        /// </summary>
        public void ShowContent(ListViewItem item, Transform itemTransform)
        {
            if (uiContents)
            {
                foreach (Transform child in uiContents)
                {
                    child.gameObject.SetActive(false);
                }
                if (uiContents.TryFindDeepChild<Transform>(item.Uid, out var content))
                {
                    content.gameObject.SetActive(true);
                }
            }
        }
    }
}
