using App.BehaviourX;
using App.BehaviourX.Table;
using App.Game;
using App.View;
using App.View.Table;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Systems
{
    public partial class GameInCabinController
    {
        /// <summary>
        /// Calls the first visit waiting for the check into the cabin: the persona comes in at the
        /// spawner, its documents arrive through the hatch and the console loads it; accept and
        /// reject are allowed once it stands there. With say, the protagonist calls it aloud and
        /// the console tells when nobody waits. Nothing happens while a visit is being checked.
        /// </summary>
        private void SayNext(bool say)
        {
            if (busy || !universe || !personaSpawner) return;

            var visit = (migration.Try(out var visits) ? visits : universe.Get.Migration).CheckingVisit;
            if (visit == null)
            {
                if (say) TableConsoleView.Current.Warning($"{L18N.T("gm.cabin.no.visitors.label")}.");
                return;
            }

            busy = true;
            currentVisit = visit;
            acceptTryCount = 0;
            rejectTryCount = 0;
            if (say) selfSpeechView.Say(L18N.T_RandomOfSerial("gm.phrase.checking.next", 1));

            visit.Result.ShowAt(personaSpawner.Get.transform.position);
            visit.Controller.Idle();
            TableConsoleView.Current.CommandWithProgress("call", visit.FullName);
            visit.Controller.ComeIn(0f, () =>
            {
                // The cabin was left while it came in, or the visit was decided and frees the cabin.
                if (currentVisit != visit) return;
                if (!visit.IsCheckingStateValid)
                {
                    busy = false;
                    currentVisit = null;
                    return;
                }

                // The documents come in through the hatch; once it is open, closing it sends back
                // what lies under it.
                transferView.Mode = TableHatchMode.IN;
                visit.Controller.ShowDocuments(transferView);
                transferView.Open(() =>
                {
                    transferView.Mode = TableHatchMode.OUT;
                    TableConsoleView.Current.LoadVisit(visit);
                    if (ComparableSystem.Exists) ComparableSystem.Current.LoadVisit(visit);
                    // The levers locked by the last decision take this one.
                    TableButton.Unlock("accept");
                    TableButton.Unlock("reject");
                    availableRejectAccept = true;
                });
            });
        }

        /// <summary>
        /// The cabin's eject button: once the visit being checked may be sent off, its documents go
        /// back through the hatch and it is ejected.
        /// </summary>
        public void EjectPersona()
        {
            var visit = currentVisit;
            if (visit == null || !availableRejectAccept || !TryStartEject()) return;
            TableConsoleView.Current.Command("eject");
            MoveAllDocumentsToTransfer(visit, () => TransferAllDocuments(visit, () => EjectPersona(visit)));
        }

        /// <summary>
        /// Judges the decision just taken on the visit: accepting is right when all its documents
        /// are valid, rejecting when any is not. A right decision earns awardOnCheck, once per visit
        /// (an accepted visit is checked again when it leaves the queue).
        /// </summary>
        private bool CheckVisit(GamePersonaVisit visit)
        {
            if (visit?.Result == null) return false;

            var accepted = visit.Result.State == PersonaResultState.ACCEPTED;
            var right = accepted == visit.IsAllDocumentsValid;
            if (appliedAwardVisit == visit) return right;
            appliedAwardVisit = visit;

            if (logger.Try(out var log))
                log.Info("Cabin check of {0}: {1}, {2}", visit.FullName, accepted ? "accepted" : "rejected", right ? "right" : "wrong");

            if (right && awardOnCheck != null && awardOnCheck.IsNotEmpty() && protagonist)
            {
                protagonist.Get.Earn(awardOnCheck);
                HUDTextView.Create("CabinCheckAward")
                    .WithText(RichTexts.Links(awardOnCheck, "  ", true))
                    .SlideUp()
                    .AutoDestroy()
                    .ShowAt(hudNearPersona, Vector2.zero);
            }

            return right;
        }
    }
}
