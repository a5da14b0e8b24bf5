using System;
using Common.Types;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class LocalisationTests
    {
        [Fact]
        public void TheMenuSwitchesToRussianAndStartsInItAgain()
        {
            // A folder of its own: the chosen language is kept there.
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", System.IO.Directory.CreateTempSubdirectory().FullName);
            try
            {
                Player.Program.Boot();
                var english = L18N.GetLanguage("en");
                var russian = L18N.GetLanguage("ru");
                Assert.Contains($"Text: {english.Terms["menu.play"]}", Player.Program.Look());
                Assert.Contains($"Text: {russian.Title}", Player.Program.Look());

                Player.Program.Execute($"click Item [{Array.IndexOf(L18N.Languages, "ru")}]");
                var menu = Player.Program.Look();
                foreach (var term in new[] { "menu.play", "menu.load.game", "menu.settings", "menu.exit" })
                {
                    Assert.Contains($"Text: {russian.Terms[term]}", menu);
                    Assert.DoesNotContain($"Text: {english.Terms[term]}\n", menu);
                }

                // A restart: the game's own start registers the languages again and picks the saved one.
                Object.DestroyImmediate(Object.FindObjectOfType<App.DB.Support.SaveManager>(true)?.gameObject);
                Player.Program.Boot();
                Assert.Equal("ru", L18N.CurrentLanguage.Code);
                Assert.Contains($"Text: {L18N.GetLanguage("ru").Terms["menu.play"]}", Player.Program.Look());
            }
            finally
            {
                L18N.SetLanguage("en");
                // The Menu's SaveManager outlives its scene (DontDestroyOnLoad): the next test starts without it.
                Object.DestroyImmediate(Object.FindObjectOfType<App.DB.Support.SaveManager>(true)?.gameObject);
                Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
            }
        }
    }
}
