using System.Linq;
using App;
using App.DataTypes.Story;
using App.Game;
using App.View;
using App.View.Space;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class GameBootTests
    {
        [Fact]
        public void NewGameFromTheMenuLaunchesThePlayStory()
        {
            using (new NewGame())
            {
                var story = Resources.Load<Story>("Stories/Play");
                Assert.True(Deps.Universe.Try(out var universe) && universe.IsLaunched);
                Assert.Same(story, universe.Story);
                var initial = story.Initial;
                var start = new GameDate(initial.Day, initial.Month, initial.Year, story.WorkDayStartHour, 0);
                // The first task's window held the clock a moment after the start.
                Assert.Equal(start.ToString("dd/MM/yyyy HH"), universe.Now.ToString("dd/MM/yyyy HH"));
                // The story's money at the start; later the station's visitors pay for its objects.
                Assert.Equal(initial.ProtagonistResources.Get(story.MoneyResource).Value, Deps.Protagonist.Get.Resources.Get(story.MoneyResource).Value);
                Player.Program.Execute("wait 60");
                Assert.True(universe.Now.IsAfter(start));
                Assert.True(App.Systems.Navigator.Current.IsScreen("space_station"));
                var money = Deps.Protagonist.Get.Resources.Get(story.MoneyResource).Value;
                Assert.Contains("Date: " + universe.Now.ToString("dd/MM/yyyy HH:mm"), Player.Program.Look());
                // The station view draws the story's initial station: its blocks, each with its objects, in hierarchy order.
                Assert.Equal(new[] { "Gateway", "Lift", "Cabin", "Bed", "PolicePost", "Cabin", "Table", "DroneDock" }, Object.FindObjectOfType<SpaceStationView>().GetComponentsInChildren<Component>()
                    .Select(it => it is SpaceStationBlockView block ? block.Model.Type.name : it is MiniObjectView item ? item.ObjectType.name : null).Where(it => it != null));

                Player.Program.Execute("money+ 500");
                Assert.Contains($"Value: {money + 500}", Player.Program.Look());
            }
        }
    }
}
