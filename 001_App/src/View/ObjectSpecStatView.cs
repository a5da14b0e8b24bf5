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
  using App.Game;
  using UnityEngine;

  /// <summary>
  /// Stat panel for an object type rather than a placed instance; the fields are bound by the
  /// Member paths, dotted names looking up nested children.
  /// </summary>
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
  }
}
