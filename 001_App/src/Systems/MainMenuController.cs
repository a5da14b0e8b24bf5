/*
 * Binds the main menu buttons to windows and scene loads. Methods tagged OnAction are wired to
 * buttons by name. Play, NewGame and Settings show windows by template, Load opens a modal load
 * window, and Exit asks for confirmation before quitting. The remaining methods load scenes by
 * name directly.
 */
using App.DataTypes.Story;
using App.DB.Support;
using Common.DI;
using Common.UX;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Components;
using Common.View;
using Common.View.XWindows;
using App.View;
using Common;
using Common.Ext;
using Common.Input;
using Common.Types;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils = Common.Ext.Utils;

namespace App.Systems {
    /// <summary>
    /// Controls Main Menu of the game
    /// </summary>
    [UseInjectionOnlyInEditor]
    public partial class MainMenuController : AbstractComponent {
        
        [SerializeField] private DataTypes.Story.Story playStory;
        [SerializeField] private DataTypes.Story.Story sandboxStory;

        [SerializeField, Member] private Button loadGameButton;
        
        [SerializeField, Member] private ListView languages;
        
        private readonly Inject<SaveManager> saveManager;

        protected override void Awake() {
            base.Awake();
            // Language list handling runs only when a ListView is assigned in the inspector.
            if (languages)
                HandleLanguages();
        }

        public static void LoadScene(string scene) {
            // Unlike the scene methods below, this goes through SceneLoader rather than
            // SceneManager.LoadScene.
            SceneLoader.Load(scene);
        }

        #region [======================== BUTTONS ===================================]
        
        
        [OnAction("PlayButton")]
        public void Play() {
            Windows.ShowByTemplate("StartGame");
        }

        [OnAction("NewGameButton")]
        public void NewGame() {
            Windows.ShowByTemplate("NewGame");
        }

        [OnAction("LoadGameButton")]
        public void Load() {
            // The load window is built from its template, destroyed when hidden rather than kept,
            // and shown modally.
            Windows.CreateByTemplate("LoadGame")
                .SetDestroyOnHide()
                .ShowModal();
        }

        [OnAction("ExitButton")]
        public void Exit() {
            // Application.Quit is handed to the confirm dialog as a callback rather than called
            // here.
            Windows.Confirm("exit.confirm.message".T(), "confirm.title", null, Application.Quit);
        }

        [OnAction("SettingsButton")]
        public void Settings() {
            Windows.ShowByTemplate("GameSettings");
        }

        // load the 'MainMenu' scene
        public void MainMenu() {
            // The scene actually loaded is named "Menu".
            SceneManager.LoadScene("Menu");
        }

        // load the 'Credits' scene
        public void Credits() {
            SceneManager.LoadScene("Credits");
        }

        public void CharacterCreator() {
            // Loads the "Constructor" scene directly with SceneManager, like the other scene
            // buttons.
            SceneManager.LoadScene("Constructor");
        }
       
        #endregion

    }

}
