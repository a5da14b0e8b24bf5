using App;
using App.DataTypes.Story;
using App.Game;
using App.Game.Task;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class TaskTests
    {
        [Fact]
        public void ABuiltCabinCompletesItsTaskWhoseRewardIsTakenOnce()
        {
            using (new NewGame())
            {
                // The story's first task opened its window; the HUD's task button shows it again.
                var task = Deps.TaskManager.Get.CurrentTask;
                Assert.Equal("BuildCabin", task.Code);
                NewGame.Play("click CurrentTaskButton");
                Assert.Contains($"Title: {task.Title}", Player.Program.Look());
                // The welcome review's message goes after its 4 seconds.
                NewGame.Play("click ClosePane", "wait 5");

                // A cabin built beside the gateway, as the build controller builds it.
                var station = Deps.SpaceStation.Get;
                var money = Deps.Protagonist.Get.Resources.Get(Deps.Story.Get.MoneyResource);
                Assert.NotNull(station.Build(new GameSpaceBuildRequest
                {
                    block = Resources.Load<StoryStationBlock>("StationBlocks/Cabin"), joinToBlock = station.RootBlock,
                    direction = GameSpaceStation.StationBlockJoinToDirection.LEFT
                }));
                Assert.Equal(GameTaskState.DONE, task.State);
                var before = money.Value;

                // The done message opens the done window; its button pays the reward, once.
                NewGame.Play("click FocusMessage(Clone)", "wait 1");
                Assert.Contains($"Description: {task.DoneDescription}", Player.Program.Look());
                NewGame.Play("click TakeRewardButton", "wait 1");
                var reward = task.Reward.Get(money.Type).Value;
                Assert.Equal(before + reward, money.Value);
                NewGame.Play("click FocusMessage(Clone)", "click TakeRewardButton", "wait 1");
                Assert.Equal(before + reward, money.Value);
            }
        }
    }
}
