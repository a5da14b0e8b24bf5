/*
 * Shows a placed station object's live state in an inspector panel and lets the player change it.
 * InspectImpl first runs the per-pane helpers, then fills session, production, strength, state,
 * build progress, work and color schema panes, the visitors now in session, and the action
 * buttons. Two dictionaries keep instantiated UI copies across refreshes, one per visit and one
 * per resource, so repeated inspections reuse them. Choices made in the priority, flip and drone
 * lists are written straight back to the inspected object.
 */
namespace App.View
{
  using System.Collections.Generic;
  using System.Linq;
  using App.BehaviourX;
  using App.DataTypes.Story;
  using App.DataTypes.Story.StationObject;
  using App.Game.AI;
  using static App.Game.GameSpaceStation;
  using App.Game.World;
  using App.Game.World.Component;
  using App.View.Resource;
  using Common.DI;
  using Common.Ext;
  using Common.Types;
  using Common.Unity;
  using Common.Unity.Attributes;
  using Common.UX;
  using Common.View;
  using App.Game;
  using App.Game.Support;
  using App.Systems;
  using Unity.Mathematics;
  using UnityEngine;
  using UnityEngine.UI;
  using Utils = Common.Ext.Utils;

  public class ObjectStatView : AbstractStatView<StationObjectInfo>
  {
    [Autowired(AutowiredType.InParent)] private GameResourcesView resourcesView;
    
    [Member] private TMPro.TMP_Text effectResourcesView;
    [Member] private RectTransform effectResourcesPane;
    
    [Member] private RectTransform modificatorPane;
    
    [Member] private RectTransform sessionSpecPane;
    
    [Member] private RectTransform nowPane;
    [Member("TabPane")] private TabPaneUI tabPane;
    [Member("Tabs.Now")] private RectTransform nowTab;
    [Member("Tabs.About")] private RectTransform aboutTab;

    [Member] private GameResourceView strengthView;
    
    [Member] private TMPro.TMP_Text stateView;

    [Member] private UnityEngine.UI.Slider buildProgressView;

    [Member] private RectTransform strengthPane;
    
    [Member] private RectTransform productionPane;
    [Member("ProductionPane.ProductionEffectsView")] private TMPro.TMP_Text productionEffectsView;
    [Member("ProductionPane.ProductionTimeView")] private TMPro.TMP_Text productionTimeView;

    [Member] private RectTransform sessionTimePane;
    [Member("SessionTimePane.SessionTime")] private TMPro.TMP_Text sessionTime;

    [Member] private RectTransform usageFeePane;
    [Member] private TMPro.TMP_Text usageFeeView;
    
    [Member] private TMPro.TMP_Text destroyStatusView;
    [Member] private Button destroyButton;
    [Member] private Button moveButton;
    [Member] private Button cancelDestroyButton;
    [Member] private Button fireButton;
    [Member] private Button suspendButton;
    [Member] private Button restoreButton;

    [Member("TaxPane")] private RectTransform taxPane;
    [Member("TaxView")] private TMPro.TMP_Text taxView;

    [Member("Resources")] private Transform resources;
    [Member("Resources.Template")] private GameResourceIndicatorView resourcesTemplate;

    [Member("WorkPane")] private RectTransform workPane;
    [Member("WorkPane.Title")] private TMPro.TMP_Text workTitle;
    [Member("WorkPane.Icon")] private UnityEngine.UI.Image workIcon;

    [Member("LevelsPane")] private RectTransform levelsPane;
    [Member("LevelsPane.LevelsView")] private TMPro.TMP_Text levelsView;

    [Member("NavigationBehaviourPane")]
    private RectTransform navigationBehaviourPane;
    [Member("NavigationBehaviourPane.Variants")]
    private ListView navigationBehaviourVariants;

    [Member("PriorityPane")]
    private RectTransform priorityPane;
    [Member("PriorityPane.Variants")]
    private ListView priorityVariants;
    
    [Member("HorFlippedPane")]
    private RectTransform horFlippedPane;
    [Member("HorFlippedPane.Variants")]
    private ListView horFlippedVariants;
    
    [Member("ColorSchemaPane")]
    private ColorSchemaSettingsView colorSchemaSettingsView;

    private readonly Inject<GameUniverse> universe;
    /// <summary>
    /// Entries are dropped only when their visit is free, so a visit that merely leaves this object
    /// keeps its hidden pane for reuse.
    /// </summary>
    private readonly IDictionary<GamePersonaVisit, RectTransform> cacheNowPanes = new Dictionary<GamePersonaVisit, RectTransform>();
    /// <summary>
    /// One indicator per resource type; entries are never removed, and types the object no longer
    /// holds are hidden instead.
    /// </summary>
    private readonly IDictionary<StoryResource, GameResourceIndicatorView> resourceIndicatorViews = new Dictionary<StoryResource, GameResourceIndicatorView>();

    private readonly Inject<CameraMovement> cameraMovement;
    private readonly Inject<PersonaStatView> personaStatView;
    
    protected override void Start()
    {
      base.Start();
    }

    /// <summary>
    /// Runs on every refresh, so buttons drop their old listeners before taking new ones, and each
    /// optional pane is checked first so a prefab without it still renders the rest.
    /// </summary>
    protected override void InspectImpl(StationObjectInfo inspectable, bool firstClicked)
    {
      var type = inspectable.Type;
      InspectResources(inspectable);
      InspectPriority(inspectable, firstClicked);
      InspectFlippedSettings(inspectable);
      InspectDrones(inspectable, firstClicked);

      if (modificatorPane) modificatorPane.gameObject.SetActive(type.SessionSpec.Modificator);
      if (sessionSpecPane) sessionSpecPane.gameObject.SetActive(type.SessionSpec.Enabled);
      ShowResources(effectResourcesPane, effectResourcesView, inspectable.GetSessionResourceEffects());
      ShowResources(usageFeePane, usageFeeView, GameCosts.OfSession(inspectable));
      ShowResources(taxPane, taxView, type.TaxSpec?.Resources ?? new GameResources());
      // Level resources are listed only here; InspectResources skips them so they do not appear
      // twice.
      ShowResources(levelsPane, levelsView, inspectable.Resources.Filtered(it => it.Type.IsAsLevel), "---");

      // As in the object's rich text, a modificator's session time is a signed change to the
      // sessions of other objects, and a plain object shows it only when sessions are enabled.
      var time = inspectable.GetSessionTime();
      if (sessionTimePane) sessionTimePane.gameObject.SetActive(time != 0 && (type.SessionSpec.Modificator || type.SessionSpec.Enabled));
      if (sessionTime) sessionTime.text = RichTexts.Bolded(type.SessionSpec.Modificator && time > 0 ? $"+{time}" : $"{time}");

      // Base and protagonist production are summed, so a resource shows with its net sign.
      var production = inspectable.GetProductionEffects().Plus(inspectable.GetProductionProtagonistEffects())
        .Filtered(it => it.Value != 0 && !it.Type.ViewHidden);
      ShowResources(productionPane, productionEffectsView, production, sign: true);
      if (productionTimeView) productionTimeView.text = L18N.T("time.every.min.label", RichTexts.Bolded(inspectable.GetProductionTime()));

      // Without a strength resource the pane hides and the view is left as it was; the view's
      // resource is reassigned only when the type differs.
      var hasStrength = inspectable.Resources.TryGet(StoryResource.Strength, out var strength);
      if (strengthPane) strengthPane.gameObject.SetActive(hasStrength);
      if (strengthView && hasStrength)
      {
        if (strengthView.Resource != strength.Type) strengthView.Resource = strength.Type;
        strengthView.Render(strength, inspectable.Resources);
      }

      if (stateView)
      {
        // A suspended object always reads the suspended label; otherwise broken wins over the
        // state, and a BUILDING state gives the key "station.object.state.building".
        stateView.text = inspectable.Disabled
          ? L18N.T("gm.suspended.label")
          : L18N.T("station.object.state." + (inspectable.IsBroken ? "broken" : inspectable.State.ToString().ToLower()));
      }

      if (buildProgressView)
      {
        // The bar shows only while building or destroying, and its range is fixed to 0..1 so
        // BuildReadyFactor is read as a fraction.
        buildProgressView.gameObject.SetActive(inspectable.State is StationObjectInfoState.BUILDING or StationObjectInfoState.DESTROYING);
        buildProgressView.minValue = 0;
        buildProgressView.maxValue = 1;
        buildProgressView.value = inspectable.BuildReadyFactor;
      }

      if (workPane) workPane.gameObject.SetActive(type.WorkSpec.Enabled);
      if (workTitle) workTitle.text = type.WorkSpec.Type?.Title;
      if (workIcon) workIcon.sprite = type.WorkSpec.Type?.Icon;

      if (colorSchemaSettingsView)
      {
        // The schema is assigned even when it is null, after the view has been hidden.
        colorSchemaSettingsView.gameObject.SetActive(inspectable.ColorSchema != null);
        colorSchemaSettingsView.ColorSchema = inspectable.ColorSchema;
      }

      InspectNow(inspectable);

      // Destruction is offered while the object can be destroyed, and its cancel only while it
      // waits for demolition, so at most one of the two shows; the status tells what comes back.
      SetButton(destroyButton, inspectable.IsAbleToDestroy,
        () => GameWindows.ConfirmToDestroy(type.Title, inspectable.RequireDestroy));
      SetButton(cancelDestroyButton, inspectable.IsAbleToCancelDestroy, inspectable.CancelDestroy);
      if (destroyStatusView)
      {
        // Destroy profit is listed with two spaces between resources and shows only while
        // destruction is possible and returns something.
        var profit = inspectable.GetDestroyProfit();
        destroyStatusView.gameObject.SetActive(inspectable.IsAbleToDestroy && profit.IsNotEmpty());
        destroyStatusView.text = profit.Links("  ", true);
      }
      SetButton(moveButton, inspectable.IsAbleToMove,
        () => Dependency.OnExists<GameStationBuildController>(controller => controller.StartTryMove(inspectable)));
      // Suspend needs !Disabled and restore needs Disabled, so the two never show together.
      SetButton(suspendButton, type.AbilitySwitchDisabled && !inspectable.Disabled, () => inspectable.Disabled = true);
      SetButton(restoreButton, inspectable.Disabled, () => inspectable.Disabled = false);
      var coworker = inspectable.FindCoworkerVisit();
      // The fire button shows only for a coworker holding a work contract, and its handler opens
      // the window for the visit found at this refresh.
      SetButton(fireButton, coworker?.WorkContract != null, () => Windows.ShowByTemplate("WorkFire", coworker));
    }

    /// <summary>
    /// One copy of the now pane per visit in session, each with the visit's name, what it does and
    /// its session progress; a click opens that visit. Panes of visits gone from the station are
    /// destroyed, the others are hidden until the visit comes back.
    /// </summary>
    private void InspectNow(StationObjectInfo inspectable)
    {
      // The visits are copied to a list so Count and Contains work on one snapshot.
      var visits = inspectable.SessionVisits.ToList();
      if (nowTab) nowTab.gameObject.SetActive(visits.Count > 0);
      // nowPane is only a template: it stays hidden and only its copies are shown.
      if (!nowPane) return;
      nowPane.gameObject.SetActive(false);
      // Looping over a copy of the dictionary lets entries be removed inside the loop.
      foreach (var (visit, pane) in cacheNowPanes.ToList())
      {
        if (visit.IsFree)
        {
          Destroy(pane.gameObject);
          cacheNowPanes.Remove(visit);
        }
        else pane.gameObject.SetActive(visits.Contains(visit));
      }

      foreach (var visit in visits)
      {
        if (!cacheNowPanes.TryGetValue(visit, out var pane))
        {
          // Each copy sits beside the template under the same parent and gets its click handler
          // once, at creation; the handler captures its visit, so later refreshes add no
          // listeners.
          pane = Instantiate(nowPane, nowPane.parent);
          cacheNowPanes[visit] = pane;
          pane.gameObject.GetComponentOrCreate<UIMouseListener>().WhenClick.AddListener(_ =>
          {
            // A click selects the visit and, when the persona stat view exists, moves that view to
            // it.
            SelectableHolder.InspectedSelectedObject = visit;
            personaStatView.OnExists(view => view.Goto(visit));
          });
        }
        pane.gameObject.SetActive(true);
        var text = pane.GetComponentInChildren<TMPro.TMP_Text>();
        if (text)
        {
          // With no goal the text is just the race icon and the bold name; otherwise a gray second
          // line carries the goal's ActivatedTitle.
          var goal = visit.CurrentTarget?.Goal?.Configuration;
          text.text = RichTexts.Icon(visit.Race.Icon) + " " + RichTexts.Bolded(visit.FullName) +
                      (goal == null ? "" : "\n" + RichTexts.Colored(goal.ActivatedTitle, Colors.LightGray));
        }
        var progress = pane.GetComponentInChildren<UnityEngine.UI.Slider>();
        if (progress)
        {
          progress.minValue = 0;
          // The slider spans the session length with elapsed time as its value; a length of 60
          // with 15 elapsed fills a quarter.
          progress.maxValue = visit.Session.SessionTimeLength;
          progress.value = visit.Session.SessionTimeElapsed;
        }
      }
    }

    #region Inspect panes
    private void InspectResources(StationObjectInfo objectInfo)
    {
      // Both the container and the template are needed; without either the indicators are left
      // untouched.
      if (resources && resourcesTemplate)
      {
        // The template stays hidden; only its copies show values.
        resourcesTemplate.gameObject.SetActive(false);
        foreach (var cgameResource in objectInfo.Resources.GetAllPublic())
        {
          if (cgameResource.Type.IsAsLevel) continue;
          // An indicator is created the first time a resource type appears and reused on every
          // later refresh.
          if (!resourceIndicatorViews.TryGetValue(cgameResource.Type, out var el))
          {
            el = Instantiate(resourcesTemplate, resources);
            resourceIndicatorViews[cgameResource.Type] = el;
          }
          el.Data = cgameResource;
          el.Context = objectInfo.Resources;
          el.ContextChangeLog = null;
          el.ShowValuesInTooltip = true;
          el.gameObject.SetActive(true);
        }

        // Types shown at an earlier refresh that the object no longer holds are hidden.
        foreach (var (key, value) in resourceIndicatorViews)
        {
          if (!objectInfo.Resources.Has(key))
          {
            value.gameObject.SetActive(false);
          }
        }
      }
    }
    
    private void InspectPriority(StationObjectInfo inspectable, bool firstClicked)
    {
      if (productionPane)
      {
        // The priority pane shows only for objects placed as the Base kind that produce, store or
        // host sessions.
        var showInProd = inspectable.IsProducer();
        var showInStor = inspectable.IsStorage();
        var placeKindVariant = inspectable.ViewPlaceKind;
        priorityPane.gameObject.SetActive(placeKindVariant == StoryStationObject.PlaceKindVariant.Base &&
          (showInProd || showInStor || inspectable.Type.SessionSpec.Enabled));
        if (priorityVariants)
        {
          // Priority 2 selects the item with Uid "2"; the old listener is removed after the
          // selection, and the new one, bound to this object, ignores any Uid that is not a
          // number.
          priorityVariants.SelectByUid(inspectable.Priority.ToString());
          priorityVariants.OnSelected.RemoveAllListeners();
          priorityVariants.OnSelected.AddListener(
            (item, _) =>
            {
              if (int.TryParse(item.Uid, out var value))
                inspectable.Priority = value;
            });
        }
      }
    }
    
    private void InspectFlippedSettings(StationObjectInfo inspectable)
    {
      if (horFlippedPane)
      {
        horFlippedPane.gameObject.SetActive(inspectable.Type.HorizontalFlippable);
        if (horFlippedVariants)
        {
          // Selection goes by index while the listener reads the item's Uid: a Uid of 1 means
          // flipped, any other number clears the flip, and a non-number is ignored.
          horFlippedVariants.SelectByIndex(inspectable.ViewHorizontalFlipped ? 1 : 0);
          horFlippedVariants.OnSelected.RemoveAllListeners();
          horFlippedVariants.OnSelected.AddListener(
            (item, _) =>
            {
              if (int.TryParse(item.Uid, out var value))
                inspectable.ViewHorizontalFlipped = value == 1;
            });
        }
      }
    }

    private void InspectDrones(StationObjectInfo inspectable, bool firstClicked)
    {
      if (navigationBehaviourPane)
      {
        // The first worker among the owners decides whether the pane shows and which behaviour
        // starts selected.
        var workerVisit = inspectable.Owners.FirstOrDefault(visit => visit.IsWorker);
        navigationBehaviourPane.gameObject.SetActive(workerVisit != null);
        if (navigationBehaviourVariants)
        {
          var values = System.Enum.GetValues(typeof(WorkerStationVisitController.NavigationBehavior));
          navigationBehaviourVariants.OnSelected.RemoveAllListeners();
          if (firstClicked)
          {
            // The items are built only on the first click, one per NavigationBehavior value, with
            // the lowercased "game.navigation.behaviour." key plus the value's name as title and
            // that key plus ".desc" as description.
            navigationBehaviourVariants.Items = values
              .Cast<WorkerStationVisitController.NavigationBehavior>()
              .Select(it => new ListViewItem(L18N.T(("game.navigation.behaviour." + it.ToString()).ToLower()), null,
                L18N.T(("game.navigation.behaviour." + it.ToString()).ToLower() + ".desc")) { Value = it })
              .ToArray();
            // Selecting by the enum's integer value relies on the values running 0, 1, 2 in the
            // order Enum.GetValues returns them, so index and item match.
            navigationBehaviourVariants.SelectByIndex((int)WorkerStationVisitController.GetDroneBehaviour(workerVisit), true);
          }
          navigationBehaviourVariants.OnSelected.AddListener(
            (item, _) =>
            {
              if (item.Value is WorkerStationVisitController.NavigationBehavior behaviour)
              {
                // The chosen behaviour goes to every owner, not only the worker that decided the
                // pane's visibility.
                inspectable.Owners.ForEach(visit =>
                {
                  WorkerStationVisitController.SetDroneBehaviour(visit, behaviour);
                });
                // A focus message entity with the chosen behaviour's localized title confirms the
                // change.
                GameWorld.Get().CreateEntity(new GameFocusMessage
                {
                  Text = L18N.T(("game.navigation.behaviour." + behaviour.ToString()).ToLower()),
                });
              }
            });
        }
      }
    }
    #endregion
  }
}
