using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using App.DataTypes.Story;
using App.Game;
using Common.DI;
using Common.View.XWindows;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace App.DB.Support {
    /// <summary>
    /// Keeps the games in numbered slots under persistentDataPath/Saves, a folder a slot with the
    /// save, its meta and a copy per day, and tells the Game scene what to do when it starts. The
    /// instance of the first scene serves the whole session; later ones remove themselves.
    /// </summary>
    public class SaveManager : MonoBehaviour {
        private const string GAME_SCENE = "Game";
        private const string MENU_SCENE = "Menu";
        private const string DEBUG_FILE_NAME = "Debug.save";

        [SerializeField] private int slotCount = 5;

        /// <summary>
        /// Lock names are compared case-insensitively; any one held stops TryToSave.
        /// </summary>
        /// <summary>
        /// Saves name their story; reading one needs the story universe, in the menu too.
        /// </summary>
        [SerializeField] private StoryUniverse storyUniverse;
        private readonly ISet<string> locks = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private SaveData current;
        private SaveUniverseData pending;

        public SaveManagerLaunchMode LaunchMode { get; private set; }

        /// <summary>
        /// The story the Game scene launches: the chosen one for a new game, the save's for a load.
        /// </summary>
        public Story Story { get; private set; }

        /// <summary>
        /// The slot of the game being played; null in the menu.
        /// </summary>
        public SaveGame CurrentSaveGame { get; private set; }

        /// <summary>
        /// Every slot by number, null where it holds no game.
        /// </summary>
        public Dictionary<int, SaveGame> Slots => Enumerable.Range(0, slotCount).ToDictionary(slot => slot, ReadSlot);

        /// <summary>
        /// The debug file holds a game that DebugLoad can take in.
        /// </summary>
        public bool HasDebugSave => TryRead<SaveData>(Path.Combine(SavesPath, DEBUG_FILE_NAME))?.UniverseData != null;

        private static string SavesPath => Path.Combine(Application.persistentDataPath, "Saves");

        /// <summary>
        /// The content store's JSON settings and converters; they are static, so any store writes
        /// the same.
        /// </summary>
        private static ContentStore Json => Deps.ContentStore.GetOrDefault ?? new ContentStore();

        private void Awake() {
            if (FindObjectsOfType<SaveManager>(true).Any(it => it != this)) {
                DestroyImmediate(this);
                return;
            }

            DontDestroyOnLoad(gameObject);
            if (storyUniverse) Dependency.Register(storyUniverse);
            SceneManager.sceneLoaded += OnSceneLoaded;
            GameUniverse.Triggers.On("Launch", OnLaunch);
        }

        private void OnDestroy() {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            GameUniverse.Triggers.Off("Launch", OnLaunch);
        }

        public void Lock(string who) {
            locks.Add(who);
        }

        public void Unlock(string who) {
            locks.Remove(who);
        }

        /// <summary>
        /// Starts the Game scene on a new game of the story in the slot; it is written when the
        /// universe launches.
        /// </summary>
        public void NewGame(Story story, int slot, string name) {
            var saveGame = new SaveGame { Slot = slot, Name = name, Story = story, PlayedAt = DateTime.UtcNow };
            Launch(SaveManagerLaunchMode.NEW_GAME, story, saveGame, NewData(name), null);
        }

        /// <summary>
        /// Reads the slot's save and starts the Game scene, whose universe takes it in when it
        /// launches. False, and nothing changes, when the save can't be read.
        /// </summary>
        public bool Load(SaveGame saveGame) {
            var data = saveGame == null ? null : TryRead<SaveData>(PathOf(saveGame, saveGame.FileName));
            if (data?.UniverseData == null) {
                return false;
            }

            Launch(SaveManagerLaunchMode.LOAD_GAME, data.UniverseData.Story ?? saveGame.Story, saveGame, data, data.UniverseData);
            return true;
        }

        /// <summary>
        /// Writes the running game into the slot, its own when none is given. Nothing is written
        /// while a lock is held, before the universe launches, or when the game has no slot.
        /// </summary>
        public bool TryToSave(int? slot = null) {
            var target = slot ?? CurrentSaveGame?.Slot;
            if (locks.Count > 0 || target == null || !Deps.Universe.Try(out var universe) || !universe.IsLaunched) {
                Debug.Log($"Game not saved (slot = {target}, locks = {string.Join(", ", locks)})");
                return false;
            }

            var saveGame = new SaveGame {
                Slot = target.Value,
                Name = current?.Name,
                PlayedAt = DateTime.UtcNow,
                Story = universe.Story,
                Stats = new SaveGameStats { DayLeft = universe.DayLeft, Date = universe.Now },
            };
            current ??= NewData(saveGame.Name);
            current.UpdatedAt = saveGame.PlayedAt;
            current.UniverseData = universe.ToData();
            try {
                Write(saveGame, current);
            }
            catch (Exception ex) {
                Debug.LogError("Failed to save game to slot " + saveGame.Slot + ", " + ex.Message);
                Debug.LogException(ex);
                return false;
            }

            if (CurrentSaveGame == null || CurrentSaveGame.Slot == saveGame.Slot) {
                CurrentSaveGame = saveGame;
            }
            Debug.Log($"Game saved to slot {saveGame.Slot} ({saveGame.Stats.Date})");
            return true;
        }

        public void Delete(SaveGame saveGame) {
            var directory = Path.Combine(SavesPath, saveGame.DirectoryName);
            if (Directory.Exists(directory)) {
                Directory.Delete(directory, true);
            }
            if (CurrentSaveGame?.Slot == saveGame.Slot) {
                CurrentSaveGame = null;
            }
        }

        /// <summary>
        /// Writes the running universe to the debug file, whatever the locks.
        /// </summary>
        public void DebugSave() {
            if (!Deps.Universe.Try(out var universe) || !universe.IsLaunched) {
                Debug.LogWarning("Debug save skipped: no launched universe");
                return;
            }

            var data = NewData(current?.Name);
            data.UpdatedAt = data.CreatedAt;
            data.UniverseData = universe.ToData();
            Directory.CreateDirectory(SavesPath);
            File.WriteAllText(Path.Combine(SavesPath, DEBUG_FILE_NAME), Json.WriteJson(data));
        }

        /// <summary>
        /// Loads the debug file into the running universe, which goes on in the given slot.
        /// </summary>
        public void DebugLoad(SaveGame saveGame = null) {
            var data = TryRead<SaveData>(Path.Combine(SavesPath, DEBUG_FILE_NAME));
            if (data?.UniverseData == null || !Deps.Universe.Try(out var universe)) {
                Debug.LogWarning("Debug load skipped: no debug save or no universe");
                return;
            }

            LaunchMode = SaveManagerLaunchMode.LOAD_DEBUG;
            CurrentSaveGame = saveGame ?? CurrentSaveGame;
            pending = null;
            universe.LoadData(data.UniverseData);
        }

        private void Launch(SaveManagerLaunchMode mode, Story story, SaveGame saveGame, SaveData data, SaveUniverseData universeData) {
            LaunchMode = mode;
            Story = story;
            CurrentSaveGame = saveGame;
            current = data;
            pending = universeData;
            SceneLoader.Load(GAME_SCENE);
        }

        /// <summary>
        /// The Game scene's universe has launched: a loaded game takes in its save, a new game
        /// takes its slot at once, and the scene gets its daily autosave.
        /// </summary>
        private void OnLaunch(string trigger, object arg) {
            var universe = arg as GameUniverse ?? Deps.Universe.Get;
            if (pending != null && universe != null) {
                universe.LoadData(pending);
                pending = null;
            } else if (LaunchMode == SaveManagerLaunchMode.NEW_GAME) {
                TryToSave();
            }
            Scope.Scene.Bind<GameSaveManager>().FromInstance(new GameSaveManager());
        }

        /// <summary>
        /// Locks belong to the scene that took them. Back in the menu no game is played any more.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
            if (mode == LoadSceneMode.Additive) {
                return;
            }

            locks.Clear();
            if (scene.name == MENU_SCENE) {
                CurrentSaveGame = null;
                pending = null;
            }
        }

        private static SaveData NewData(string name) {
            return new SaveData { Uid = Guid.NewGuid().ToString(), Name = name, CreatedAt = DateTime.UtcNow };
        }

        private static SaveGame ReadSlot(int slot) {
            var probe = new SaveGame { Slot = slot };
            var saveGame = TryRead<SaveGame>(PathOf(probe, probe.FileMetaName));
            if (saveGame != null) {
                saveGame.Slot = slot;
            }
            return saveGame;
        }

        private static string PathOf(SaveGame saveGame, string fileName) {
            return Path.Combine(SavesPath, saveGame.DirectoryName, fileName);
        }

        private static void Write(SaveGame saveGame, SaveData data) {
            Directory.CreateDirectory(Path.Combine(SavesPath, saveGame.DirectoryName));
            var json = Json.WriteJson(data);
            File.WriteAllText(PathOf(saveGame, saveGame.FileName), json);
            // One copy a day: later saves of the same day overwrite it.
            File.WriteAllText(PathOf(saveGame, saveGame.DailyFileName), json);
            // The meta goes last, so a listed slot always has its save.
            File.WriteAllText(PathOf(saveGame, saveGame.FileMetaName), Json.WriteJson(saveGame));
        }

        private static T TryRead<T>(string path) where T : class {
            if (!File.Exists(path)) {
                return null;
            }

            try {
                return Json.ReadJson<T>(File.ReadAllText(path));
            }
            catch (Exception ex) {
                Debug.LogError("Failed to read save file: " + path + ", " + ex.Message);
                return null;
            }
        }
    }
}
