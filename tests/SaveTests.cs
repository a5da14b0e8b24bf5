/*
 * Round-trips a hand-built SaveUniverseData through ContentStore's JSON writer and reader. The
 * data holds a station with one block, one object and one lift, one visit, and one email. It is
 * built from assets loaded by name and a story made by GameAssets.NewStory. Writing the read copy
 * again must give the same JSON. Asset fields must come back as the same instances.
 */
using System.Collections.Generic;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DB;
using App.DB.Data;
using App.DB.Support;
using App.Game;
using App.Game.Content;
using App.Game.World;
using UnityEngine;
using Xunit;
using static App.DB.Data.GameSpaceStationData;

namespace Tests
{
    public class SaveTests
    {
        [Fact]
        public void SaveUniverseDataWithAStationAVisitAndAnEmailReadsBackEqual()
        {
            var block = GameAssets.Asset<StoryStationBlock>("Cabin");
            var bed = GameAssets.Asset<StoryStationObject>("Bed");
            var race = GameAssets.Asset<AlienRace>("Human");
            // NewStory returns the story with its money and mood resources, which serve below as
            // resource keys.
            var (story, money, mood) = GameAssets.NewStory(("stationBlocks", new[] { block }), ("stationObjects", new[] { bed }), ("races", new[] { race }));
            var now = new GameDate(3, 4, 3001, 10, 30);
            var data = new SaveUniverseData
            {
                Story = story,
                NowDate = now,
                SpaceStation = new GameSpaceStationData
                {
                    Blocks = new List<StationBlockData> { new StationBlockData { Uid = "b1", Block = block, Position = new Vector2Int(2, -1), Objects =
                        { new StationObjectData { Uid = "o1", Object = bed, Resources = GameResources.Of(money, 3), CustomPosition = new Vector2(1.5f, 2), Owners = new List<string> { "v1" }, WorldEntity = new GameWorldEntity(2) } } } },
                    Lifts = new List<StationBlockLiftData> { new StationBlockLiftData { CurrentFloor = 1, BlockUids = new List<string> { "b1" } } },
                    MaintenanceVisits = new Dictionary<string, string> { ["o1"] = "v1" },
                },
                Visits = { new GamePersonaVisitData { Uid = "v1", Race = race, Seed = 42, Resources = GameResources.Of(mood, 60), StartDate = now, Data = new Dictionary<string, object> { ["note"] = "hi" }, WorldEntity = new GameWorldEntity(1) } },
                Emailbox = new GameEmailboxData { Inbox = new List<GameEmailData> { new GameEmailData { Uid = "e1", Subject = "Welcome", CreatedAt = now, Message = new GameContent { Spacing = 2 } } } },
            };

            var store = new ContentStore();
            var json = store.WriteJson(data);
            var read = store.ReadJson<SaveUniverseData>(json);

            // Identical JSON on a second write shows that reading lost or changed no field.
            Assert.Equal(json, store.WriteJson(read));
            // Story and asset fields are compared by reference, so the reader must resolve them to
            // the loaded assets.
            Assert.Same(story, read.Story);
            Assert.Equal(now, read.NowDate);
            var readObject = read.SpaceStation.Blocks[0].Objects[0];
            Assert.Same(block, read.SpaceStation.Blocks[0].Block);
            Assert.Same(bed, readObject.Object);
            Assert.Equal(3, readObject.Resources.Get(money).Value);
            Assert.Same(race, read.Visits[0].Race);
            Assert.Equal(60, read.Visits[0].Resources.Get(mood).Value);
            Assert.Equal("Welcome", read.Emailbox.Inbox[0].Subject);
        }
    }
}
