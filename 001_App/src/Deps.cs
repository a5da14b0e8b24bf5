/*
 * Static readonly InjectHolder fields give all game code one shared entry point to each service,
 * from the universe, station and story to the economy, inventory, tasks and cameras. Each field is
 * made once with the class and never replaced, so callers keep a reference to the holder, not to
 * an instance. Whether an instance is there is asked of the holder at the moment of use, as the
 * notifications view does with GetOrDefault and a null check before it touches the storyteller or
 * the violator manager.
 */
using App.DataTypes.Story;
using App.DB.Support;
using App.Game;
using App.Game.Achievement;
using App.Game.Audit;
using App.Game.Encyclopedia;
using App.Game.Incident;
using App.Game.Inventory;
using App.Game.Radar;
using App.Game.Radio;
using App.Game.Tech;
using App.Game.Task;
using App.Game.Trigger;
using App.Game.Violation;
using App.Game.World;
using App.View;
using Common.DI;
using Common.View;
using Game;
using UnityEngine;

namespace App {
    /// <summary>
    /// The shared holders of the game's services: each resolves its instance through Dependency on use.
    /// </summary>
    public static class Deps {
        public static readonly InjectHolder<GameUniverse> Universe = new InjectHolder<GameUniverse>();
        public static readonly InjectHolder<GameSpaceStation> SpaceStation = new InjectHolder<GameSpaceStation>();
        /// <summary>
        /// StoryUniverse is a separate holder from Universe above, with its own type, so resolving
        /// one never gives the other.
        /// </summary>
        public static readonly InjectHolder<StoryUniverse> StoryUniverse = new InjectHolder<StoryUniverse>();
        public static readonly InjectHolder<GameRadar> Radar = new InjectHolder<GameRadar>();
        public static readonly InjectHolder<GameProtagonist> Protagonist = new InjectHolder<GameProtagonist>();
        /// <summary>
        /// The notifications view reads this holder with GetOrDefault and looks an incident up by
        /// uid only when an instance comes back.
        /// </summary>
        public static readonly InjectHolder<GameStoryteller> Storyteller = new InjectHolder<GameStoryteller>();
        public static readonly InjectHolder<GameRadio> Radio = new InjectHolder<GameRadio>();
        public static readonly InjectHolder<AchievementManager> AchievementManager = new InjectHolder<AchievementManager>();
        public static readonly InjectHolder<ContentStore> ContentStore = new InjectHolder<ContentStore>();
        public static readonly InjectHolder<Story> Story = new InjectHolder<Story>();
        public static readonly InjectHolder<GameFaker> Faker = new InjectHolder<GameFaker>();
        public static readonly InjectHolder<GameInventoryShop> InventoryShop = new InjectHolder<GameInventoryShop>();
        /// <summary>
        /// Read with GetOrDefault by the notifications view; a null here, or no entry for the uid,
        /// keeps the Wanted window closed.
        /// </summary>
        public static readonly InjectHolder<GameViolatorManager> ViolatorManager = new InjectHolder<GameViolatorManager>();
        public static readonly InjectHolder<GameTriggerManager> TriggerManager = new InjectHolder<GameTriggerManager>();
        public static readonly InjectHolder<SaveManager> SaveManager = new InjectHolder<SaveManager>();
        public static readonly InjectHolder<GameViewConfiguration> ViewConfiguration = new InjectHolder<GameViewConfiguration>();
        public static readonly InjectHolder<GameInventory> Inventory = new InjectHolder<GameInventory>();
        public static readonly InjectHolder<GameEconomy> Economy = new InjectHolder<GameEconomy>();
        public static readonly InjectHolder<HighlightDirector> HighlightDirector = new InjectHolder<HighlightDirector>();
        public static readonly InjectHolder<GameTaskManager> TaskManager = new InjectHolder<GameTaskManager>();
        public static readonly InjectHolder<Encyclopedia> Encyclopedia = new InjectHolder<Encyclopedia>();
        public static readonly InjectHolder<GameTech> Tech = new InjectHolder<GameTech>();
        public static readonly InjectHolder<GameWorld> World = new InjectHolder<GameWorld>();
        /// <summary>
        /// Unity's Camera is held in the same way as the game services, so it is looked up through
        /// this holder like any of them.
        /// </summary>
        public static readonly InjectHolder<Camera> Camera = new InjectHolder<Camera>();
        public static readonly InjectHolder<GameAuditor> Auditor = new InjectHolder<GameAuditor>();
        public static readonly InjectHolder<CameraMovement> CameraMovement = new InjectHolder<CameraMovement>();
        /// <summary>
        /// The field name speaks of world space, but its type is the plain CameraZoom, so callers
        /// choose this zoom by the field name alone.
        /// </summary>
        public static readonly InjectHolder<CameraZoom> CameraZoomWorldSpace = new InjectHolder<CameraZoom>();
    }
}
