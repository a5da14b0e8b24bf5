using App;
using App.DataTypes.Story;
using App.Systems;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class HudTests
    {
        [Fact]
        public void TheHudLeadsToTheScreensAndSetsTheClock()
        {
            using (new NewGame())
            {
                var navigator = Navigator.Current;
                // The story's first task opens its window, which holds the clock and the keys until it is closed.
                NewGame.Play("click TerminalButton", "wait 1");
                Assert.True(navigator.IsScreen("computer"));
                NewGame.Play("key Escape", "wait 1");
                Assert.True(navigator.IsScreen("space_station"));
                NewGame.Play("click PrivateRoom", "wait 1");
                Assert.True(navigator.IsScreen("home"));
                NewGame.Play("click StationDoor", "wait 1");
                Assert.True(navigator.IsScreen("space_station"));

                var universe = Deps.Universe.Get;
                NewGame.Play("click FasterToggle");
                Assert.Equal(2, universe.TimeScaleIndex);
                NewGame.Play("key Space");
                Assert.True(universe.IsPaused);
                var now = universe.Now;
                NewGame.Play("wait 10");
                Assert.Equal(now, universe.Now);

                // The cursor over the money shows its tooltip; a click on a station block selects it.
                NewGame.Play("point Money");
                Assert.Contains(Resources.Load<StoryResource>("Resources/Money").Title, Player.Program.Look());
                // The station's staff arrive through the gateway and walk to their posts first.
                NewGame.Play("click NormalToggle", "wait 30", "click [Block 'Gateway']");
                Assert.Equal(universe.SpaceStation.RootBlock, SelectableHolder.InspectedSelectedObject);
                NewGame.Play("click ControlPointButton", "wait 1");
                Assert.True(navigator.IsScreen("control_point"));
            }
        }

        [Fact]
        public void TheMoodShowsItsOwnTooltip()
        {
            using (new NewGame())
            {
                NewGame.Play("point Mood");
                Assert.Contains(Resources.Load<StoryResource>("Resources/Mood").Title, Player.Program.Look());
                Assert.DoesNotContain(Resources.Load<StoryResource>("Resources/Money").Title, Player.Program.Look());
            }
        }
    }
}
