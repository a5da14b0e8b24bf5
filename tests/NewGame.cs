using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Tests
{
    /// <summary>
    /// A new game of the play story, started from the Menu as a player starts it (Play, the first slot, Start) in a
    /// fresh folder of saves, with the first task's window closed; disposing it leaves no save and none of the objects
    /// that outlive their scenes.
    /// </summary>
    public sealed class NewGame : IDisposable
    {
        public NewGame()
        {
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", Directory.CreateTempSubdirectory().FullName);
            Player.Program.Boot();
            Play("click PlayButton", "click Item [0]", "click StartButton", "wait 1", "click ClosePane");
        }

        /// <summary>Runs typed lines, as the Player reads them.</summary>
        public static void Play(params string[] lines)
        {
            foreach (var line in lines) Player.Program.Execute(line);
        }

        /// <summary>A reception desk built from the inventory in place of the story's first bed, in the Cabin.</summary>
        public static void BuildReceptionDesk() =>
            Play("inventory.add Reception", "click Object [Bed]*", "key Delete", "click BuildButton", "click CategoryPane/Items/Item [2]",
                "click BlocksPane/Items/Item [2]", "point [Block 'Cabin']", "move 1 0", "key Mouse0", "click BuildButton", "build.done");

        public void Dispose()
        {
            // The SaveManager and the HUD's containers outlive their scenes (DontDestroyOnLoad); the new game's slot goes too.
            var saveManager = UnityEngine.Object.FindObjectOfType<App.DB.Support.SaveManager>(true);
            if (saveManager && saveManager.CurrentSaveGame != null) saveManager.Delete(saveManager.CurrentSaveGame);
            foreach (var root in EngineLoop.Roots().Where(it => it.scene.name == "DontDestroyOnLoad")) UnityEngine.Object.DestroyImmediate(root);
            // The selection is a static slot: left over, it would take the next game's console commands (res+).
            App.Systems.SelectableHolder.InspectedSelectedObject = null;
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
        }
    }
}
