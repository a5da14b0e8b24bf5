/*
 * Mirrors radar progress on a Slider whose range runs from 0 to the current cycle's maximum
 * iteration amount. Three observables for availability, cycle and iteration amount are created in
 * Start and polled in LateUpdate. Each one drives its own renderer, and the cycle renderer also
 * resets the range and re-reads the iteration amount so the handle matches the new range.
 */
using UnityEngine;
using UnityEngine.UI;

namespace App.View.Radar
{
    [RequireComponent(typeof(Slider))]
    public class GalacticRadarProgressView : MonoBehaviour
    {
        private Slider slider;
        private Common.Unity.Views.ObservableValue<App.Game.Radar.GameRadarCycle> obsCycle;
        private Common.Unity.Views.ObservableValue<int> obsIterationAmount;
        private Common.Unity.Views.ObservableValue<bool> obsAvailable;
        
        /// <summary>
        /// The Slider is cached in Awake so it exists before any renderer set up in Start can run.
        /// </summary>
        private void Awake()
        {
            slider = this.GetComponent<Slider>();
        }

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

        private void RenderAvailable(bool value)
        {
            slider.enabled = value;
            slider.maxValue = slider.maxValue;
        }

        /// <summary>
        /// Assumes the range was already set by RenderCycle; Slider clamps values that fall outside
        /// minValue..maxValue.
        /// </summary>
        private void RenderIterationAmount(int value)
        {
            slider.value = value;
        }

        private void RenderCycle(App.Game.Radar.GameRadarCycle value)
        {
            slider.enabled = value != null;
            
            slider.minValue = 0;
            // Without a cycle the range becomes 0..1, so the slider still has a valid, non-empty
            // range.
            slider.maxValue = value?.MaxIterationAmount ?? 1;
            // Reads the amount straight from the radar rather than from obsIterationAmount, which
            // may not have been polled yet.
            slider.value = Deps.Radar.Apply(it => it.IterationAmount);
        }

        private void LateUpdate()
        {
            obsAvailable?.Update();
            obsCycle?.Update();
            obsIterationAmount?.Update();
        }
    }
}
