using System;
using System.Collections.Generic;
using System.IO;
using App.DB.Support;
using App.Game;
using Common;
using Common.DI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class UniverseTests
    {
        [Fact]
        public void UpdateTicksOnceAGameMinuteAndFiresNewDayAtTheDayChange()
        {
            var (story, money, mood) = GameAssets.NewStory();
            var ticks = new List<GameDate>();
            var newDays = new List<GameDate>();
            Trigger onTick = (_, date) => ticks.Add((GameDate)date);
            Trigger onNewDay = (_, date) => newDays.Add((GameDate)date);
            GameUniverse.Triggers.On("Tick", onTick).On("NewDay", onNewDay);
            try
            {
                var universe = new GameUniverse();
                universe.Launch(story);
                Assert.Equal(100, universe.Protagonist.Resources.Get(money).Value);
                Assert.Equal(7, universe.Protagonist.Resources.Get(mood).Value);
                var start = universe.Now;
                for (var i = 0; i < 600; i++) universe.Update(0.1f);
                Assert.InRange(ticks.Count, 59, 60);
                Assert.Equal(ticks.Count, universe.Now.DiffInMinutes(start));
                for (var i = 0; i < ticks.Count; i++) Assert.Equal(1, ticks[i].DiffInMinutes(i == 0 ? start : ticks[i - 1]));
                Assert.Empty(newDays);

                universe.Update(24 * 60);
                var midnight = Assert.Single(newDays);
                Assert.Equal((1, 3, 0, 0), (midnight.Day, midnight.Month, midnight.Hour, midnight.Minute));
            }
            finally
            {
                GameUniverse.Triggers.Off("Tick", onTick).Off("NewDay", onNewDay);
            }
        }

        [Fact]
        public void SaveManagerSavesALaunchedUniverseToASlotAndLoadsItBack()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", folder);
            var (story, money, mood) = GameAssets.NewStory();
            var storyUniverse = App.Deps.StoryUniverse.Get;
            var saveManager = new GameObject("SaveManager").AddComponent<SaveManager>();
            try
            {
                var universe = new GameUniverse();
                universe.Launch(story);
                universe.Update(90.5f);
                universe.Protagonist.Resources.Inc(money, -5);
                (GameDate, int, int) State(GameUniverse it) => (it.Now, it.Protagonist.Resources.Get(money).Value, it.Protagonist.Resources.Get(mood).Value);
                var saved = State(universe);
                Assert.True(saveManager.TryToSave(1));
                universe.Update(30.5f);
                universe.Protagonist.Resources.Inc(money, -20);

                // The Game scene's part: it launches a universe of the story the save manager holds, which takes in the save.
                GameUniverse loaded = null;
                SceneManager.RegisterBuilder("Game", _ =>
                {
                    Scope.Scene.Bind<App.DataTypes.Story.StoryUniverse>().FromInstance(storyUniverse);
                    (loaded = new GameUniverse()).Launch(saveManager.Story);
                });
                Assert.True(saveManager.Load(saveManager.Slots[1]));
                EngineLoop.Frame();
                Assert.Equal(saved, State(loaded));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(saveManager.gameObject);
                SceneManager.RegisterBuilder("Game", _ => { });
                Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
                Directory.Delete(folder, true);
            }
        }
    }
}
