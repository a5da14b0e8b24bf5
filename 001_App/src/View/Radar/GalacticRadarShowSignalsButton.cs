/*
 * Makes a Button that opens the radar signals window only while the current cycle is in the
 * SEARCHED state. An observable on that condition is polled in Update, and each render sets
 * interactable and replaces the click listener.
 */
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.Unity.Views;
using UnityEngine;
using UnityEngine.UI;

namespace App.View.Radar
{
    [UseInjectionOnlyInEditor]
    [RequireComponent(typeof(Button))]
    public class GalacticRadarShowSignalsButton : Common.Unity.AbstractComponent
    {
        private ObservableValue<bool> obsAvailableSignals;

        private void Start()
        {
            obsAvailableSignals = ObservableValue<bool>.Create(
                () => Deps.Radar.Apply(it => it.CurrentCycle?.Status == App.Game.Radar.GameRadarCycleStatus.SEARCHED),
                Render
            );
        }

        private void Update()
        {
            obsAvailableSignals?.Update();
        }

        private void Render(bool value)
        {
            var self = this.GetComponent<Button>();
            self.interactable = value;
            // The listener captures the value from this render, so a click acts on the state seen
            // at the last change; SetSingleListener keeps repeated renders from stacking handlers.
            self.onClick.SetSingleListener(() =>
            {
                if (value)
                {
                    // Opens the window by template name and passes the current cycle as its
                    // argument.
                    Common.View.Windows.ShowByTemplate("RadarCycleSignals", Deps.Radar.Apply(it => it.CurrentCycle));
                }
                else
                {
                    GameWindows.ShowFailedAction(Common.Types.L18N.T("label.not.available"));
                }
            });
        }
    }
}
