/*
 * Declares the data shapes that a saved game is serialized from and to. SaveData wraps one
 * SaveUniverseData snapshot with an identifier, a name and timestamps. SaveUniverseData gathers
 * every subsystem's data record into one object. SaveGame describes a save slot: its version, the
 * play time, a small stats record and the story. Its file and directory names are computed from
 * Slot and Stats.DayLeft and are never written to JSON.
 */
using System;
using System.Collections.Generic;
using App.DataTypes.Content;
using App.DataTypes.Story;
using App.DB.Data;
using App.Game;
using App.Game.Inventory;
using App.Game.Incident;
using App.Game.Radar;
using App.Game.Violation;
using App.Game.Notification;
using Newtonsoft.Json;
using UnityEngine;

namespace App.DB {
    
    [Serializable]
    public class SaveUniverseData {
        public Story Story;
        public GameUniverseMode Mode;
        public int TimeScaleIndex;
        public int Zoom;
        public Vector2 CameraPosition;
        public GameDate StartDate;
        public GameDate NowDate;
        public List<GameTechData> Techs;
        public GameProtagonistData Protagonist;
        /// <summary>
        /// These three collections are created with the object, so a newly constructed instance
        /// starts with empty collections instead of null. Every other reference field stays null
        /// until it is assigned.
        /// </summary>
        public Dictionary<string,object> Data = new Dictionary<string, object>();
        public Dictionary<string, GameDate> DataUpdatedAt = new Dictionary<string, GameDate>();
        public List<GamePersonaVisitData> Visits = new List<GamePersonaVisitData>();
        public GameRadarData Radar;
        public GameSpaceStationData SpaceStation;
        public GameUniverseMigrationData Migration;
        public GameWorkHumanResourcesData HumanResources;
        public List<StoryElement> ManuallyUnlockedElements;
        public GameTasksData Tasks;
        public GameEmailboxData Emailbox;
        public GameFlightBoardData FlightBoard;
        public GameRatingData Rating;
        public GameStatsData Stats;
        public GameInventoryData Inventory;
        public GameInventoryShopData InventoryShop;
        public GameStorytellerData Storyteller;
        public GameViolatorManagerData ViolatorManager;
        public string[] BrokenElements;
        public GameEconomyData Economy;
        public GameNotificationsData Notifications;
        public string[] NextDayLocks;
    }
    
    [Serializable]
    public class SaveData {
        public string Uid;
        public string Name;
        public DateTime CreatedAt;
        public DateTime UpdatedAt;
        public SaveUniverseData UniverseData;
    }
    
    public class SaveGameStats {
        public int DayLeft;
        public GameDate Date;
    }
    
    public class SaveGame {
        /// <summary>
        /// Every new SaveGame starts at version 1. When a SaveGame is deserialized, the stored
        /// value replaces it if the JSON contains one.
        /// </summary>
        public int Version = 1;
        public int Slot;
        public string Name;
        public DateTime PlayedAt;
        /// <summary>
        /// Stats is created up front so that DailyFileName can read Stats.DayLeft on a fresh
        /// instance without a null check.
        /// </summary>
        public SaveGameStats Stats = new SaveGameStats();
        public Story Story;
        
        /// <summary>
        /// The name properties below are derived from Slot and marked JsonIgnore, so they are
        /// recomputed on every access and never saved. For example, Slot 3 gives "Slot-3.save".
        /// </summary>
        [JsonIgnore]
        public string FileName => $"Slot-{Slot}.save";

        /// <summary>
        /// For Slot 3 this gives the directory name "Slot-3".
        /// </summary>
        [JsonIgnore]
        public string DirectoryName => $"Slot-{Slot}";

        /// <summary>
        /// Slot 3 with Stats.DayLeft 12 gives "Slot-3-d12.save", so each remaining-day count has
        /// its own file name. This reads Stats, so it needs Stats to be non-null.
        /// </summary>
        [JsonIgnore]
        public string DailyFileName => $"Slot-{Slot}-d{Stats.DayLeft}.save";

        /// <summary>
        /// For Slot 3 this gives "Slot-3.meta.save", which sits beside the main "Slot-3.save" name.
        /// </summary>
        [JsonIgnore]
        public string FileMetaName => $"Slot-{Slot}.meta.save";
    }
    
}
