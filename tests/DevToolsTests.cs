using System.Linq;
using App;
using App.View.Space;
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
                HudTests.Play("key F5");
                var saved = Station();
                HudTests.Play("click BuildButton", "click CategoryPane/Items/Item [1]", "click BlocksPane/Items/Item [0]", "click StationBlock(Clone)", "click BuildButton");
                Assert.NotEqual(saved, Station());
                HudTests.Play("key F6", "wait 2");
                Assert.Equal(saved, Station());
                Assert.Equal(Deps.SpaceStation.Get.AllBlocks.Count(), Object.FindObjectsOfType<SpaceStationBlockView>().Length);
            }
        }
    }
}
