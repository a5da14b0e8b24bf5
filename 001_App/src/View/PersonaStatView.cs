/*
 * Fills a persona detail panel from a GamePersonaVisit each time the base view calls InspectImpl.
 * InspectImpl sets texts and buttons itself and hands skins, work contract, worker goals and
 * navigation, resource indicators and current activity to private helpers. Button, toggle and list
 * listeners are replaced on each call so they act on the visit just shown; the skin and navigation
 * lists are rebuilt only when firstClicked is true. The resource indicator cache and the skin
 * watcher outlive a single visit, and LateUpdate polls the watcher. Goto starts camera following
 * and Close stops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static App.DataTypes.AlienRace;
using App.DataTypes.Story;
using App.Game;
using App.Game.AI;
using App.Game.Command;
using App.Game.Visit;
using App.Game.Work;
using App.Game.World;
using App.Game.World.Component;
using App.GFX;
using App.Systems;
using App.View.Resource;
using Common;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.Unity.Views;
using Common.UX;
using Common.View;
using DG.Tweening;
using Game;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace App.View
{
    public class PersonaStatView: AbstractStatView<GamePersonaVisit>
    {
        [SerializeField]
        private StoryResource resourceNeedToInspect;
        
        [Member("CharacterPane")] private RectTransform characterPane;
        [Member("CharacterPane.Title")] private TMP_Text characterTitle;
        /// <summary>
        /// InspectImpl reads the audit pane with no presence check, unlike most fields here.
        /// </summary>
        [Member("AuditPane", Required = true)] private RectTransform auditButton;
        
        [Member("NeedsResourcesView")] private GameResourcesView resourcesView;
        
        [Member("Resources")] private Transform resources;
        [Member("Resources.Template")] private GameResourceIndicatorView resourcesTemplate;
        
        [Member("ContractPane")] private RectTransform contractPane;
        [Member("ContractPane.TitleIcon")] private Image contractIcon;
        [Member("ContractPane.Title")] private TMP_Text contractTitle;
        [Member("ContractPane.Salary")] private TMP_Text contractSalary;
        
        [Member("RaceInfo.Type")] private TMP_Text raceNameView;
        [Member("TraitPane.Traits")] private TMP_Text traitsView;
        [Member("RaceIcon.Image")] private Image raceIconView;
         [Member("RaceIcon")] private Image raceIconPane;
        [Member("RacePane")] private RectTransform racePaneView;
        [Member("RacePane.Title")] private TMP_Text raceTitleView;
        [Member("RacePane.TitleIcon")] private Image raceTitleIconView;
        
        [Member("NowPane")] private RectTransform nowPaneView;
        [Member("NowPane.SessionProgressView")] private Slider nowProgressView;
        [Member("NowPane.Image.Source")] private Image nowSessionObjectImage;
        [Member("NowPane.SessionObjectName")] private TMP_Text nowSessionObjectName;
        [Member("NowPane.NowObjectName")] private TMP_Text nowObjectName;
        [Member("NowPane.NowBlockName")] private TMP_Text nowBlockName;
        [Member("NowPane.GoalName")] private TMP_Text nowGoalName;
        [Member("NowPane.NowOtherInfoLabel")] private TMP_Text nowOtherInfoLabel;
        [Member("NowPane.NowOtherInfo")] private TMP_Text nowOtherInfo;
        
        [Member("VisitPane")] private RectTransform visitDaysPane;
        [Member("VisitPane.VisitDays")] private TMP_Text visitDaysView;
        
        [Member("FollowToggle")] private Toggle followToggle;
        
        [Member("DNAView")] private TMP_Text dnaView;
        [Member("SerialIDView")] private TMP_Text serialIDView;
        [Member("IDView")] private GuiGalaxyCode idView;
        
        [Member("TalkButton")] private Button talkButton;
        [Member("HireButton")] private Button hireButton;
        [Member("FireButton")] private Button fireButton;
        [Member("KickOutButton")] private Button kickOutButton;
        [Member("InspectButton")] private Button inspectButton;
        [Member("InspectReward")] private TMP_Text inspectReward;
        [Member("Tabs.Configure")] private RectTransform configureTab;
        [Member("Tabs.Activity.Text")] private TMP_Text activityTabText;
        [Member("Tabs.Stats")] private Tooltip statsTabTooltip;
        [Member("TaskPane")] private RectTransform taskPane;

        [Member("PatienceResource")] private GameResourceIndicatorView patienceIndicator;
        [Member("RenameButton")] private Button renameButton;
        
        [Member("LevelsPane")] private RectTransform levelsPane;
        
        [Member("LevelsPane.LevelsView")] private TMP_Text levelsView;
        
        [Member("NavigationBehaviourPane")] private RectTransform navigationBehaviourPane;
        [Member("NavigationBehaviourPane.Variants")] private ListView navigationBehaviourVariants;
        
        [Member("SkinPane")] private RectTransform uiSkinPane;
        [Member("SkinPane.Options")] private ListView uiSkinOptions;
        
        /// <summary>
        /// Of these, gameFaker and cameraMovement are read only through Exists, OnExists or Get
        /// after an Exists check, so the panel still renders when either is absent.
        /// </summary>
        private readonly Inject<GameFaker> gameFaker;
        private readonly Inject<GameUniverse> universe;
        private readonly Inject<CameraMovement> cameraMovement;
        private readonly Inject<ObjectStatView> objectStatView;
        private readonly Inject<GameIcons> icons;

        private bool onlyUIUpdate;

        protected override void Start()
        {
            base.Start();
            
            // A double negation on a UnityEngine.Object goes through its implicit bool conversion,
            // so it is false both for an unassigned field and for a destroyed component.
            if (!!followToggle)
            {
                followToggle.onValueChanged.AddListener(isOn => 
                {
                });
            }
        }
        
        /// <summary>
        /// Polls the skin watcher every frame so the skin list's selection tracks skin changes made
        /// outside this panel; nothing runs while no persona is inspected.
        /// </summary>
        private void LateUpdate()
        {
            if (lastInspected == null)
                return;
            
            inspectSkinWatcher?.Update();
        }
        
        /// <summary>
        /// Re-targets the camera at the persona currently shown; this does nothing when no persona
        /// has been inspected.
        /// </summary>
        protected override void Goto()
        {
            if (lastInspected == null)
            {
                return;
            }

            Goto(lastInspected);
        }

        /// <summary>
        /// The camera follows the persona's mini view until the panel closes; a persona without
        /// a view leaves the camera as it is.
        /// </summary>
        public void Goto(GamePersonaVisit visit)
        {
            if (visit?.Result?.MiniView)
            {
                // OnExists skips the assignment when no CameraMovement is injected.
                cameraMovement.OnExists(it => it.FollowToObject = visit.Result.MiniView.transform);
            }
        }

        /// <summary>
        /// Runs on every refresh, so each button drops its old listeners before taking new ones;
        /// optional panes are checked first, so a prefab may leave any of them out.
        /// </summary>
        protected override void InspectImpl(GamePersonaVisit visit, bool firstClicked)
        {
            // The skin list and the navigation list are rebuilt only when firstClicked is true; on
            // later refreshes these helpers only update visibility and listeners.
            InspectSkin(visit, firstClicked);
            InspectWorkContract(visit);
            InspectDrone(visit, firstClicked);

            if (!!characterPane) characterPane.gameObject.SetActive(visit.IsCharacter);
            if (!!characterTitle) characterTitle.text = visit.Character?.Title;

            // GetComponentOrCreate supplies the UIMouseListener whose WhenClick event opens the
            // VisitAudit window for this visit.
            var audit = auditButton.gameObject.GetComponentOrCreate<UIMouseListener>().WhenClick;
            audit.RemoveAllListeners();
            audit.AddListener(_ => Windows.ShowByTemplate("VisitAudit", visit));

            // The needs view receives the resources together with their change log and is told
            // whether this is the first render.
            if (!!resourcesView)
            {
                resourcesView.Resources = visit.Resources;
                resourcesView.ChangeLog = visit.ResourcesChangeLog;
                resourcesView.Render(firstClicked);
            }
            InspectResources(visit);

            // Only resources whose type IsAsLevel go to the levels pane, the same ones
            // InspectResources skips; ShowResources also receives "---".
            ShowResources(levelsPane, levelsView, visit.Resources.Filtered(it => it.Type.IsAsLevel), "---");

            // Story characters show no patience, as in the persona's rich text.
            if (!!patienceIndicator)
            {
                var patience = visit.IsCharacter ? null : visit.Resources.Get(StoryResource.Patience);
                // The indicator is shown only when a patience value was found; while hidden, its
                // data is left as it was.
                patienceIndicator.gameObject.SetActive(patience != null);
                if (patience != null)
                {
                    patienceIndicator.Data = patience;
                    patienceIndicator.Context = visit.Resources;
                    patienceIndicator.ContextChangeLog = visit.ResourcesChangeLog;
                }
            }

            var race = visit.Race;
            if (!!raceNameView) raceNameView.text = race.Title;
            if (!!raceIconView) raceIconView.sprite = race.Icon;
            // The sprite converts to bool, so the icon pane is hidden for a race without an icon.
            if (!!raceIconPane) raceIconPane.gameObject.SetActive(race.Icon);
            // The race pane is the counterpart of the character pane: it is shown only for
            // personas that are not story characters.
            if (!!racePaneView) racePaneView.gameObject.SetActive(!visit.IsCharacter);
            if (!!raceTitleView) raceTitleView.text = RichTexts.Link(race);
            if (!!raceTitleIconView) raceTitleIconView.sprite = race.Icon;
            // Only public traits are listed, as links joined by two spaces.
            if (!!traitsView) traitsView.text = RichTexts.Links(visit.Nature.PublicTraits, "  ", false, L18N.T("empty.label"));

            InspectNow(visit);

            // Visit days of -1 mean the persona stays for good, so the pane is hidden.
            if (!!visitDaysPane) visitDaysPane.gameObject.SetActive(visit.VisitDays >= 0);
            // For example, day 3 of 10 renders as "<b>3</b> / <b>10</b>", bold in TextMeshPro rich
            // text.
            if (!!visitDaysView) visitDaysView.text = $"<b>{visit.DayOnStation}</b> / <b>{visit.MaxDayOnStation}</b>";

            if (!!followToggle)
            {
                // Shows whether the camera is currently following this persona's mini view;
                // SetIsOnWithoutNotify keeps this refresh from raising onValueChanged.
                followToggle.SetIsOnWithoutNotify(cameraMovement.Exists && visit.Result?.MiniView &&
                                                   cameraMovement.Get.FollowToObject == visit.Result.MiniView.transform);
            }

            // DNA and galaxy ID need both a result and the faker; when either is missing, these
            // two texts are not touched.
            if (visit.Result != null && gameFaker.Exists)
            {
                if (!!dnaView) dnaView.text = gameFaker.Get.DNA(GameFakerValueKind.ORIGINAL, visit.Result);
                if (!!idView) idView.Text = gameFaker.Get.GalaxyPassUid(GameFakerValueKind.ORIGINAL, visit.Result);
            }
            if (!!serialIDView) serialIDView.text = visit.Uid;

            // SetButton receives each button, the condition from the visit and the action. Talk
            // and inspect run a game command at once, while hire, fire, kick out and rename open a
            // window first; fire depends only on an existing work contract.
            SetButton(talkButton, visit.IsCanToTalk, () => GameCommands.TalkWith(visit).Invoke());
            SetButton(hireButton, visit.IsCanBeHired, () => Windows.ShowByTemplate("WorkHire", visit));
            SetButton(fireButton, visit.WorkContract != null, () => Windows.ShowByTemplate("WorkFire", visit));
            SetButton(kickOutButton, visit.IsCanBeKicked, () => Windows.ShowByTemplate("KickOut", visit));
            SetButton(inspectButton, visit.IsCanToInspect, () => GameCommands.TryToInspect(visit).Invoke());
            if (!!inspectReward)
            {
                inspectReward.gameObject.SetActive(visit.IsCanToInspect);
                // The reward links are computed only when inspecting is allowed; otherwise the
                // text is emptied and hidden.
                inspectReward.text = visit.IsCanToInspect ? visit.GetInspectReward().Links() : "";
            }
            // The input window starts from the current FullName, and the entered text is stored as
            // CustomName.
            SetButton(renameButton, visit.IsCanBeRenamed, () =>
                GameWindows.InputText(visit.FullName, null, L18N.T("gm.new.visit.name.label"), L18N.T("gm.new.visit.name.title"),
                    L18N.T("gm.new.visit.name.desc"), newName => visit.CustomName = newName));
            // IsWorker also drives the task and navigation panes in InspectDrone.
            if (!!configureTab) configureTab.gameObject.SetActive(visit.IsWorker);
        }

        /// <summary>
        /// One indicator per resource type, reused across refreshes; level resources have their
        /// own pane, and indicators of resources the persona no longer has are hidden.
        /// </summary>
        private void InspectResources(GamePersonaVisit visit)
        {
            if (!resources || !resourcesTemplate) return;
            // The template stays inactive so it never shows as an entry; clones copy that state
            // and are switched on below.
            resourcesTemplate.gameObject.SetActive(false);
            foreach (var resource in visit.Resources.GetAllPublic())
            {
                if (resource.Type.IsAsLevel) continue;
                // Indicators are cached by resource type and reused across personas. For example,
                // after persona A with types X and Y, persona B with only Y reuses Y's indicator,
                // and the second loop hides X's.
                if (!resourceIndicatorViews.TryGetValue(resource.Type, out var indicator))
                {
                    indicator = Instantiate(resourcesTemplate, resources);
                    resourceIndicatorViews[resource.Type] = indicator;
                }
                indicator.Data = resource;
                indicator.Context = visit.Resources;
                indicator.ContextChangeLog = visit.ResourcesChangeLog;
                indicator.ShowValuesInTooltip = true;
                indicator.gameObject.SetActive(true);
            }
            // The cache keeps entries from earlier personas, so any type this visit lacks is
            // hidden here. Level resources never get an entry because the first loop skips them.
            foreach (var (type, indicator) in resourceIndicatorViews)
            {
                if (!visit.Resources.Has(type)) indicator.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// What the persona does now: the goal (its active title while in session), where, with
        /// whom, and the session progress; the pane is hidden while the persona has no goal.
        /// </summary>
        private void InspectNow(GamePersonaVisit visit)
        {
            var target = visit.CurrentTarget;
            var session = visit.Session;
            // The pane is also shown during an active session even when there is no goal.
            if (!!nowPaneView) nowPaneView.gameObject.SetActive(target?.Goal != null || session.Activated);
            if (!!nowGoalName)
            {
                var goal = target?.Goal?.Configuration;
                nowGoalName.text = goal == null ? "" : session.Activated ? goal.ActivatedTitle : goal.Title;
            }
            if (!!nowProgressView)
            {
                nowProgressView.gameObject.SetActive(session.Activated);
                nowProgressView.minValue = 0;
                // The slider runs from 0 to the session length; for example, length 60 with 15
                // elapsed fills a quarter.
                nowProgressView.maxValue = session.SessionTimeLength;
                nowProgressView.value = session.SessionTimeElapsed;
            }
            if (!!nowSessionObjectImage)
            {
                nowSessionObjectImage.sprite = session.Activated ? session.Object?.Type.Icon : null;
                // The image is hidden whenever no sprite was set: no active session, no session
                // object or no icon.
                nowSessionObjectImage.gameObject.SetActive(nowSessionObjectImage.sprite);
            }
            if (!!nowSessionObjectName) nowSessionObjectName.text = session.Activated ? session.Title : "";
            if (!!nowObjectName) nowObjectName.text = target?.Object?.Type.Title ?? "";
            if (!!nowBlockName) nowBlockName.text = visit.StationBlock?.Title ?? "";
            // Another persona is shown only when the target's visit differs from this one; a
            // target pointing at the persona itself shows nothing.
            var other = target?.Visit != visit ? target?.Visit : null;
            if (!!nowOtherInfoLabel) nowOtherInfoLabel.gameObject.SetActive(other != null);
            if (!!nowOtherInfo)
            {
                nowOtherInfo.gameObject.SetActive(other != null);
                // The other persona appears as its race icon in rich text, then its full name.
                nowOtherInfo.text = other == null ? "" : RichTexts.Icon(other.Race.Icon) + " " + other.FullName;
            }
        }

        /// <summary>
        /// Closing the panel also stops camera following, whatever Goto set.
        /// </summary>
        public override void Close(bool manualClicked = false)
        {
            base.Close(manualClicked);
            cameraMovement.OnExists(it => it.FollowToObject = null);
        }

        /// <summary>
        /// One indicator per resource type; it lives as long as the view and is shared by every
        /// persona it inspects.
        /// </summary>
        private IDictionary<StoryResource, GameResourceIndicatorView> resourceIndicatorViews
            = new Dictionary<StoryResource, GameResourceIndicatorView>();

        /// <summary>
        /// Created on a first render when the race has skins, polled from LateUpdate, and cleared
        /// when the race has none.
        /// </summary>
        private IntValueWatcher inspectSkinWatcher = null;
        
        private void InspectSkin(GamePersonaVisit visit, bool firstClicked)
        {
            if (!!uiSkinPane)
            {
                // The race's appearance configuration decides whether the skin pane appears at
                // all.
                bool isRaceHasSkins = visit.Race.Species.Appearance.Configurability.Skin;
                uiSkinPane.gameObject.SetActive(isRaceHasSkins);
                if (isRaceHasSkins)
                {
                    // Items, listeners and the watcher are rebuilt only on a first render; later
                    // refreshes keep those bound to the visit of that render.
                    bool needRenderSkins = firstClicked;
                    if (needRenderSkins)
                    {
                        var countSkins = visit.Race.Constructor.Body.Skins.Count;
                        
                        uiSkinOptions.OnRenderItem.RemoveAllListeners();
                        // Each item is tinted with the first Out colour of its skin spec; items
                        // whose value is not an int are left as they are.
                        uiSkinOptions.OnRenderItem.AddListener((item, tr) => 
                        {
                            if (!(item?.Value is int skin))
                            {
                                return;
                            }

                            if (tr.TryGetComponent(out Image img))
                            {
                                SkinSpec skinI = visit.Race.Constructor.Body.Skins[skin];
                                img.color = skinI.Out[0];
                            }
                        });
                        
                        // Items are the skin indices; for example, three skins give the items 0, 1
                        // and 2.
                        uiSkinOptions.Items = Enumerable
                            .Range(0, countSkins)
                            .Select(skin => new ListViewItem(skin))
                            .ToArray();

                        uiSkinOptions.OnSelected.RemoveAllListeners();
                        uiSkinOptions.OnSelected.AddListener((item, tr) =>
                        {
                            if (!(item?.Value is int selectedSkin))
                            {
                                return;
                            }
                            // Params is read as a copy, changed and assigned back, since a member
                            // of a value returned by a property cannot be set in place.
                            var tuple = visit.Result.Params;
                            tuple.skin = selectedSkin;
                            visit.Result.Params = tuple;
                        });

                        // Its callback selects the list item matching the skin value it reads from
                        // the persona's result.
                        inspectSkinWatcher = IntValueWatcher.Create(
                            () => visit.Result.Params.skin,
                            (_, newSkin) => { uiSkinOptions.SelectByValue(newSkin); }
                        );
                    }
                }
                else
                {
                    // Clearing the watcher leaves LateUpdate nothing to poll for a race without
                    // skins.
                    uiSkinOptions.Items = Array.Empty<ListViewItem>();
                    inspectSkinWatcher = null;
                }
            }
        }

        /// <summary>
        /// The pane is shown only with a contract; with none, the title, icon and salary fall back
        /// through the null-conditional operators.
        /// </summary>
        private void InspectWorkContract(GamePersonaVisit visit)
        {            
            GameWorkContract workContract = visit.WorkContract;
            if (!!contractPane)
            {
                contractPane.gameObject.SetActive(workContract != null);
            }

            if (!!contractTitle)
            {
                contractTitle.text = workContract?.Spec.Title;
            }

            if (!!contractIcon)
            {
                contractIcon.sprite = workContract?.Spec.Icon;
                // The icon is hidden when the contract has no icon or when there is no contract.
                contractIcon.gameObject.SetActive(contractIcon.sprite);
            }
            
            if (!!contractSalary)
            {
                // Salary is shown as links separated by two spaces.
                contractSalary.text = RichTexts.Links(workContract?.Salary, "  ", false);
            }
        }
                
        private void InspectDrone(GamePersonaVisit visit, bool firstClicked)
        {
            if (!!taskPane)
            {
                taskPane.gameObject.SetActive(visit.IsWorker);
                
                // Every toggle is hidden first, and only toggles named after one of the persona's
                // goals are brought back; any other toggle stays hidden.
                taskPane.GetComponentsInChildren<Toggle>().ForEach(it => it.gameObject.SetActive(false));

                
                foreach (var goal in visit.Nature.Goals)
                {
                    // For example, a goal whose Name is Repair looks for a descendant named
                    // RepairToggle.
                    if (taskPane.TryFindDeepChild($"{goal.Name}Toggle", out Toggle toggle))
                    {
                        toggle.gameObject.SetActive(visit.Nature.HasGoal(goal));
                        
                        // Listeners are removed before isOn is set, so this assignment cannot call
                        // SetGoalEnabled through a handler left from an earlier refresh.
                        toggle.onValueChanged.RemoveAllListeners();
                        toggle.isOn = visit.Nature.IsGoalEnabled(goal);
                        toggle.onValueChanged.AddListener(value =>
                        {
                            visit.Nature.SetGoalEnabled(goal, value);
                        });
                    }
                }
            }

            if (!!navigationBehaviourPane)
            {
                navigationBehaviourPane.gameObject.SetActive(visit.IsWorker);
                
                if (!!navigationBehaviourVariants)
                {
                    var allBehs = Enum.GetValues(typeof(WorkerStationVisitController.NavigationBehavior));
                    // The handler is removed before the list is filled and SelectByIndex runs, and
                    // added back afterwards, so any event from the initial selection reaches no
                    // handler.
                    navigationBehaviourVariants.OnSelected.RemoveAllListeners();
                    if (firstClicked)
                    {
                        // One item per enum value, titled and described by the keys
                        // game.navigation.behaviour.<lowercase name> and the same key with .desc
                        // appended.
                        navigationBehaviourVariants.Items = allBehs
                            .Cast<WorkerStationVisitController.NavigationBehavior>()
                            .Select(it => new ListViewItem(
                                L18N.T("game.navigation.behaviour." + it.ToString().ToLower()),
                                null,
                                L18N.T("game.navigation.behaviour." + it.ToString().ToLower() + ".desc")
                            ) {Value = it})
                            .ToArray();
                        
                        // Enum.GetValues lists values sorted by value, so casting the behaviour to
                        // int gives its item index only while the values run 0, 1, 2 and so on.
                        navigationBehaviourVariants.SelectByIndex((int) WorkerStationVisitController.GetDroneBehaviour(visit));
                    }
                    
                    navigationBehaviourVariants.OnSelected.AddListener((item, tr) =>
                    {
                        if (item.Value is WorkerStationVisitController.NavigationBehavior behaviour)
                        {
                            WorkerStationVisitController.SetDroneBehaviour(visit, behaviour);
                            
                            // A selection changes the drone's behaviour and creates a
                            // GameFocusMessage entity carrying the behaviour's title.
                            var message = new GameFocusMessage { Text = L18N.T("game.navigation.behaviour." + behaviour.ToString().ToLower())};
                            GameWorld.Get().CreateEntity(message);
                        }
                    });
                }
            }
        }
    }
}
