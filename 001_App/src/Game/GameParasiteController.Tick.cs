using System;
using System.Linq;
using App.DataTypes.Story;
using Common;
using Common.Unity;

namespace App.Game
{
    public partial class GameParasiteController
    {
        /// <summary>
        /// Each game minute, a hall without a hive whose free objects (positive values only) and
        /// visitors together carry at least minParasiteSpawnHive parasites grows a hive, with
        /// minParasiteSpawnPropability per minute.
        /// </summary>
        void Tick()
        {
            if (!station.Try(out var spaceStation) || !hiveStationObject || !parasiteResource) return;

            foreach (var blockInfo in spaceStation.AllBlocks.ToArray())
            {
                if (blockInfo.Type.Kind != StoryStationBlockKind.HALL) continue;
                if (blockInfo.Objects.Any(objectInfo => objectInfo.Type == hiveStationObject)) continue;

                var parasites = blockInfo.Objects.Sum(objectInfo =>
                    objectInfo.Resources.TryGet(parasiteResource, out var resource) ? Math.Max(0, resource.Value) : 0);
                parasites += blockInfo.FindVisits().Sum(visit =>
                    visit.Resources.TryGet(parasiteResource, out var resource) ? resource.Value : 0);

                if (parasites < minParasiteSpawnHive || !GameRandom.Default.IsTrue(minParasiteSpawnPropability)) continue;

                Dispatcher.InvokeAsync(() => blockInfo.AddFreeObjectToHall(hiveStationObject).EndBuild());
            }
        }
    }
}
