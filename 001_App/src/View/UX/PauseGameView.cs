/*
 * Pause menu window. The menu key closes it, and its buttons open the load, settings or exit
 * dialogs or save the game. The load button is hidden in demo sessions. Exit asks whether to go to
 * the main menu, go to the desktop or cancel.
 */
using App.DB.Support;
using App.Systems;
using Common.DI;
using Common.UX;
using Common.Types;
using Common.Unity;
using Common.Unity.Attributes;
using Common.View;
using Common.Input;
using UnityEngine;
using UnityEngine.UI;

namespace App.View.UX {
    [UseInjectionOnlyInEditor]
    public class PauseGameView : AbstractComponent {
        [Autowired] [SerializeField] private WindowContentTemplate template;
        private readonly Inject<SaveManager> saveManager = null;
        [SerializeField] [Member] private Button loadGameButton;
        [SerializeField] [Member] private Button saveGameButton;

        private void Update() {
            if (UniInput.IsMenuDown()) {
                template.WindowView.Hide();
            }
        }
        
        private void Start() {
            // Runs the demo check at Start as well as on each enable.
            OnEnable();
        }

        private void OnEnable() {
            // Without a story universe, the default false keeps the load button visible.
            var isDemo = Deps.StoryUniverse.Apply(it => it.Demo, false);
            loadGameButton.gameObject.SetActive(!isDemo);
        }

        [OnAction("LoadGameButton")]
        private void LoadGame() {
            Windows.CreateByTemplate("StartGame").ShowModal();
        }

        [OnAction("SaveGameButton")]
        private void SaveGame() {
            saveManager.Get.TryToSave();
        }

        [OnAction("OptionsButton")]
        public void Options() {
            Windows.CreateByTemplate("GameSettings").SetDestroyOnHide().ShowModal();
        }

        [OnAction("ExitButton")]
        private void Exit() {
            var quitTitle = L18N.T("exit.title");
            Windows
                .CreateMessage(L18N.T("exit.game.session.warning.message"), quitTitle)
                .SetButtons(
                    new ListViewItem(RichTexts.Bolded(L18N.T("exit.menu.button"))) {
                        Uid = "menu"
                    },
                    new ListViewItem(L18N.T("exit.desktop.button")) {
                        Uid = "exit"
                    },
                    new ListViewItem(L18N.T("button.cancel"))
                ).OnResult((result => {
                    // The cancel item has no Uid, so its result matches neither branch and the
                    // dialog simply closes.
                    if ((string) result == "exit") {
                        // Resets the time scale to normal before the game quits or changes scene.
                        Time.timeScale = 1;
                        // The game is saved to its slot before quitting; it is skipped silently when
                        // no save manager exists.
                        Deps.SaveManager.OnExists(manager => { manager.TryToSave(); });
                        Application.Quit();
                    } else if ((string) result == "menu") {
                        Time.timeScale = 1;
                        Deps.SaveManager.OnExists(manager => { manager.TryToSave(); });
                        // The menu path saves first in the same way, then loads the Menu scene.
                        MainMenuController.LoadScene("Menu");
                    }
                })).ShowModal();
        }
    }
}
