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
    /// Keyed by visit so each visit keeps one pane across refreshes.
    /// </summary>
    private readonly IDictionary<GamePersonaVisit, RectTransform> cacheNowPanes = new Dictionary<GamePersonaVisit, RectTransform>();
    /// <summary>
    /// One indicator per resource type, created on first use and reused afterwards, so repeated
    /// inspections do not duplicate views.
    /// </summary>
    private readonly IDictionary<StoryResource, GameResourceIndicatorView> resourceIndicatorViews = new Dictionary<StoryResource, GameResourceIndicatorView>();

    private readonly Inject<CameraMovement> cameraMovement;
    private readonly Inject<PersonaStatView> personaStatView;
    
    protected override void Start()
    {
      base.Start();
    }

    #region Inspect panes
    private void InspectResources(StationObjectInfo objectInfo)
    {
      // Both the container and the template are optional; without them no resources are shown.
      if (resources && resourcesTemplate)
      {
        resourcesTemplate.gameObject.SetActive(false);
        foreach (var cgameResource in objectInfo.Resources.GetAllPublic())
        {
          // Resources shown as levels are left out of this list.
          if (cgameResource.Type.IsAsLevel) continue;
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

        // Indicators for resources the object no longer has are hidden rather than destroyed, so
        // they can be reused.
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
      // The priority pane is only handled when a production pane exists.
      if (productionPane)
      {
        var showInProd = inspectable.IsProducer();
        var showInStor = inspectable.IsStorage();
        var placeKindVariant = inspectable.ViewPlaceKind;
        // Priority applies only to base placements that produce, store or run sessions.
        priorityPane.gameObject.SetActive(placeKindVariant == StoryStationObject.PlaceKindVariant.Base &&
          (showInProd || showInStor || inspectable.Type.SessionSpec.Enabled));
        if (priorityVariants)
        {
          // Variant uids are the priority numbers as text; a uid that does not parse as an integer
          // is ignored on selection.
          priorityVariants.SelectByUid(inspectable.Priority.ToString());
          // Listeners are cleared before adding, because the same list is reused for every
          // inspected object and old handlers would write to the previous object.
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
          // Index 0 is unflipped and index 1 is flipped; on selection, uid "1" sets the object
          // flipped and any other integer uid clears it.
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
        // The pane is shown only when some owner is a worker.
        var workerVisit = inspectable.Owners.FirstOrDefault(visit => visit.IsWorker);
        navigationBehaviourPane.gameObject.SetActive(workerVisit != null);
        if (navigationBehaviourVariants)
        {
          var values = System.Enum.GetValues(typeof(WorkerStationVisitController.NavigationBehavior));
          // Cleared before anything else so selecting the initial value below does not fire the
          // old handler.
          navigationBehaviourVariants.OnSelected.RemoveAllListeners();
          // Items are built and the current behaviour selected only on the first click; later
          // refreshes keep the list as it is.
          if (firstClicked)
          {
            // One item per enum value in declaration order, so the enum's integer value is used as
            // the list index.
            navigationBehaviourVariants.Items = values
              .Cast<WorkerStationVisitController.NavigationBehavior>()
              .Select(it => new ListViewItem(L18N.T(("game.navigation.behaviour." + it.ToString()).ToLower()), null,
                L18N.T(("game.navigation.behaviour." + it.ToString()).ToLower() + ".desc")) { Value = it })
              .ToArray();
            navigationBehaviourVariants.SelectByIndex((int)WorkerStationVisitController.GetDroneBehaviour(workerVisit), true);
          }
          navigationBehaviourVariants.OnSelected.AddListener(
            (item, _) =>
            {
              if (item.Value is WorkerStationVisitController.NavigationBehavior behaviour)
              {
                // The chosen behaviour is applied to every owner, not only the worker found above,
                // and a focus message names it.
                inspectable.Owners.ForEach(visit =>
                {
                  WorkerStationVisitController.SetDroneBehaviour(visit, behaviour);
                });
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
