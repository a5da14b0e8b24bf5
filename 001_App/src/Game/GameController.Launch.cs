using App.DataTypes;
using App.DataTypes.Alien;
using App.DataTypes.Flight;
using App.DataTypes.Incident;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Task;
using App.DB.Support;
using App.Game.Achievement;
using App.Game.Audit;
using App.Game.Encyclopedia;
using App.Game.Inventory;
using App.Game.Radio;
using App.Game.Visit.Goal;
using App.Game.World;
using App.View;
using Common.DI;
using Common.Log;
using Common.View;
using Game;
using UnityEngine;

namespace App.Game {
    /// <summary>
    /// The Game scene's boot: the services the universe does not make itself are bound to the scene,
    /// then a new universe launches on the story the SaveManager holds (a loaded game takes in its
    /// save when "Launch" fires).
    /// </summary>
    public partial class GameController {
        /// <summary>
        /// The shared content of every story; StoryUniverse.Default when none is set.
        /// </summary>
        [SerializeField] private StoryUniverse storyUniverse;
        [SerializeField] private GameWorldConfiguration worldConfiguration;
        [SerializeField] private GameViewConfiguration viewConfiguration;
        /// <summary>
        /// The language the protagonist speaks in.
        /// </summary>
        [SerializeField] private AlienRaceLanguage protagonistLanguage;

        private void Launch() {
            var story = Deps.SaveManager.GetOrDefault?.Story;
            if (!story) {
                Debug.LogWarning("No story to launch: the Game scene starts from the menu");
                return;
            }

            Bind(storyUniverse ? storyUniverse : StoryUniverse.Default);
            Bind(viewConfiguration);
            Bind(protagonistLanguage);
            var content = new ContentStore();
            content.LoadContents<IncidentSpawnerSpec>();
            content.LoadContents<FlightSpawnerSpec>();
            content.LoadContents<TaskSpawnerSpec>();
            content.LoadContents<PhraseSpawnerSpec>();
            content.LoadContents<AchievementSpec>();
            content.LoadContents<AlienSpeciesSpec>();
            content.LoadContents<EncyclopediaCategory>();
            content.LoadContents<EncyclopediaEntry>();
            Bind(content);
            Goals.Initialize();
            // The shared random the faker draws from.
            Bind(new Unity.Mathematics.Random((uint)Common.GameRandom.Default.Range(1, int.MaxValue)));
            Bind(new GameFaker());
            Bind(worldConfiguration ? new GameWorld(worldConfiguration) : new GameWorld());
            Bind(new GameRadio());
            Bind(new AchievementManager());
            Bind(new Encyclopedia.Encyclopedia());
            Bind(new GameAuditor());
            Bind(new HighlightDirector());
            Bind<Logger>(new UnityConsoleLogger());
            // The inventory keeps station objects by their names.
            GameInventory.RegisterType<StoryStationObject>("stationObject", name => Deps.StoryUniverse.Get.GetStationObject(name));

            new GameUniverse().Launch(story);
        }

        private static void Bind<T>(T instance) {
            Scope.Scene.Bind<T>().FromInstance(instance);
        }
    }
}
