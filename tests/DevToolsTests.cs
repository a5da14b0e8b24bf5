using System.Linq;
using App;
using App.DataTypes.Story;
using App.DB.Support;
using App.View.Space;
using Common.Ext;
using Common.UX;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DevToolsTests
    {
        private static string Station() =>
            string.Join(";", Deps.SpaceStation.Get.AllBlocks.Select(it => it.Type.name + it.Position).OrderBy(it => it)) + "|" +
            string.Join(";", Deps.SpaceStation.Get.AllObjects.Select(it => it.Type.name + "@" + it.Block.Type.name + it.Block.Position).OrderBy(it => it));

        [Fact]
        public void TheDebugLoadRestoresTheSavedStation()
        {
            using (new NewGame())
            {
                // F5 saves; a lift built after it is gone again after F6, and nothing stands twice.
                NewGame.Play("key F5");
                var saved = Station();
                NewGame.Play("click BuildButton", "click CategoryPane/Items/Item [1]", "click BlocksPane/Items/Item [0]", "click StationBlock(Clone)", "click BuildButton");
                Assert.NotEqual(saved, Station());
                // The UI toggled at once after F6 is the loaded scene's: it stays hidden until toggled again.
                NewGame.Play("key F6", "ui.toggle", "wait 2");
                Assert.DoesNotContain("Date: ", Player.Program.Look());
                NewGame.Play("ui.toggle");
                Assert.Contains("Date: ", Player.Program.Look());
                Assert.Equal(saved, Station());
                Assert.Equal(Deps.SpaceStation.Get.AllBlocks.Count(), Object.FindObjectsOfType<SpaceStationBlockView>().Length);
                // The dock and the post keep their loaded drone and officer: none is sent out beside them.
                NewGame.Play("wait 5", "click Visitors", "click Categories/Item [3]", "wait 1");
                Assert.Contains("Cleaning drones (<b>1</b>)", Player.Program.Look());
                Assert.Contains("Police officers (<b>1</b>)", Player.Program.Look());
            }
        }

        [Fact]
        public void TheDebugLoadWithoutADebugSaveLeavesTheGameInItsSlot()
        {
            using (new NewGame())
            {
                // No F5 yet: F6 keeps the running game and its money, and the next day is saved to its slot.
                var universe = Deps.Universe.Get;
                NewGame.Play("money+ 500", "key F6", "wait 1");
                Assert.Same(universe, Deps.Universe.Get);
                Assert.Contains("Value: 1500", Player.Program.Look());
                NewGame.Play("click FastestToggle", "wait 90", "click NextDayButton");
                Assert.Equal(universe.Now.Day, Object.FindObjectOfType<SaveManager>(true).Slots[0].Stats.Date.Day);
            }
        }

        [Fact]
        public void ConsoleCommandsAndHotKeysReachTheResourcesTheCamerasAndTheDefaultQuest()
        {
            using (new NewGame())
            {
                var story = Deps.StoryUniverse.Get;
                NewGame.Play("dna+ 5", "software+ 7", "gfx.ref_resolution 400 200");
                Assert.Equal(5, Deps.Protagonist.Get.Resources.Get(story.GetResource("DNA")).Value);
                Assert.Equal(7, Deps.Protagonist.Get.Resources.Get(story.GetResource("Software")).Value);
                Assert.Equal(400, Object.FindObjectOfType<UnityEngine.Experimental.Rendering.Universal.PixelPerfectCamera>().refResolutionX);
                // The UI camera off, the HUD is not seen until it is on again.
                NewGame.Play("ui.toggle");
                Assert.DoesNotContain("Date: ", Player.Program.Look());
                NewGame.Play("ui.toggle");
                Assert.Contains("Date: ", Player.Program.Look());
                // Ctrl+F4: three visits of the default quest asked for.
                NewGame.Play("key LeftControl+F4");
                Assert.Contains("New visit: any count = 3", Player.Program.Look());
            }
        }

        [Fact]
        public void AResourceLinkShowsItsColourIconAndTitle()
        {
            using (new NewGame())
            {
                // A lift beyond the money: the not-enough window lists the money as a link.
                var money = StoryResource.ByName("Money");
                Assert.Equal(1f, money.ViewColor.a);
                NewGame.Play("money+ -1000", "click BuildButton", "click CategoryPane/Items/Item [1]", "click BlocksPane/Items/Item [0]", "click StationBlock(Clone)");
                Assert.Contains($"<color=#{money.ViewColor.ToHexString()}><nobr>{RichTexts.Icon(money.ViewUiIcon)} <link=\"resource:Money:", Player.Program.Look());
                Assert.Contains($"<b>{money.Title}</b></link>", Player.Program.Look());
            }
        }

        [Fact]
        public void AnEncyclopediaEntrysExpressionShowsTheResourceItNames()
        {
            using (new NewGame())
            {
                // The Money entry's text is "{{resource=Money}}" (Resources is the encyclopedia's fourth category).
                NewGame.Play("wait 1", "click TerminalButton", "wait 1", "click Wiki", "wait 1", "click Item [3]", "wait 1");
                var look = Player.Program.Look();
                Assert.Contains("Text: " + StoryResource.ByName("Money").ToRichText(), look);
                Assert.DoesNotContain("{{", look);
            }
        }
    }
}
