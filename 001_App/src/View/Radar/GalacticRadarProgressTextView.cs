/*
 * Drives a TMP_Text label that reads "done X of Y" for the current radar cycle and hides it when
 * the radar is unavailable. Three observables read the radar's availability, its current cycle and
 * its iteration amount, and LateUpdate polls all three in that order. Both the cycle and the
 * iteration renderers write the same localized label, and each reads the other observable's stored
 * Value to fill in the missing number.
 */
using Common.Types;
using Common.UX;
using TMPro;
using UnityEngine;

namespace App.View.Radar
{
    [RequireComponent(typeof(TMP_Text))]
    public class GalacticRadarProgressTextView : MonoBehaviour
    {
        private Common.Unity.Views.ObservableValue<App.Game.Radar.GameRadarCycle> obsCycle;
        private Common.Unity.Views.ObservableValue<int> obsIterationAmount;
        private Common.Unity.Views.ObservableValue<bool> obsAvailable;
        
        private void Start()
        {
            obsAvailable = Common.Unity.Views.ObservableValue<bool>.Create(
                () => Deps.Radar.Apply(it => it.IsAvailable),
                RenderAvailable
            );
            obsCycle = Common.Unity.Views.ObservableValue<App.Game.Radar.GameRadarCycle>.Create(
                () => Deps.Radar.Apply(it => it.CurrentCycle),
                RenderCycle
            );
            obsIterationAmount = Common.Unity.Views.ObservableValue<int>.Create(
                () => Deps.Radar.Apply(it => it.IterationAmount),
                RenderIterationAmount
            );
        }

        /// <summary>
        /// Toggles only the text component, so the GameObject stays active and keeps polling.
        /// </summary>
        private void RenderAvailable(bool value)
        {
            this.GetComponent<TMP_Text>().enabled = value;
        }

        /// <summary>
        /// The cycle is polled before the iteration amount, so RenderIterationAmount reads the
        /// cycle value from this pass rather than the previous one.
        /// </summary>
        private void LateUpdate()
        {
            obsAvailable?.Update();
            obsCycle?.Update();
            obsIterationAmount?.Update();
        }
        
        private void RenderIterationAmount(int value)
        {
            // Falls back to 1 when there is no cycle, so the label never shows a zero maximum;
            // with value 3 and a cycle maximum of 10 the label gets 3 and 10, both bolded.
            var maxIterationAmount = obsCycle.Value?.MaxIterationAmount ?? 1;
            this.GetComponent<TMP_Text>().text = L18N.T("gm.radar.iter.done.what.label", RichTexts.Bolded(value), RichTexts.Bolded(maxIterationAmount));
        }

        private void RenderCycle(App.Game.Radar.GameRadarCycle value)
        {
            // With no cycle the label is cleared instead of showing a stale count.
            if (value == null)
            {
                this.GetComponent<TMP_Text>().text = "";
                return;
            }
            // Uses 0 while the iteration observable has not been created yet.
            var val = obsIterationAmount?.Value ?? 0;
            this.GetComponent<TMP_Text>().text = L18N.T("gm.radar.iter.done.what.label", RichTexts.Bolded(val), RichTexts.Bolded(value.MaxIterationAmount));
        }
    }
}
