using System;
using System.IO;
using System.Reflection;
using App.BehaviourX;
using App.DataTypes.Story;
using Common.DI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tests
{
    /// <summary>Builds the game's assets in memory and a fresh scene for them, and captures the game's log.</summary>
    public static class GameAssets
    {
        public static T Asset<T>(string name, params (string field, object value)[] fields) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            foreach (var (field, value) in fields) Field(typeof(T), field).SetValue(asset, value);
            return asset;
        }

        private static FieldInfo Field(Type type, string name) =>
            type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? Field(type.BaseType, name);

        /// <summary>An empty scene (its bindings gone) with a story universe of one story, two resources (Money, Mood) and
        /// the element the radar looks for.</summary>
        public static (Story story, StoryResource money, StoryResource mood) NewStory(params (string field, object value)[] universeFields)
        {
            SceneManager.RegisterBuilder("TestScene", _ => { });
            SceneManager.LoadScene("TestScene");
            EngineLoop.Frame();
            var money = Asset<StoryResource>("Money");
            var mood = Asset<StoryResource>("Mood");
            var start = new GameResources();
            start.Inc(money, 100);
            start.Inc(mood, 7);
            var initial = Asset<StoryInitial>("Initial", ("year", 3001), ("month", 2), ("day", 28), ("protagonistResources", start));
            var story = Asset<Story>("Story", ("initial", initial), ("moneyResource", money), ("moodResource", mood), ("realSecondsInHour", 60f));
            var universe = Asset<StoryUniverse>("Universe", ("resources", new[] { money, mood }), ("stories", new[] { story }),
                ("elements", new[] { Asset<StoryElement>("Galactic Radar") }));
            foreach (var (field, value) in universeFields) Field(typeof(StoryUniverse), field).SetValue(universe, value);
            Scope.Scene.Bind<StoryUniverse>().FromInstance(universe);
            return (story, money, mood);
        }

        /// <summary>What the game logs (Debug.Log goes to the console) while the action runs.</summary>
        public static string Log(Action action)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try { action(); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }
    }
}
