/*
 * Boots the app to its menu without a NewGame scope and checks the menu's texts. It then opens the
 * game slots window with Play, and enters the character creator from the menu and leaves it with
 * Back. Whole Look snapshots are compared to show that the window only adds to the menu's text and
 * that Back restores the menu exactly.
 */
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
                // The menu alone shows no window title, so any Title line later must come from the
                // opened window.
                Assert.DoesNotContain("Title:", menu);

                Player.Program.Execute("click PlayButton");
                var window = Player.Program.Look();
                Assert.Contains("Title: Game slots", window);
                Assert.Contains("ExtraText:", window);
                Assert.StartsWith(menu, window);

                // The character creator: a random look of the first race, its parts stepped, Back returns to the Menu.
                Player.Program.Execute("click ClosePane");
                Player.Program.Execute("click ConstructorButton");
                Player.Program.Execute("wait 1");
                var constructor = Player.Program.Look();
                Assert.Contains("Caption: Human", constructor);
                // The starting face is random, so the face expected after one Next is whichever of
                // the two names is not shown now.
                var face = constructor.Contains("Name: Face 1") ? "Name: Face 2" : "Name: Face 1";
                Player.Program.Execute("click Shape/Next");
                Assert.Contains(face, Player.Program.Look());
                Player.Program.Execute("click BackButton");
                Player.Program.Execute("wait 1");
                Assert.Equal(menu, Player.Program.Look());
            }
            finally
            {
                // The Menu's SaveManager outlives its scene (DontDestroyOnLoad): the next test starts without it.
                Object.DestroyImmediate(Object.FindObjectOfType<SaveManager>(true)?.gameObject);
            }
        }
    }
}
