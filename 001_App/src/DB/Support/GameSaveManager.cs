using App.Game;
using Common.DI;
using Common.Log;

namespace App.DB.Support {
    /// <summary>
    /// Holds injected save, universe and logger dependencies.
    /// </summary>
    public class GameSaveManager {
        private Inject<SaveManager> saveSystem;
        private Inject<GameUniverse> universe;
        private readonly Inject<Logger> logger;
    }
}
