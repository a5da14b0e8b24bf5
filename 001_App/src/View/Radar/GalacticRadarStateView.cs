/*
 * Switches the parts of the radar panel on and off from radar and universe state: the searching
 * and loading indicators, the research-tech button, the show-signals button and the done pane.
 * Four observables are created in Start and polled in Update, and each one drives a single
 * renderer. Each renderer that changes which children are active forces an immediate layout
 * rebuild of this RectTransform.
 */
using JetBrains.Annotations;
using App.Game.Radar;
using Common.Unity.Attributes;
using Common.Unity.Views;
using UnityEngine;
using UnityEngine.UI;

namespace App.View.Radar
{
    [UseInjectionOnlyInEditor]
    [RequireComponent(typeof(RectTransform))]
    public class GalacticRadarStateView : Common.Unity.AbstractComponent
    {
        [SerializeField, Member, UsedImplicitly]
        private RectTransform searching;
        
        [SerializeField, Member, UsedImplicitly]
        private RectTransform loading;

        [SerializeField, Member, UsedImplicitly]
        private RectTransform researchTechButton;
        
        [SerializeField, Member, UsedImplicitly]
        private RectTransform showSignalsButton;

        [SerializeField, Member, UsedImplicitly]
        private RectTransform donePane;
        
        private ObservableValue<GameRadarCycle> obsCurrentCycle;
        private ObservableValue<bool> obsOpened;
        private ObservableValue<bool> obsOpenedScore;
        private ObservableValue<bool> obsAvailableSignals;

        private void Start()
        {
            obsCurrentCycle = ObservableValue<GameRadarCycle>.Create(
                () => Deps.Radar.Apply(it => it.CurrentCycle),
                RenderCurrentCycle
            );
            // The element names are matched as exact strings by the universe's opened check.
            obsOpened = ObservableValue<bool>.Create(
                () => Deps.Universe.Apply(it => it.IsOpenedElement("Galactic Radar")),
                RenderOpened
            );
            obsOpenedScore = ObservableValue<bool>.Create(
                () => Deps.Universe.Apply(it => it.IsOpenedElement("Galactic Score")),
                RenderOpenedScore
            );
            obsAvailableSignals = ObservableValue<bool>.Create(
                () => Deps.Radar.Apply(it => it.CurrentCycle?.Status == GameRadarCycleStatus.SEARCHED),
                RenderAvailableSignals
            );
        }

        private void Update()
        {
            obsOpened?.Update();
            obsOpenedScore?.Update();
            obsCurrentCycle?.Update();
            obsAvailableSignals?.Update();
        }
        
        private void RenderAvailableSignals(bool value)
        {
            this.showSignalsButton.gameObject.SetActive(value);
        }

        private void RenderCurrentCycle(GameRadarCycle value)
        {
            // Indicators show only while a cycle is in progress: a SEARCHED or DONE cycle, or no
            // cycle, hides both.
            var isCurrent = value != null && value.Status != GameRadarCycleStatus.DONE && value.Status != GameRadarCycleStatus.SEARCHED;
            this.searching.gameObject.SetActive(isCurrent);
            this.loading.gameObject.SetActive(isCurrent);
            
            // Rebuilds now so layout groups do not size the panel from the previous set of active
            // children until the next layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(Transform as RectTransform);
        }

        private void RenderOpenedScore(bool value)
        {
            donePane.gameObject.SetActive(value);
            LayoutRebuilder.ForceRebuildLayoutImmediate(Transform as RectTransform);
        }
        
        private void RenderOpened(bool value)
        {
            // The research button is shown only until the radar element is opened.
            researchTechButton.gameObject.SetActive(!value);
            LayoutRebuilder.ForceRebuildLayoutImmediate(Transform as RectTransform);
        }
    }
}
