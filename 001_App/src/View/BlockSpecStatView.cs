/*
 * Shows a station block's build cost and, while the tech that unlocks it is still locked, that
 * tech, on top of the shared inspector fields.
 */
using Common.DI;
using App.Game;
using App.Game.Tech;
using App.DataTypes.Story;
using Common.Unity.Attributes;
using Common.Unity.Views;
using Common.View;
using UnityEngine;
using Unity.Mathematics;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Common;
using Common.Ext;
using Common.Types;
using Common.Unity;
using Common.UX;

namespace App.View {
  public class BlockSpecStatView: AbstractStatView<StoryStationBlock> {
    [Member("CostView")]
    private TMP_Text costView;

    [Member("TechView")]
    private TMP_Text techView;

    [Member("TechPane")]
    private RectTransform techPane;

    private readonly Inject<GameTech> tech;

    protected override void InspectImpl(StoryStationBlock inspectable, bool firstClicked) {
      if (costView) {
        // The cost line hides when the block costs nothing.
        var cost = App.Game.Support.GameCosts.Of(inspectable);
        costView.gameObject.SetActive(cost.IsNotEmpty());
        costView.text = L18N.T("cost.label", cost.Links());
      }

      // The tech is named only while it is still locked.
      var unlockTech = tech.Get?.FindTechByUnlockBlock(inspectable);
      if (techPane) {
        techPane.gameObject.SetActive(unlockTech is { IsLocked: true });
      }
      if (techView) {
        // The text is filled whenever some tech unlocks the block, even while its pane is hidden.
        // With no tech system or no such tech, the text is empty.
        techView.text = unlockTech == null ? "" : L18N.T("requires.tech.label", RichTexts.Bolded(RichTexts.Link(unlockTech)));
      }
    }
  }
}
