/*
 * Shows the end-of-run screen while the universe is paused and the next day is locked. On arrival
 * it places the protagonist's visit, when the migration has one, at a fixed spot, idle and
 * discontented and looking aside, and it reveals the exit button. Exiting marks the universe with
 * "GameOver" = "1", releases the "incident" save lock, tries to save and loads the menu scene.
 * OnLeave finishes any pending overMessage.
 */
using UnityEngine;
using UnityEngine.UI;
using App.Game;
using App.View.UX;
using DG.Tweening;
using Common.DI;
using Common.Types;
using Common.Unity.Attributes;
using Common.View;
using App.DB;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DB.Support;

namespace App.Systems {
    public class GameOnGameOverController : AbstractGameScreenController {
        [SerializeField]
        private Transform protagonistPosition;

        [SerializeField]
        private StoryCharacter protagonistCharacter;

        public string Flags { get; set; }

        private FocusMessage overMessage;

        [Member("ExitButton")]
        private Button exitButton;

        public override bool UniversePaused => true;

        public override bool NextDayLocked => true;

        protected override void ToExit() {
            
        }

        [OnAction("ExitButton")]
        public void DoExit() {
            Deps.Universe.OnExists((instance) => {
                instance.SetValue("GameOver", "1");
            });
            
            // The incident that ended the game still holds the incident save lock: its end is the
            // end of the run, which this save records.
            Deps.SaveManager.OnExists((instance) => {
                instance.Unlock("incident");
                instance.TryToSave();
            });
            
            // The scene load comes last, so the flag and the save are done before leaving.
            MainMenuController.LoadScene("Menu");
        }

        private GamePersonaVisit DeterminateProtagonistVisit()
        {
            // Returns null when the migration has no visit for this character; OnNavigate then
            // skips placing the protagonist.
            if (Deps.Universe.Get.Migration.TryGetVisitByCharacter(protagonistCharacter, out var visit))
            {
                return visit;
            }

            return null;
        }

        public override void OnNavigate(NavigatorScreen previous) {
            base.OnNavigate(previous);

            var visit = DeterminateProtagonistVisit();
            if (visit != null) {
                visit.Result.ShowAt(protagonistPosition.position);
                visit.Controller.Idle(true);
                visit.Controller.SwitchToDiscontent();
                visit.Controller.EachEye(view => {
                    view.LookAtTemporarily(new Vector2Int(1, 1), 10);
                });
            }

            if (exitButton) {
                exitButton.gameObject.SetActive(true);
            }
        }

        public override void OnLeave(NavigatorScreen next) {
            base.OnLeave(next);
            
            // Cleared after Done so a later leave does not finish the same message twice.
            if (overMessage != null) {
                overMessage.Done();
                overMessage = null;
            }
        }
    }
}
