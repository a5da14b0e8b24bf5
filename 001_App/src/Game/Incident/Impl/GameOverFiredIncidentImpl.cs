/*
 * Game-over incident for being fired. Prepare records every negative protagonist resource in the
 * "_Debts" argument for display. Cancel sets those negative balances to zero, so the player keeps
 * playing. Begin passes the "Flags" argument to the game-over controller, if one is registered,
 * and navigates to the "game_over_fired" screen.
 */
using System;
using System.Linq;
using App.Systems;
using Common.DI;
using Common.Ext;
using Common.Types;

namespace App.Game.Incident.Impl {
    [GameIncidentInfo("GameOverFired", "Flags")]
    public class GameOverFiredIncidentImpl : AbstractIncidentImpl {

        public GameOverFiredIncidentImpl(GameIncident incident) : base(incident) { }

        public override string GetTitleInfoText() {
            return L18N.T("gm.the.end.label");
        }
        
        public override void Prepare() {
            base.Prepare();

            // Only resources with a value below zero are taken; Invert is applied to this filtered
            // set before it is formatted, and the protagonist's own resources are not changed.
            var debts = Deps.Protagonist.Get.Resources.Filtered(resource => resource.Value < 0);
            debts.Invert();

            incident.Arguments["_Debts"] =
                string.Join(", ", debts.Select(it => it.ToString()));
        }

        public override void Cancel(GameIncidentAnswer answer) {
            // Each negative resource is set to exactly zero, and positive values are left
            // untouched, before the base hook runs.
            foreach(var resource in Deps.Protagonist.Get.Resources) {
                if(resource.Value < 0) resource.Set(0);
            }

            base.Cancel(answer);
        }

        public override void Begin(GameIncidentAnswer gameIncidentAnswer) {
            base.Begin(gameIncidentAnswer);

            // The controller is optional; when it is not registered, the flags are dropped and
            // navigation still happens.
            if(Dependency.TryGet<GameOnGameOverController>(out var controller)) {
                controller.Flags = GetString("Flags");
            }
            
            Navigator.Current.Navigate("game_over_fired");
        }
    }
}
