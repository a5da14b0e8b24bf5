/*
 * Checks saving and loading through the menus. Exiting to the menu saves the running game; the
 * menu's Load game lists it by date and restores its date, money, blocks and a visit's flags. The
 * pause menu's Save game writes the current slot, and its Load game saves the running game to its
 * own slot before loading the chosen one.
 */
using System.Linq;
using App;
using App.DataTypes.Story;
using App.Game;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LoadGameTests
    {
        [Fact]
        public void AGamePlayedToANewDayIsListedByTheMenusLoadGameAndLoadsWithItsMoneyAndBlocks()
        {
            using (new NewGame())
            {
                var story = Resources.Load<Story>("Stories/Play");
                // Adding 18 hours moves the clock into another day, which the later assertion
                // checks against the story's start day.
                foreach (var line in new[] { "money+ 500", "time.hour+ 18", "wait 1" }) Player.Program.Execute(line);
                var universe = Deps.Universe.Get;
                // Captured before leaving so they can be compared with the loaded game.
                var (date, money) = (universe.Now, Deps.Protagonist.Get.Resources.Get(story.MoneyResource).Value);
                // Sorted type names make the comparison ignore block order.
                var blocks = universe.SpaceStation.AllBlocks.Select(it => it.Type.name).OrderBy(it => it).ToArray();
                Assert.NotEqual(story.Initial.Day, date.Day);
                var frozen = universe.Migration.Visits.First();
                // The Freeze flag is set on one visit to check that persona flags survive the
                // save.
                frozen.Flags |= GamePersonaFlags.Freeze;

                // The pause menu's Exit to the menu saves the game.
                foreach (var line in new[] { "key Escape", "click ExitButton", "click Item [0]", "wait 1", "click LoadGameButton" }) Player.Program.Execute(line);
                // The list entry's extra text begins with the saved date followed by a space.
                Assert.Contains($"ExtraText: {date} ", Player.Program.Look());

                foreach (var line in new[] { "click Item [0]", "wait 1" }) Player.Program.Execute(line);
                // Read again so the checks see the loaded game's universe rather than the one
                // captured before.
                universe = Deps.Universe.Get;
                Assert.True(universe.IsLaunched);
                Assert.Equal(date.ToString(), universe.Now.ToString());
                Assert.Equal(money, Deps.Protagonist.Get.Resources.Get(story.MoneyResource).Value);
                Assert.Equal(blocks, universe.SpaceStation.AllBlocks.Select(it => it.Type.name).OrderBy(it => it).ToArray());
                // The visit is found again by the uid kept from before saving.
                Assert.True(universe.Migration.TryGetVisitByUid(frozen.Uid, out var loaded) && loaded.Flags.HasFlag(GamePersonaFlags.Freeze));
            }
        }

        [Fact]
        public void ThePauseMenusSaveGameSavesTheRunningGameToItsSlot()
        {
            using (new NewGame())
            {
                NewGame.Play("date.day+ 1", "wait 1", "key Escape", "click SaveGameButton");
                Assert.Equal(Deps.Universe.Get.Now.Day, Object.FindObjectOfType<App.DB.Support.SaveManager>().Slots[0].Stats.Date.Day);
            }
        }

        [Fact]
        public void ThePauseMenusLoadGameSavesTheRunningGameToItsOwnSlotAndLoadsTheChosenOne()
        {
            using (new NewGame())
            {
                var story = Resources.Load<Story>("Stories/Play");
                Player.Program.Execute("money+ 500");
                var money = Deps.Protagonist.Get.Resources.Get(story.MoneyResource).Value;
                // Back to the menu (the game is saved), then a second game in the next slot.
                foreach (var line in new[] { "key Escape", "click ExitButton", "click Item [0]", "wait 1", "click PlayButton", "click Item [1]", "click StartButton", "wait 1", "click ClosePane" })
                    Player.Program.Execute(line);
                // The second game starts with the story's own money, so it differs from the first
                // game's raised amount.
                Assert.NotEqual(money, Deps.Protagonist.Get.Resources.Get(story.MoneyResource).Value);

                // The pause menu's Load game: the first slot, then Yes.
                foreach (var line in new[] { "key Escape", "click LoadGameButton", "click Item [0]", "click Item [0]", "wait 1" }) Player.Program.Execute(line);
                Assert.Equal(money, Deps.Protagonist.Get.Resources.Get(story.MoneyResource).Value);
                // Both games have saved slots, keys 0 and 1, in that order.
                Assert.Equal(new[] { 0, 1 }, Object.FindObjectOfType<App.DB.Support.SaveManager>().Slots.Where(it => it.Value != null).Select(it => it.Key));
            }
        }
    }
}
