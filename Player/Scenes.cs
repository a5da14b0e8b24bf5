using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    /// <summary>
    /// The table of scene builders: what each of the game's scenes holds (the game's own components that its code
    /// looks up there). The game's scenes join as their components come into the build.
    /// </summary>
    public static class Scenes
    {
        public static void Register()
        {
            SceneManager.RegisterBuilder("Menu", _ => Build("Scenes/Menu"));
            SceneManager.RegisterBuilder("Game", _ => Build("Scenes/Game"));
        }

        /// <summary>Places a scene's root objects: the prefabs of its folder under Resources, in name order.</summary>
        private static void Build(string folder)
        {
            foreach (var prefab in Resources.LoadAll<GameObject>(folder)) Object.Instantiate(prefab).name = prefab.name;
        }
    }
}
