// Stand-in for UnityEngine.SceneManagement: a scene is built by a builder registered under its name (the start
// program registers them); loading one in Single mode destroys the objects of the scenes loaded before.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public enum LocalPhysicsMode { None = 0, Physics2D = 1, Physics3D = 2 }

    public struct LoadSceneParameters
    {
        public LoadSceneParameters(LoadSceneMode mode, LocalPhysicsMode physicsMode = LocalPhysicsMode.None) { loadSceneMode = mode; localPhysicsMode = physicsMode; }
        public LoadSceneMode loadSceneMode { get; set; }
        public LocalPhysicsMode localPhysicsMode { get; set; }
    }

    public struct Scene : IEquatable<Scene>
    {
        internal Scene(int handle) { this.handle = handle; }

        public int handle { get; }
        public string name => SceneManager.NameOf(handle);
        public GameObject[] GetRootGameObjects() { var h = handle; return EngineLoop.Roots().Where(o => o.sceneHandle == h).ToArray(); }

        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object obj) => obj is Scene other && Equals(other);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager
    {
        internal const int DontDestroyOnLoadHandle = -1;
        private static readonly Dictionary<int, string> loaded = new Dictionary<int, string> { [1] = "Untitled" };
        private static readonly Dictionary<string, Action<Scene>> builders = new Dictionary<string, Action<Scene>>();
        private static int nextHandle = 2;
        private static int activeHandle = 1;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        /// <summary>Registers what builds the scene of that name (the objects and components its file would hold).</summary>
        public static void RegisterBuilder(string sceneName, Action<Scene> builder) => builders[sceneName] = builder;

        internal static string NameOf(int handle) => handle == DontDestroyOnLoadHandle ? "DontDestroyOnLoad" : loaded.TryGetValue(handle, out var n) ? n : null;

        public static Scene GetActiveScene() => new Scene(activeHandle);
        public static Scene GetSceneByName(string name) => new Scene(loaded.FirstOrDefault(p => p.Value == name).Key);

        /// <summary>As in the engine, the scene loads at the start of the next frame.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => EngineLoop.Post(() => LoadNow(sceneName, mode));

        /// <summary>The scene shares the one physics world here: only the mode counts.</summary>
        public static void LoadScene(string sceneName, LoadSceneParameters parameters) => LoadScene(sceneName, parameters.loadSceneMode);

        private static void LoadNow(string sceneName, LoadSceneMode mode)
        {
            if (!builders.TryGetValue(sceneName, out var builder))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            if (mode == LoadSceneMode.Single)
                foreach (var handle in loaded.Keys.ToArray()) Unload(handle);
            var scene = new Scene(nextHandle++);
            loaded[scene.handle] = sceneName;
            var previous = activeHandle;
            activeHandle = scene.handle;
            builder(scene);
            if (mode == LoadSceneMode.Additive) activeHandle = previous;
            sceneLoaded?.Invoke(scene, mode);
        }

        /// <summary>
        /// This always returns an operation and unloads even the only loaded scene, after which the
        /// active handle becomes 0, whereas Unity refuses to unload the last loaded scene. A name
        /// that isn't loaded resolves here to handle 0, which no loaded scene has, so nothing is
        /// unloaded but the operation still completes.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            var scene = GetSceneByName(sceneName);
            EngineLoop.Post(() => { Unload(scene.handle); operation.Complete(); });
            return operation;
        }

        private static void Unload(int handle)
        {
            if (!loaded.ContainsKey(handle)) return;
            var scene = new Scene(handle);
            foreach (var root in scene.GetRootGameObjects()) root.DestroyNow();
            loaded.Remove(handle);
            if (activeHandle == handle) activeHandle = loaded.Count > 0 ? loaded.Keys.Last() : 0;
            sceneUnloaded?.Invoke(scene);
        }
    }
}
