/*
 * Shows a modal list of the signals found by a SEARCHED radar cycle and lets the player pick one.
 * TryShow checks a chain of preconditions, pauses the universe, locks hot keys, builds the list
 * items from the storyteller's incidents and animates the message pane open. Picking a signal asks
 * for confirmation, then Hide releases the hot-key lock and unpauses, and the radar's Done
 * receives the cycle and the chosen incident uid. Hide has to undo what TryShow set up, using the
 * same lock key and the stored unpause action.
 */
using JetBrains.Annotations;
using System;
using System.Linq;
using App.Game;
using App.Game.Incident;
using App.Game.Radar;
using App.Systems;
using Common.GFX;
using Common.Types;
using Common.Unity.Attributes;
using Common.Unity.Views;
using Common.UX;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace App.View.Radar
{
    [UseInjectionOnlyInEditor]
    public class GalacticRadarSignalsWindowView : Common.Unity.AbstractComponent
    {
        [SerializeField, Autowired(AutowiredType.Self), UsedImplicitly]
        private Image background;
        
        [SerializeField, Member("MessagePane"), UsedImplicitly]
        private RectTransform uiMessagePane;

        [SerializeField, Member("Signals"), UsedImplicitly]
        private ListView uiSignals;
        
        private ObservableValue<ulong> obsL18N;
        /// <summary>
        /// Returned by PauseAndUnpauseAction in TryShow and invoked in Hide, so each successful
        /// show pauses once and each hide resumes once.
        /// </summary>
        private Action unpauseAction;

        protected override void Awake()
        {
            base.Awake();
        }

        public void TryShow()
        {
            // Returning early when already shown keeps a second pause and hot-key lock from being
            // taken.
            if (gameObject.activeSelf || gameObject.activeInHierarchy)
            {
                return;
            }

            var currentCycle = Deps.Radar.GetOrDefault?.CurrentCycle;
            if (currentCycle == null)
            {
                return;
            }
            if (currentCycle.Status != GameRadarCycleStatus.SEARCHED)
            {
                return;
            }
            if (currentCycle.Signals is not { Length: > 0 })
            {
                return;
            }

            if (Navigator.Current.IsBusy)
            {
                return;
            }

            var screen = Navigator.Current.CurrentScreen.Name;
            // The window opens only on the space station or lab screens; on any other screen the
            // signals wait for a later call.
            if (screen != "space_station" && screen != "lab")
            {
                return;
            }
            
            unpauseAction = Deps.Universe.Get.PauseAndUnpauseAction("Radar", 0);
            GameController.LockHotKeys("GalacticRadarSignalsWindow");
            // Signal uids the storyteller cannot resolve are dropped, so the list may hold fewer
            // items than Signals.Length.
            uiSignals.Items = currentCycle.Signals.Select(uid =>
                    Deps.Storyteller.Apply(it => it.TryFindByUid(uid, out var incident) ? incident : null)
                )
                .Where(it => it != null)
                .Select(it => new ListViewItem(
                    L18N.ExprOrT(it.Title),
                    IconPacks.Get(it.Icon),
                    L18N.Expr(it.SubTitle ?? it.Description)
                ) { Value = it })
                .ToArray();
            // Clearing listeners first keeps SelectSignal from being attached once more on every
            // show.
            uiSignals.OnSelected.RemoveAllListeners();
            uiSignals.OnSelected.AddListener(SelectSignal);
            gameObject.SetActive(true);
            background.enabled = true;
            
            if (uiMessagePane)
            {
                // DOComplete runs any running tween to its end before DOKill, so the sizeDelta
                // read next is the pane's full size and not a half-animated height.
                uiMessagePane.DOComplete();
                uiMessagePane.DOKill();
                
                var sizeDelta = uiMessagePane.sizeDelta;
                // The pane starts at zero height and grows back to its full size over half a
                // second.
                uiMessagePane.sizeDelta = new Vector2(sizeDelta.x, 0);
                uiMessagePane.DOSizeDelta(sizeDelta, 0.5f).SetEase(Ease.Linear).Play();
            }
        }

        private void Hide()
        {
            GameController.UnlockHotKeys("GalacticRadarSignalsWindow");
            gameObject.SetActive(false);
            unpauseAction?.Invoke();
        }

        private void SelectSignal(ListViewItem item, Transform arg1)
        {
            // The cycle is captured at selection time and passed to Done even if the radar changes
            // before the player confirms.
            var cycle = Deps.Radar.GetOrDefault?.CurrentCycle;
            if (cycle == null)
            {
                return;
            }
            
            if (item?.Value is GameIncident incident)
            {
                Common.View.Windows.Confirm(L18N.T("gm.radar.choose.signal.confirm.what.msg", RichTexts.Bolded(L18N.ExprOrT(incident.Title))), "confirm.title", onYes: () =>
                {
                    // Hide runs before Done, so the pause and hot-key lock are released first; if
                    // no radar instance exists, OnExists does nothing and the window still closes.
                    Hide();
                    Deps.Radar.OnExists(instance =>
                    {
                        instance.Done(cycle, incident.Uid);
                    });
                });
            }
        }
    }
}
