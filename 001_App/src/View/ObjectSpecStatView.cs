/*
 * Shows the fixed description of a station object type rather than of a placed instance: its
 * session effects, tax, usage fee, production, cost, unlocking tech and kind of work. InspectImpl
 * reads only the type's specs and the injected tech service, and checks every optional pane
 * reference before use, so a prefab lacking a pane still fills the others.
 */
namespace App.View
{
  using App.DataTypes.Story.StationObject;
  using static App.Game.GameSpaceStation;
  using App.Game.Tech;
  using Common.DI;
  using Common.Ext;
  using Common.Types;
  using Common.Unity.Attributes;
  using Common.UX;
  using DataTypes.Story;
  using App.BehaviourX;
  using App.Game;
  using App.Game.Support;
  using UnityEngine;

  public class ObjectSpecStatView : AbstractStatView<StoryStationObject>
  {
    [Member] private TMPro.TMP_Text effectResourcesView;
    [Member] private RectTransform effectResourcesPane;
    
    [Member] private RectTransform taxPane;
    [Member] private TMPro.TMP_Text taxView;
    
    [Member] private RectTransform modificatorPane;
    
    [Member] private RectTransform sessionTimePane;
    [Member("SessionTimePane.SessionTime")] private TMPro.TMP_Text sessionTime;
    
    [Member] private RectTransform usageFeePane;
    [Member] private TMPro.TMP_Text usageFeeView;
    
    [Member] private RectTransform productionPane;
    [Member("ProductionPane.ProductionEffectsView")] private TMPro.TMP_Text productionEffectsView;
    [Member("ProductionPane.ProductionTimeView")] private TMPro.TMP_Text productionTimeView;
    
    [Member("CostView")] private TMPro.TMP_Text costView;
    
    [Member("TechView")] private TMPro.TMP_Text techView;
    [Member("TechPane")] private RectTransform techPane;
    
    [Member("WorkPane")] private RectTransform workPane;
    [Member("WorkPane.Title")] private TMPro.TMP_Text workTitle;
    [Member("WorkPane.Icon")] private UnityEngine.UI.Image workIcon;
    
    private readonly Inject<GameProtagonist> protagonist;
    private readonly Inject<GameTech> tech;
    private readonly Inject<Story> story;

    /// <summary>
    /// Fills the panes from the type's specs as its rich text describes them; a pane with nothing
    /// to show is hidden.
    /// </summary>
    protected override void InspectImpl(StoryStationObject inspectable, bool firstClicked)
    {
      var sessionSpec = inspectable.SessionSpec;
      // A modificator lists every public effect since it changes other objects; a plain object
      // lists only what visitors gain.
      ShowResources(effectResourcesPane, effectResourcesView,
        sessionSpec.ResourceEffects.Filtered(it => sessionSpec.Modificator || it.Value > 0));
      // A type without a tax spec gets an empty resource set, so ShowResources never receives
      // null.
      ShowResources(taxPane, taxView, inspectable.TaxSpec?.Resources ?? new GameResources());
      ShowResources(usageFeePane, usageFeeView, sessionSpec.CostResources);
      if (modificatorPane) modificatorPane.gameObject.SetActive(sessionSpec.Modificator);

      var time = sessionSpec.SessionTime;
      // The pane needs a nonzero time and either a modificator or enabled sessions; a modificator
      // with 5 reads "+5", a plain object with 5 reads "5", and -3 reads "-3" in both cases
      // because the plus is added only to positive values.
      if (sessionTimePane) sessionTimePane.gameObject.SetActive(time != 0 && (sessionSpec.Modificator || sessionSpec.Enabled));
      if (sessionTime) sessionTime.text = RichTexts.Bolded(sessionSpec.Modificator && time > 0 ? $"+{time}" : $"{time}");

      // Base and protagonist effects are added, then zero results and view-hidden resources are
      // dropped, so a resource whose two parts cancel out is not listed.
      var production = inspectable.ProductionSpec.ResourceEffects.Plus(inspectable.ProductionSpec.ProtagonistsResourceEffects)
        .Filtered(it => it.Value != 0 && !it.Type.ViewHidden);
      ShowResources(productionPane, productionEffectsView, production, sign: true);
      // The time label is written even when the production pane ends up hidden.
      if (productionTimeView) productionTimeView.text = L18N.T("time.every.min.label", RichTexts.Bolded(inspectable.ProductionSpec.ProductionTime));

      // An object taken from the inventory costs nothing to place, so its cost is not shown.
      if (costView)
      {
        // Any other object shows the cost GameCosts computes for its type; an empty cost hides the
        // label, though its text is still written.
        var cost = inspectable.Inventoriable ? new GameResources() : GameCosts.Of(inspectable);
        costView.gameObject.SetActive(cost.IsNotEmpty());
        costView.text = L18N.T("cost.label", cost.Links());
      }

      // The tech is named only while it is still locked.
      var unlockTech = tech.Get?.FindTechByUnlockObject(inspectable);
      if (techPane) techPane.gameObject.SetActive(unlockTech is { IsLocked: true });
      // An unlocked tech still gets its text written, but its pane is hidden by the previous line.
      if (techView) techView.text = unlockTech == null ? "" : L18N.T("requires.tech.label", RichTexts.Bolded(RichTexts.Link(unlockTech)));

      if (workPane) workPane.gameObject.SetActive(inspectable.WorkSpec.Enabled);
      // A work spec without a type leaves the title and icon null.
      if (workTitle) workTitle.text = inspectable.WorkSpec.Type?.Title;
      if (workIcon) workIcon.sprite = inspectable.WorkSpec.Type?.Icon;
    }
  }
}
