using App.Game;
using Common;
using Common.DI;
using Common.Log;

namespace App.DB.Support {
    /// <summary>
    /// The Game scene's autosave: at each new day the running game is saved to its slot through
    /// the save system. SaveManager binds one to the scene when the universe launches; it stops
    /// listening when the scene unloads.
    /// </summary>
    public class GameSaveManager : IDestroiable {
        private Inject<SaveManager> saveSystem;
        private Inject<GameUniverse> universe;
        private readonly Inject<Logger> logger;

        public GameSaveManager() {
            GameUniverse.Triggers.On("NewDay", new SimpleTrigger(SaveNewDay));
        }

        public void OnDestroyInstance() {
            GameUniverse.Triggers.Off("NewDay", new SimpleTrigger(SaveNewDay));
        }

        private void SaveNewDay() {
            if (!universe.Try(out var instance) || !saveSystem.Try(out var manager)) {
                return;
            }

            var saved = manager.TryToSave();
            logger.OnExists(it => it.Info(saved ? "New day {0}: game saved" : "New day {0}: game not saved", instance.Now));
        }
    }
}
