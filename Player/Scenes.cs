using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    /// <summary>
    /// The table of scene builders: what each of the game's scenes holds (the game's own components that its code
    /// looks up there): the root objects of a folder under Resources/Scenes.
    /// </summary>
    public static class Scenes
    {
        public static void Register()
        {
            SceneManager.RegisterBuilder("Menu", _ => AssetReader.BuildScene("Scenes/Menu"));
            SceneManager.RegisterBuilder("Game", _ => AssetReader.BuildScene("Scenes/Game"));
            SceneManager.RegisterBuilder("Credits", _ => AssetReader.BuildScene("Scenes/Credits"));
            SceneManager.RegisterBuilder("Constructor", _ => AssetReader.BuildScene("Scenes/Constructor"));
            SceneManager.RegisterBuilder("Movie", _ => AssetReader.BuildScene("Scenes/Movie"));
            SceneManager.RegisterBuilder("EarthDestroyed", _ => AssetReader.BuildScene("Scenes/EarthDestroyed"));
        }
    }
}
