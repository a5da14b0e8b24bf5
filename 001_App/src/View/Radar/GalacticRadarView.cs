/*
 * Shows the galactic radar's state as one localized label with a tooltip, and turns a click into
 * navigation to the lab screen with the radar shown. Awake wires the button, creates five
 * observers over the radar and the universe, and subscribes Tick to the universe "Tick" trigger.
 * OnDestroy removes that subscription. On each tick the observers are polled, and their callbacks
 * toggle the object's active state, refresh the tooltip from the current cycle, and rewrite the
 * status label with the search percentage or replace it with a red broken notice.
 */
using App.Game;
using App.Game.Radar;
using App.Systems;
using App.View.Support;
using Common;
using Common.DI;
using Common.Types;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.Unity.Views;
using TMPro;
using Common.UX;
using UnityEngine;
using UnityEngine.UI;

#nullable enable

namespace App.View.Radar
{
    [UseInjectionOnlyInEditor]
    public class GalacticRadarView: AbstractComponent
    {
        /// <summary>
        /// Both fields bind the same member path, so the text and its localization component sit on
        /// one object.
        /// </summary>
        [SerializeField, Member("Value")] TMP_Text? uiValue;
        [SerializeField, Member("Value")] L18NComponent? uiValueL18N;
        [SerializeField, Autowired] Tooltip? tooltip;
        [SerializeField, Autowired] Button? button;

        private ObservableValue<bool>? obsAvailable;
        private ObservableValue<GameRadarCycleStatus?>? obsStatus;
        private ObservableValue<GameRadarCycle?>? obsCycle;
        private ObservableValue<int>? obsReady;
        private ObservableValue<bool>? obsRadarBroken;

        protected override void Awake()
        {
            base.Awake();

            if (button)
            {
                button!.onClick.AddListener(() =>
                {
                    // Nothing happens when no Navigator exists in the scene. The callback passed
                    // to Navigate shows the radar only if a GameInLabController is registered.
                    if (SingletonPerScene<Navigator>.Exists)
                    {
                        SingletonPerScene<Navigator>.Current.Navigate("lab", () =>
                        {
                            if(Dependency.TryGet<GameInLabController>(out var gameInLabController))
                            {
                                gameInLabController.ShowRadar();
                            }
                        });
                    }
                });
            }
            
            // Its callback comes from Effectors.EffectorOfActive(gameObject), which ties this
            // object's active state to radar availability.
            obsAvailable = ObservableValue<bool>.Create(
                () => Deps.Radar.Apply(it => it.IsAvailable)
                , Effectors.EffectorOfActive(gameObject)
            );

            obsStatus = ObservableValue<GameRadarCycleStatus?>.Create(
                () => Deps.Radar.Apply(it => it.CurrentCycle?.Status)
                , RenderStatus
            );
            
            obsCycle = ObservableValue<GameRadarCycle?>.Create(
                () => Deps.Radar.Apply(it => it.CurrentCycle)
                , RenderCycle
            );

            // Ready is scaled to a whole percent with truncation, so 0.456 becomes 45 and no cycle
            // gives 0. The callback re-runs RenderStatus with the last status, so the percentage
            // refreshes while the status itself stays SEARCHING.
            obsReady = ObservableValue<int>.Create(
                () => Deps.Radar.Apply(it => (int)((it.CurrentCycle?.Ready ?? 0) * 100))
                , (_, _) => RenderStatus(obsStatus?.Value)
            );
            
            // Only a true value writes text. When the radar stops being broken nothing is written
            // here, and the label changes again on the next status or ready change.
            obsRadarBroken = ObservableValue<bool>.Create(
                () => Deps.Universe.Apply(it => it.IsBrokenElement("Galactic Radar"))
                , value =>
                {
                    if (value)
                    {
                        uiValue!.text = L18N.T("game.radar.broken").Colored(Color.red);
                    }
                }
            );
            
            // The observers are polled on game ticks rather than every frame.
            GameUniverse.Triggers.On("Tick", Tick);
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the trigger from calling into a destroyed component.
            GameUniverse.Triggers.Off("Tick", Tick);
        }

        /// <summary>
        /// Cycle and ready are polled before status, so status rendering reads values already
        /// polled in this tick. Broken comes last, so when it turns true its notice is written
        /// after any status text.
        /// </summary>
        private void Tick()
        {
            obsAvailable?.Update();
            obsCycle?.Update();
            obsReady?.Update();
            obsStatus?.Update();
            obsRadarBroken?.Update();
        }

        void RenderCycle(GameRadarCycle? value)
        {
            // The tooltip is enabled only while a cycle exists. Without one, its text is set to
            // the generic description but the tooltip stays disabled.
            if (tooltip)
            {
                tooltip!.enabled = value != null;
                if (value != null)
                {
                    tooltip!.Text = value?.ToRichText();
                }
                else
                {
                    tooltip!.Text = L18N.T("game.radar.desc");
                }
            }
        }

        void RenderStatus(GameRadarCycleStatus? value)
        {
            // No status means no current cycle. The label and the L18NComponent term are set
            // together so they agree, and the tooltip is left as it is.
            if (null == value)
            {
                uiValue!.text = L18N.T("game.radar.not.activated");
                if (uiValueL18N)
                {
                    uiValueL18N!.Term = "game.radar.not.activated";
                }
                return;
            }

            if (tooltip)
            {
                if (obsCycle?.Value != null)
                {
                    // The getter reads obsCycle when invoked, so the tooltip follows later cycle
                    // changes without another RenderStatus.
                    tooltip!.TextGetter = () => obsCycle?.Value?.ToRichText() ?? "";
                }
            }

            // Each branch sets the text and the matching Term, and statuses not listed leave the
            // label unchanged.
            switch (value)
            {
                case GameRadarCycleStatus.SEARCHING:
                    // For example, SEARCHING with Ready at 0.456 shows the searching label
                    // followed by a bolded "45%".
                    uiValue!.text = $"{L18N.T("game.radar.searching")} {((obsReady?.Value ?? 0) + "%").Bolded()}";
                    if (uiValueL18N)
                    {
                        uiValueL18N!.Term = "game.radar.searching";
                    }
                    break;
                
                case GameRadarCycleStatus.SEARCHED:
                    uiValue!.text = L18N.T("game.radar.searched");
                    if (uiValueL18N)
                    {
                        uiValueL18N!.Term = "game.radar.searched";
                    }
                    break;
                
                case GameRadarCycleStatus.DONE:
                    uiValue!.text = L18N.T("game.radar.done");
                    if (uiValueL18N)
                    {
                        uiValueL18N!.Term = "game.radar.done";
                    }
                    break;
                
                case GameRadarCycleStatus.PAUSED:
                    uiValue!.text = L18N.T("game.radar.paused");
                    if (uiValueL18N)
                    {
                        uiValueL18N!.Term = "game.radar.paused";
                    }
                    break;
            }
        }
    }
}
