/*
 * Each test starts a new game, drives it through scripted player input (clicks on named objects,
 * keys, console commands and waits in game time) and then checks the station's blocks and objects,
 * the money, the inventory and the views through the Deps accessors. The build menu, block
 * destruction, the move mode and the story triggers are reached the way a player reaches them.
 * Player.Program.Look gives the visible UI as text lines such as "Text: ..." or "Title: ...", and
 * the tests match texts in it.
 */
using System.Linq;
using App;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game;
using App.Game.Support;
using App.View;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BuildTests
    {
        [Fact]
        public void ACabinPlacedNextToANewLiftIsPaidAndDrawnOnItsFloor()
        {
            // The game exists only inside the using block, and leaving the block, even when an
            // assert throws, disposes it before the next test.
            using (new NewGame())
            {
                var lift = Resources.Load<StoryStationBlock>("StationBlocks/Lift");
                var cabin = Resources.Load<StoryStationBlock>("StationBlocks/Cabin");
                var money = Deps.Protagonist.Get.Resources.Get(Deps.Universe.Get.Story.MoneyResource);
                // Only the value is kept here; money itself is read again after the clicks, so the
                // difference is what the build charged.
                var before = money.Value;
                // The build menu (Technical: the lift, Rooms: the cabin); a click on a preview beside a lift builds there.
                NewGame.Play("click BuildButton", "click CategoryPane/Items/Item [1]", "click BlocksPane/Items/Item [0]", "click StationBlock(Clone)",
                    "click CategoryPane/Items/Item [0]", "click BlocksPane/Items/Item [0]", "click StationBlock(Clone)");

                var station = Deps.SpaceStation.Get;
                // The first preview click after choosing the lift builds at (0, 2), straight above
                // the starting lift at (0, 1); the cabin lands three cells to its left on the same
                // row.
                var newLift = station.GetBlockAt(new Vector2Int(0, 2));
                var newCabin = station.GetBlockAt(new Vector2Int(-3, 2));
                Assert.Same(lift, newLift.Type);
                Assert.Same(cabin, newCabin.Type);
                var cabinCost = GameCosts.Of(cabin).Get(money.Type);
                // Both prices are taken. For example, with 1000 before, a lift costing 100 and a
                // cabin costing 50, 850 must remain.
                Assert.Equal(before - GameCosts.Of(lift).Get(money.Type).Value - cabinCost.Value, money.Value);
                // The price paid rises over the new cabin.
                Assert.Contains("Text: " + cabinCost.Invert().ToStringWithSign(), Player.Program.Look());
                Assert.Equal(newLift.View.transform.position.y, newCabin.View.transform.position.y);
                // A larger row number is drawn lower on screen: the new cabin on row 2 sits below
                // the starting cabin on row 1.
                Assert.True(newCabin.View.transform.position.y < station.GetBlockAt(new Vector2Int(-3, 1)).View.transform.position.y);
            }
        }

        [Fact]
        public void ACabinThatHoldsObjectsIsDestroyedWithThem()
        {
            using (new NewGame())
            {
                // The starting cabin at (-3, 1) already holds objects, so its destruction must
                // wait for them.
                var cabin = Deps.SpaceStation.Get.GetBlockAt(new Vector2Int(-3, 1));
                Assert.NotEmpty(cabin.Objects);
                var view = cabin.View;
                // Marked for destruction, the block shows the destroy goal's icon (the scene's GameIcons) until its objects are gone.
                var log = GameAssets.Log(() => NewGame.Play("click [Block 'Cabin']", "key Delete", "click Buttons/Item [0]", "wait 0.1"));
                var icon = Object.FindObjectOfType<GameIcons>().GoalDestroy;
                // The block's hud is parented to the block, so its icon shows over the block, not in the shared container.
                Assert.Contains(Object.FindObjectsOfType<UnityEngine.UI.Image>(), it => it.sprite == icon && it.transform.IsChildOf(view.transform));
                // The two seconds let the objects leave before the block goes, and the log of both
                // steps must stay free of exceptions.
                log += GameAssets.Log(() => NewGame.Play("wait 2"));
                Assert.DoesNotContain("Exception", log);
                Assert.Null(Deps.SpaceStation.Get.GetBlockAt(new Vector2Int(-3, 1)));
                // A destroyed Unity object compares as false, so this checks that the block's view
                // was destroyed as well.
                Assert.False(view);
            }
        }

        [Fact]
        public void ASelectedBlockShowsItsStatViewWhoseDestroyButtonRefusesTheLiftBesideTheGateway()
        {
            using (new NewGame())
            {
                NewGame.Play("click [Block 'Lift']", "wait 1");
                Assert.Contains("Title: " + Deps.SpaceStation.Get.GetBlockAt(new Vector2Int(0, 1)).Title, Player.Program.Look());
                NewGame.Play("click destroyButton", "wait 1");
                // The lift at (0, 1) is the one beside the gateway, and the refusal text is
                // compared in its translated form.
                Assert.Contains("TextTemplate: " + Common.Types.L18N.T("station.block.destruct.not.possible.of.adj.rooms.msg"), Player.Program.Look());
                Assert.NotNull(Deps.SpaceStation.Get.GetBlockAt(new Vector2Int(0, 1)));
                // OK closes the refusal (an open modal window would outlive the game).
                NewGame.Play("click Buttons/Item [0]");
            }
        }

        [Fact]
        public void AMoveStillOpenWhenTheWorkingDayEndsReleasesTheClock()
        {
            using (new NewGame())
            {
                var bed = Resources.Load<StoryStationObject>("StationObjects/Bed");
                var universe = Deps.Universe.Get;
                // The stat view's move button starts the move; ending the day changes the mode.
                Assert.True(Common.DI.Dependency.Get<GameStationBuildController>().StartTryMove(Deps.SpaceStation.Get.AllObjects.First(it => it.Type == bed)));
                // The move locks the time scale, and the next assert shows that the day's end
                // frees it even though the move was never finished.
                Assert.True(universe.IsTimeScaleLocked());
                NewGame.Play("next.day", "wait 2");
                Assert.False(universe.IsTimeScaleLocked());
            }
        }

        [Fact]
        public void ADestroyedReceptionDeskLeavesTheObjectsForWork()
        {
            using (new NewGame())
            {
                // The desk is counted for work by the station's tick.
                NewGame.BuildReceptionDesk();
                NewGame.Play("wait 1");
                var station = Deps.SpaceStation.Get;
                // Single also checks that exactly one reception desk was built; it throws on none
                // or on several.
                var desk = station.AllObjects.Single(it => it.Type.name == "Reception");
                Assert.Contains(desk, station.AllObjectsForWork);
                NewGame.Play("click Object [Reception]*", "key Delete", "wait 1");
                Assert.DoesNotContain(desk, station.AllObjects);
                Assert.DoesNotContain(desk, station.AllObjectsForWork);
            }
        }

        [Fact]
        public void ADestroyedObjectLeavesTheStationAndGoesBackToTheInventory()
        {
            using (new NewGame())
            {
                var bed = Resources.Load<StoryStationObject>("StationObjects/Bed");
                var count = Deps.Inventory.Get.GetCount(bed);
                NewGame.Play("click Object [Bed]*", "key Delete", "wait 1");
                Assert.Equal(count + 1, Deps.Inventory.Get.GetCount(bed));
                // These two checks expect no bed to be left at all, so they rely on the new game
                // holding a single bed.
                Assert.DoesNotContain(Object.FindObjectsOfType<MiniObjectView>(), it => it.ObjectType == bed);
                Assert.DoesNotContain(Deps.SpaceStation.Get.AllObjects, it => it.Type == bed);
            }
        }

        [Fact]
        public void ABlockWhoseBuildIsCancelledCostsNothing()
        {
            using (new NewGame())
            {
                var money = Deps.Protagonist.Get.Resources.Get(Deps.Universe.Get.Story.MoneyResource);
                var before = money.Value;
                // A story trigger cancels the lift's build after the menu has taken its price.
                Common.Trigger cancel = (_, request) => ((GameSpaceBuildRequest)request).Cancel();
                GameUniverse.Triggers.On("BeforeBuildBlock", cancel);
                try
                {
                    NewGame.Play("click BuildButton", "click CategoryPane/Items/Item [1]", "click BlocksPane/Items/Item [0]", "click StationBlock(Clone)");
                }
                finally
                {
                    // The triggers are reached through the type, not through the game, so the
                    // handler is removed in finally to keep it from cancelling builds in later
                    // tests.
                    GameUniverse.Triggers.Off("BeforeBuildBlock", cancel);
                }
                Assert.Null(Deps.SpaceStation.Get.GetBlockAt(new Vector2Int(0, 2)));
                // The money ends where it started, so the price the menu took came back when the
                // build was cancelled.
                Assert.Equal(before, money.Value);
            }
        }
    }
}
