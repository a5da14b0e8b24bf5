using App.DB.Support;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MenuTests
    {
        [Fact]
        public void MenuShowsItsButtonsAndPlayOpensTheGameSlotsWindow()
        {
            try
            {
                Player.Program.Boot();
                var menu = Player.Program.Look();
                foreach (var label in new[] { "Text: Play", "Text: Load game", "Text: Settings", "Text: Exit" }) Assert.Contains(label, menu);
                Assert.DoesNotContain("Title:", menu);

                Player.Program.Execute("click PlayButton");
                var window = Player.Program.Look();
                Assert.Contains("Title: Game slots", window);
                Assert.Contains("ExtraText:", window);
                Assert.StartsWith(menu, window);
            }
            finally
            {
                // The Menu's SaveManager outlives its scene (DontDestroyOnLoad): the next test starts without it.
                Object.DestroyImmediate(Object.FindObjectOfType<SaveManager>(true)?.gameObject);
            }
        }
    }
}
