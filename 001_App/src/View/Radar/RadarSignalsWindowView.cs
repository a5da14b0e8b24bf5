/*
 * Shows the signals found by a finished radar cycle and resolves that cycle either by choosing one
 * signal or by selling them all. The cycle comes from the window template's context. Render turns
 * its signal uids into list rows through the storyteller and writes the sell button's award text;
 * it runs in Awake and again whenever the localisation version changes. Both paths ask for
 * confirmation, hide the window and then call the radar's Done with the cycle, passing the chosen
 * incident's uid or null for a sale.
 */
using System.Linq;
using Common.Types;
using App.BehaviourX;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.UX;
using Common.View;
using Common.Unity.Views;
using UnityEngine;
using UnityEngine.UI;

namespace App.View.Radar {

  [UseInjectionOnlyInEditor]
  public class RadarSignalsWindowView : AbstractComponent {

    [SerializeField]
    [Autowired]
    private WindowContentTemplate template;

    [SerializeField]
    [Member("Signals")]
    private ListView uiSignals;

    [SerializeField]
    [Member("SellButton")]
    private Button uiSellButton;

    private ObservableValue<GameResources> obsPlaceOrderCost;
    private ObservableValue<ulong>         obsL18N;
    private string                         uiSubTextBase;

    private void Update() {
      obsPlaceOrderCost?.Update();
    }

    private void Render() {
      if (!(template.Context is App.Game.Radar.GameRadarCycle cycle)) {
        return;
      }

      // Uids the storyteller cannot resolve, or any uid when there is no storyteller, are dropped
      // rather than shown as empty rows.
      uiSignals.Items =
        cycle.Signals
          .Select(uid => Deps.Storyteller.Apply(
            it => it.TryFindByUid(uid, out var incident) ? incident : null,
            null
          ))
          .Where(it => it != null)
          .Select(it => new ListViewItem(
            L18N.Expr(it.Title),
            Common.GFX.IconPacks.Get(it.Icon),
            L18N.Expr(it.SubTitle ?? it.Description)
          ) {
            Value = it
          }).ToArray();
      // Cleared first because Render runs again on every language change.
      uiSignals.OnSelected.RemoveAllListeners();
      uiSignals.OnSelected.AddListener(SelectSignal);

      if (uiSellButton && uiSellButton.transform.TryFindDeepChild("ExtraText", out TMPro.TMP_Text uiSubText)) {
        // With a localisation component the award text is passed as its format argument; otherwise
        // the text is written straight into the label.
        if (uiSubText.TryGetComponent(out App.View.Support.L18NComponent l18N)) {
          var text = cycle.AwardWithoutChoose.Links("  ");
          // Selling needs the "Corporate Connections" element, the same check SellSignals makes,
          // so without it a red not-available note is appended.
          if (!Deps.Universe.Apply(it => it.IsOpenedElement("Corporate Connections"), false)) {
            text = text + " " + "label.not.available".T().Colored(Color.red);
          }
          l18N.Objects = new object[]{text};
        } else {
          // The original label is kept so each repeated Render call rebuilds the text from it.
          if (uiSubTextBase == null) uiSubTextBase = uiSubText.text;
          uiSubText.text = uiSubTextBase + $" {cycle.AwardWithoutChoose.Links("  ")}";
          if (!Deps.Universe.Apply(it => it.IsOpenedElement("Corporate Connections"), false)) {
            uiSubText.text = uiSubText.text + " " + "label.not.available".T().Colored(Color.red);
          }
        }
      }
    }

    protected override void Awake() {
      base.Awake();

      Render();
      // Redraws the window whenever the localisation version changes, which LateUpdate polls each
      // frame.
      obsL18N = Common.Types.L18N.VersionEffector(_ => {
        Render();
      });
    }

    private void LateUpdate() {
      obsL18N?.Update();
    }

    private void SelectSignal(ListViewItem item, Transform arg1) {
      if (!(template.Context is App.Game.Radar.GameRadarCycle cycle)) {
        return;
      }

      if (item?.Value is App.Game.Incident.GameIncident incident) {
        Common.View.Windows.Confirm(
          question: "gm.radar.choose.signal.confirm.what.msg".T(L18N.ExprOrT(incident.Title).Bolded()),
          title: "confirm.title",
          image: null,
          onYes: () => {
            template.WindowView.Hide(false);

            Deps.Radar.OnExists(instance => {
              // Done receives the chosen incident's uid.
              instance.Done(cycle, incident.Uid);
            });
          }
        );
      }
    }

    [OnAction("SellButton")]
    public void SellSignals() {
      if (!Deps.Universe.Apply(it => it.IsOpenedElement("Corporate Connections"), false)) {
        GameWindows.ShowFailedAction("gm.failed.to.use.element.need.tech.msg".T(), "Corporate Connections");
        return;
      }

      if (!(template.Context is App.Game.Radar.GameRadarCycle cycle)) {
        return;
      }

      Common.View.Windows.Confirm(
        question: "gm.radar.sell.confirm.what.msg".T(
          cycle.AwardWithoutChoose.Links("  ", false)
        ),
        title: "confirm.title",
        image: null,
        onYes: () => {
          template.WindowView.Hide(false);

          Deps.Radar.OnExists(instance => {
            // Passing null instead of an incident uid is what separates this path from choosing a
            // signal.
            instance.Done(cycle, null);
          });
        }
      );
    }

  }

}
