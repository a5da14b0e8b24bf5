/*
 * Runs the cabin screen, where the current visitor's documents are checked and the visitor is
 * accepted, rejected or ejected. Entering the screen locks saving under "checking", clears the
 * console, speech and dialogue views, resets the visit state and calls SayNext(false). Leaving
 * unlocks saving, asks the storyteller for the hour's story and, if a check is still running,
 * sends the documents back through the hatch and rejects the visitor. Update times the visit in
 * CHECKING state and does its periodic work about once a second. The accept, reject and eject
 * paths finish inside the transfer hatch's close callback and end in PopQueue, which clears busy
 * and availableRejectAccept.
 */
using App.View.Space;
using App.BehaviourX;
using App.BehaviourX.Table;
using App.DataTypes.Story;
using App.DB.Support;
using App.Game;
using App.Game.Achievement;
using App.Game.Incident;
using App.Game.Trigger;
using App.Game.Visit.Support;
using App.Systems.Components;
using App.View;
using App.View.Table;
using Common;
using Common.Audio;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.UX;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils = Common.Ext.Utils;

namespace App.Systems
{
    public partial class GameInCabinController : AbstractGameScreenController
    {
        [SerializeField] private SpeechView selfSpeechView;
        [SerializeField] private Tooltip visitTooltip;
        [SerializeField] private Button nextCallButton;
        [SerializeField] private Transform hudNearPersona;
        [SerializeField] private TableArea bigDeskArea;
        [SerializeField] private InteractiveObject2D consoleObject2D;
        [SerializeField] private TableHatchView transferView;
        [SerializeField] private TableChipSlotView[] chipSlotViews;

        [SerializeField] private SFX backgroundSFX;
        [SerializeField] private GameResources awardOnFoundTypo;
        [SerializeField] private GameResources awardOnCheck;
        [SerializeField] private GameResources penaltyOnSuccess;

        /// <summary>
        /// Cleared on entering the screen and in PopQueue; if still set on leave while the visit is
        /// CHECKING, OnLeave sends the documents back and rejects the visitor.
        /// </summary>
        private bool busy;
        /// <summary>
        /// Set by TryStartReject and TryStartAccept, which clear each other's flag; while either is
        /// set, console clicks are ignored. OnAfterLeave clears both.
        /// </summary>
        private bool isRejecting;
        private bool isAccepting;

        private GamePersonaVisit currentVisit;
        private GamePersonaVisit appliedAwardVisit;

        /// <summary>
        /// Exposed through AvailableRejectAccept; cleared when the screen is entered and in
        /// PopQueue.
        /// </summary>
        private bool availableRejectAccept;

        private readonly Inject<GameUniverse> universe;
        private readonly Inject<GameProtagonist> protagonist;
        private readonly Inject<GameUniverseMigration> migration;
        private readonly Inject<Common.Log.Logger> logger;

        private readonly Inject<PersonaSpawner> personaSpawner;

        /// <summary>
        /// Seconds since the last periodic tick in Update; reset to 0 at each tick, so any excess
        /// over one second is dropped.
        /// </summary>
        private float cycleTime;
        /// <summary>
        /// Seconds spent in CHECKING for the current visit, passed to CycleInCabin; reset whenever
        /// the visit is not checking.
        /// </summary>
        private float visitTime;
        /// <summary>
        /// In-game date when checking began; used for the 40-minute pause rule in Update.
        /// </summary>
        private GameDate visitStartChecking;
        private DmAudioSource backgroundAudioSource;

        private int acceptTryCount = 0;
        private int rejectTryCount = 0;

        public override bool UniverseNormalSpeed => true;
        public override bool NextDayLocked => true;

        public GamePersonaVisit CurrentVisit => currentVisit;
        public bool AvailableRejectAccept => availableRejectAccept;

        public override void OnNavigate(NavigatorScreen previous)
        {
            base.OnNavigate(previous);

            // Coming back from the computer screen keeps the running visit, so only the hatch is
            // reopened and the reset below is skipped.
            if (previous?.Name == "computer")
            {
                TableHatchView.Current.Open();
                return;
            }

            // Paired with Unlock("checking") in OnLeave, so the lock lasts as long as the cabin
            // screen.
            Deps.SaveManager.OnExists((SaveManager manager) =>
            {
                manager.Lock("checking");
            });

            TableConsoleView.Current.Clear();
            selfSpeechView.ClearAll(true);

            // clear dialogue view
            if (Dependency.TryGet(out DialogueView dialogueView))
            {
                dialogueView.Clear();
            }
            
            
            CabinElevatorView.Current.SwitchToBottom();

            // Resets the visit state before SayNext(false) starts the next call.
            availableRejectAccept = false;
            busy = false;
            currentVisit = null;
            SayNext(false);
        }

        public override void OnLeave(NavigatorScreen next)
        {
            base.OnLeave(next);
            // Going to the computer screen keeps the visit alive, matching the early return in
            // OnNavigate.
            if (next?.Name == "computer")
            {
                return;
            }

            if (Dependency.TryGet(out TableDeskView deskView))
            {
                deskView.StopFlashing();
            }

            if (busy)
            {
                if (currentVisit?.State == GamePersonaVisitState.CHECKING)
                {
                    // The visit is held in a local because currentVisit is set to null below,
                    // before the chained callbacks run; the chain returns the documents, closes
                    // the hatch, then rejects this visitor.
                    var leavingVisit = currentVisit;
                    MoveAllDocumentsToTransfer(leavingVisit, ()
                        => TransferAllDocuments(leavingVisit, () =>
                    {
                        RejectPersona(leavingVisit);
                    }));
                }
            }
            currentVisit?.Controller.HideDocuments();
            currentVisit = null;

            Deps.SaveManager.OnExists((SaveManager manager) =>
            {
                manager.Unlock("checking");
            });

            // Runs after the save unlock, each time the cabin is left for any screen other than
            // the computer.
            Deps.Storyteller.OnExists((GameStoryteller instance) =>
            {
                instance.TellForHour();
            });
        }

        public override void OnAfterLeave(NavigatorScreen previous)
        {
            base.OnAfterLeave(previous);
            // Cleared after the transition, so console clicks work again on the next visit to this
            // screen.
            isRejecting = false;
            isAccepting = false;
        }

        private void Start()
        {
            // Only logs a missing injection; the rest of Start still runs.
            if (!universe) Debug.LogError("Failed to inject @universe.Instance");
            if (!protagonist) Debug.LogError("Failed to inject @protagonist");

            if (backgroundSFX)
            {
                backgroundAudioSource = backgroundSFX.Play(gameObject);
                backgroundAudioSource.SmoothPlay();
            }

            if (nextCallButton)
            {
                // The parameterless SayNext passes true to SayNext(bool).
                nextCallButton.onClick.AddListener(SayNext);
            }

            if (consoleObject2D)
            {
                consoleObject2D.OnClick.AddListener(() =>
                {
                    // A console click opens the computer screen unless navigation is in progress
                    // or an accept or reject has been started.
                    if (Navigator.Current.IsBusy)
                    {
                        return;
                    }

                    if (isAccepting)
                    {
                        return;
                    }

                    if (isRejecting)
                    {
                        return;
                    }

                    Navigator.Current.Navigate("computer");
                });
            }
        }

        protected override void ToExit()
        {
        }

        public void Update()
        {
            if (currentVisit?.State == GamePersonaVisitState.CHECKING)
            {
                // While not checking, the else branch keeps setting this to now each frame, so it
                // marks the frame checking began; IsEmpty covers a default value.
                if (visitStartChecking.IsEmpty())
                {
                    visitStartChecking = GameDate.Now;
                }

                cycleTime += Time.deltaTime;
                visitTime += Time.deltaTime;

                // Periodic tick; cycleTime is reset to 0 instead of reduced by 1, so ticks are at
                // least one second apart.
                if (cycleTime > 1)
                {
                    // About a 5% chance per tick that the visitor says a "Checking.Fact" phrase.
                    if (GameRandom.Default.IsTrue(0.05f))
                    {
                        currentVisit.SayPhrase("Checking.Fact");
                    }

                    if (visitTooltip)
                    {
                        visitTooltip.TextGetter = () => currentVisit.ToRichText();
                    }

                    cycleTime = 0;
                    currentVisit.CycleInCabin(visitTime);

                    Deps.TriggerManager.OnExists((GameTriggerManager instance) =>
                    {
                        instance.TickInCabin(CurrentVisit);
                    });

                    // Once checking has run more than 40 in-game minutes, the universe is paused;
                    // this check repeats every tick, and the IsPaused guard keeps it from pausing
                    // twice.
                    if (GameDate.Now.DiffInMinutes(visitStartChecking) > 40)
                    {
                        Deps.Universe.OnExists((GameUniverse instance) =>
                        {
                            if (!instance.IsPaused)
                            {
                                instance.Pause();
                            }
                        });
                    }
                }
            }
            else
            {
                // Not checking: the tooltip shows nothing and all timers restart.
                if (visitTooltip)
                {
                    visitTooltip.TextGetter = () => "";
                }
                visitTime = 0;
                cycleTime = 0;
                visitStartChecking = GameDate.Now;
            }
        }

        public void CatchCompareInvalid()
        {
            // Without a current visit, no stat is counted; the two methods below follow the same
            // rule.
            if (currentVisit == null)
            {
                return;
            }

            Deps.Universe.OnExists((GameUniverse instance) =>
            {
                instance.Stats.IncCounter(GameStatCounter.CABIN_CATCH_COMPARE_INVALID);
            });
        }

        public void CatchCompareFailed()
        {
            if (currentVisit == null)
            {
                return;
            }

            Deps.Universe.OnExists((GameUniverse instance) =>
            {
                instance.Stats.IncCounter(GameStatCounter.CABIN_CATCH_COMPARE_FAILED);
            });
        }

        public void CatchCompareSuccess()
        {
            if (currentVisit == null)
            {
                return;
            }

            Deps.Universe.OnExists((GameUniverse instance) =>
            {
                instance.Stats.IncCounter(GameStatCounter.CABIN_CATCH_COMPARE_SUCCESS);
            });

            // The penalty applies only when penaltyOnSuccess is set and not empty.
            if (penaltyOnSuccess != null && penaltyOnSuccess.IsNotEmpty())
            {
                // Scaled by a random factor in 0.75–1.25, so a penalty of 100 of a resource
                // becomes 75 to 125.
                var penalty = penaltyOnSuccess.Muled(GameRandom.Default.Range(0.75f, 1.25f));
                currentVisit.Resources.Dec(penalty);
                // The message is built from an inverted copy with AutoFix off, so the amount taken
                // from the visitor stays as it was.
                var minus = new GameResources(penalty) { AutoFix = false };
                minus.Invert();

                var penaltyMessage = L18N.T("gm.radio.visit.give.resources", RichTexts.Links(minus, "  ", true, "", null, (ILinkable linkable) => RichTexts.Colored(((GameResource)linkable).Type.Title, Colors.LightGray)));
                // A sliding HUD note at hudNearPersona lists the taken resources with their titles
                // in light gray.
                HUDTextView.Create("CabinCatchCompareSuccess")
                    .WithText(penaltyMessage)
                    .SlideDown()
                    .AutoDestroy()
                    .ShowAt(hudNearPersona, new Vector2(0, 0));
            }
        }

        public void CatchNewInvalid(ComparableTarget invalidTarget)
        {
            // The method continues only if awardOnFoundTypo is set and not empty and the
            // protagonist is injected; the award itself is not applied here.
            if (awardOnFoundTypo == null)
            {
                return;
            }

            if (!awardOnFoundTypo.IsNotEmpty())
            {
                return;
            }

            if (!protagonist)
            {
                return;
            }
            
            // The trait is added once per visitor, on the first invalid item found.
            if (!currentVisit.Nature.HasTrait("Has Inspected Errors"))
            {
                currentVisit.Nature.AddTrait("Has Inspected Errors", currentVisit);
            }

            // The achievement is requested once more than one invalid document is found, so from
            // the second one onward.
            if (currentVisit.Documents.FoundInvalidCount > 1)
            {
                Deps.AchievementManager.OnExists((AchievementManager instance) =>
                {
                    instance.Achieve("the_bureaucrat");
                });
            }
        }

        /// <summary>
        /// Returns every document to the hatch, then closes it; onDone runs after the close
        /// animation.
        /// </summary>
        public void TransferAllDocuments(GamePersonaVisit visit, Action onDone = null)
        {
            MoveAllDocumentsToTransfer(visit, () =>
            {
                TableHatchView.Current.Close(() =>
                {
                    onDone?.Invoke();
                });
            });
        }

        public void MoveAllDocumentsToBigDesk()
        {
            MoveAllDocumentsToBigDesk(null);
        }

        /// <summary>
        /// Lays out the documents that are in the hatch on the big desk, or puts chips into free
        /// slots. onDone is meant to run once the pending moves end.
        /// </summary>
        public void MoveAllDocumentsToBigDesk(Action onDone)
        {
            var tableHatchView = TableHatchView.Current;
            var tableItems = tableHatchView.GetItems();

            if (CurrentVisit == null)
            {
                onDone?.Invoke();
                return;
            }

            // Only documents with a small view count; they are split into chip and non-chip
            // counts, e.g. three papers and one chip ask for preset (3, 1).
            var smallDocumentsCount = CurrentVisit.Documents.Where(doc => doc.View == null || !doc.View.Chip).Count(doc => doc.ViewSmall);
            var chipDocumentsCount = CurrentVisit.Documents.Where(doc => doc.View != null && doc.View.Chip).Count(doc => doc.ViewSmall);

            var positionPreset = bigDeskArea.GetPositionPreset(smallDocumentsCount, chipDocumentsCount);
            // With no layout for this mix, nothing moves and onDone runs at once.
            if (positionPreset == null)
            {
                onDone?.Invoke();
                return;
            }

            var items = CurrentVisit.Documents.Select(doc => doc.View).Where(view => view != null).Select(view => view.transform).ToArray();
            var count = 0;
            var exists = false;
            var freePositionIndex = 0;
            // Free spots are worked out against the positions of all the visit's large views.
            var freePositions = positionPreset.GetFreePositions(items);
            // Slots claimed in this pass; InsertedChip is set only when a chip's move ends, so
            // without this set two chips could pick the same empty slot.
            var busyChipSlotViews = new HashSet<TableChipSlotView>();

            CurrentVisit.Documents.ForEach((document) =>
            {
                // Only documents that are still in the hatch are moved.
                if (tableItems.Contains(document.ViewSmall))
                {
                    var documentView = document.ViewSmall;
                    if (documentView)
                    {
                        if (document.View.Chip)
                        {
                            var chipSlotView = chipSlotViews.Where(view => !busyChipSlotViews.Contains(view)).FirstOrDefault(view => view.InsertedChip == null);
                            if (chipSlotView != null)
                            {
                                busyChipSlotViews.Add(chipSlotView);
                                documentView.Take(documentView.transform.position);
                                // count holds moves still running; whichever callback brings it to
                                // zero calls onDone.
                                count++;
                                var position = chipSlotView.transform.position;
                                documentView.MoveTo(position, 0.5f, () =>
                                {
                                    count--;
                                    if (count == 0)
                                    {
                                        onDone?.Invoke();
                                    }
                                    documentView.Release(document.View.transform.position);
                                    chipSlotView.InsertChip(document.View);
                                });
                            }
                        }
                        else if (freePositionIndex < freePositions.Length)
                        {
                            exists = true;
                            // Moves are staggered: the first paper takes 0.55 s, the third 0.55 +
                            // 2 × 0.15 = 0.85 s.
                            var time = 0.55f + freePositionIndex * 0.15f;
                            var position = freePositions[freePositionIndex].position;
                            count++;
                            documentView.Take(documentView.transform.position);
                            documentView.MoveTo(position, time, () =>
                            {
                                count--;
                                if (count == 0)
                                {
                                    onDone?.Invoke();
                                }
                                documentView.Release(document.View.transform.position);
                            });
                            freePositionIndex++;
                        }
                    }
                }
            });

            if (!exists)
            {
                onDone?.Invoke();
            }
        }

        /// <summary>
        /// Sends every document not already in the hatch back to it, pulling chips out of their
        /// slots first. onDone runs when the last move ends, or at once if nothing moves.
        /// </summary>
        public void MoveAllDocumentsToTransfer(GamePersonaVisit visit, Action onDone = null)
        {
            var tableHatchView = TableHatchView.Current;
            var tableItems = tableHatchView.GetItems();
            var count = 0;
            var exists = false;

            visit.Documents.ForEach((document) =>
            {
                if (!tableItems.Contains(document.ViewSmall))
                {
                    var documentView = document.View;
                    if (documentView)
                    {
                        if (documentView.LinkedChipSlot)
                        {
                            documentView.LinkedChipSlot.PullOut();
                        }
                        count++;
                        exists = true;
                        // The large view is moved when it is shown; otherwise the small view is
                        // moved.
                        if (!documentView.IsShowed)
                        {
                            documentView = document.ViewSmall;
                        }
                        documentView.MoveTo(tableHatchView.transform.position, GameRandom.Default.Range(0.75f, 1f), () =>
                        {
                            count--;
                            if (count == 0)
                            {
                                onDone?.Invoke();
                            }
                        });
                    }
                }
            });

            if (!exists)
            {
                onDone?.Invoke();
            }
        }

        public void RejectPersona(GamePersonaVisit visit, bool checking = true)
        {
            // Inspected makes any later reject, eject or accept of the same visit do nothing.
            if (visit.Inspected)
            {
                return;
            }
            visit.Inspected = true;

            // All outcome work waits for the transfer hatch to finish closing.
            transferView.Close(() =>
            {
                visit.RejectFor(true);
                GM.Trigger("RejectPersona", visit);
                Deps.TriggerManager.Get.RejectVisit(visit);

                PopQueue(visit, checking);

                // The visit is ended as invalid documents, and the visitor is sent to exit from
                // the station's root block.
                visit.ToOver(GameVisitOverReason.INVALID_DOCUMENTS);
                visit.ApplyTarget(new GamePersonaTarget(
                    Deps.SpaceStation.Get.RootBlock,
                    App.Game.Visit.Goal.Goals.EXIT
                ));
                // Picks a random numbered quote key and shows it as the visitor's thought with
                // mood icons.
                var logMessage = L18N.T($"visitor.quote.when.invalid.and.reject.{GameRandom.Default.Range(0, 6)}");
                visit.Think(new GamePersonaVisitThink(
                    null,
                    $"{RichTexts.Icon("mood-sick")}{RichTexts.Icon("papers-burn")} {logMessage}",
                    30
                ));
            });
        }

        public void EjectPersona(GamePersonaVisit visit)
        {
            if (visit.Inspected)
            {
                return;
            }
            visit.Inspected = true;

            transferView.Close(() =>
            {
                // Unlike reject, no over reason or exit target is set here, and PopQueue runs with
                // checking on.
                visit.EjectFor();
                GM.Trigger("EjectPersona", visit);

                PopQueue(visit);
            });
        }

        public void AcceptPersona(GamePersonaVisit visit, bool checking = true, Action onDone = null)
        {
            if (visit.Inspected)
            {
                // onDone still runs when the visit was already inspected, so callers are not left
                // waiting.
                onDone?.Invoke();
                return;
            }
            visit.Inspected = true;

            transferView.Close(() =>
            {
                GM.Trigger("AcceptPersona", visit);
                Deps.TriggerManager.Get.AcceptVisit(visit);
                visit.PrepareAcceptFor();

                var checkValid = true;
                if (checking)
                {
                    // With checking on, the visit is checked before acceptance.
                    checkValid = CheckVisit(visit);
                }

                if (!checkValid)
                {
                    // A failed check flashes the desk red; PopQueue is called with checking off,
                    // so CheckVisit does not run again, and the visitor is still accepted.
                    if (Dependency.TryGet(out TableDeskView deskView))
                    {
                        deskView.StartFlashing(Color.red, 0.6f);
                    }
                    
                    PopQueue(visit, false);
                    visit.AcceptFor(true);

                    onDone?.Invoke();
                    return;
                }

                visit.AcceptFor(true);

                // On a passed check, PopQueue runs CheckVisit again when checking is on.
                PopQueue(visit, checking);

                onDone?.Invoke();
            });
        }

        private void PopQueue(GamePersonaVisit visit, bool checking = true)
        {
            // Ends a visit: hides the visitor, fires "FinishVisit", optionally checks the visit,
            // and clears the flags so the next call can start.
            visit.Controller.Hide();
            GM.Trigger("FinishVisit", visit);
            if (checking)
            {
                CheckVisit(visit);
            }
            availableRejectAccept = false;
            busy = false;
            visit.Result.IsStateValid();
        }

        public void SayNext()
        {
            SayNext(true);
        }

        public void ShowAccessDenied()
        {
            TableConsoleView.Current.Warning($"{L18N.T("gm.cabin.access.denied.label")}.");
        }

        public bool TryStartEject()
        {
            // Uses the same TriggerStartReject gate as TryStartReject, but changes no flags or
            // counters.
            if (!currentVisit.TriggerStartReject())
            {
                ShowAccessDenied();
                return false;
            }

            return true;
        }

        public bool TryStartReject()
        {
            var result = currentVisit.TriggerStartReject();
            if (!result)
            {
                ShowAccessDenied();
                return false;
            }

            // Counts each permitted start; a refused start changes no state.
            rejectTryCount++;

            isRejecting = true;
            isAccepting = false;
            return true;
        }

        public bool TryStartAccept()
        {
            var result = currentVisit.TriggerStartAccept();
            if (!result)
            {
                ShowAccessDenied();
                return false;
            }

            // Counts a permitted accept and switches the screen from rejecting to accepting mode.
            acceptTryCount++;

            isAccepting = true;
            isRejecting = false;
            return true;
        }
    }
}
