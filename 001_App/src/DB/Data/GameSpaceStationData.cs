using System;
using System.Collections.Generic;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game;
using App.Game.World;
using UnityEngine;

namespace App.DB.Data {

    [Serializable]
    public class GameSpaceStationData {
        public bool Closed;
        public GameSpaceStationState State;
        public List<StationBlockData> Blocks;
        public List<StationBlockLiftData> Lifts;
        /// <summary>
        /// Object uid to the uid of the visit servicing it.
        /// </summary>
        public Dictionary<string, string> MaintenanceVisits;
        /// <summary>
        /// Visit uid to the uid of the visit servicing it.
        /// </summary>
        public Dictionary<string, string> MaintenanceVisitVisits;

        [Serializable]
        public class StationBlockData {
            public string Uid;
            public GameSpaceStation.StationBlockState State;
            public StoryStationBlock Block;
            /// <summary>
            /// Index into Block.Variants.
            /// </summary>
            public int Variant;
            public StoryStationBlockColor Color;
            public Vector2Int Position;
            public string TopBlockUid;
            public string BottomBlockUid;
            public string LeftBlockUid;
            public string RightBlockUid;
            public string CustomName;
            /// <summary>
            /// Preview blocks are built from data without objects, so the list is never null.
            /// </summary>
            public List<StationObjectData> Objects = new List<StationObjectData>();
        }

        [Serializable]
        public class StationObjectData {
            public string Uid;
            public long Age;
            public bool Disabled;
            public StoryStationObject Object;
            public bool Broken;
            public GameSpaceStation.StationObjectInfoState State;
            public int Priority;
            public Vector2? CustomPosition;
            public GameStationPlaceWhere PlaceWhere;
            public Vector2Int ViewPosition;
            public StoryStationObject.PlaceKindVariant ViewPlaceKind;
            public bool ViewHorizontalFlipped;
            public bool ViewVerticalFlipped;
            public GameResources Resources;
            public int BuildTimePassed;
            public int? CustomBuildTime;
            public int ProductionTimePassed;
            /// <summary>
            /// Uids of the owner visits.
            /// </summary>
            public List<string> Owners;
            public GameObjectStatsData Stats;
            public GameObjectStatsData TodayStats;
            public List<string> Tags;
            public List<string> LockToMove;
            public List<string> LockToService;
            public GameWorldEntity WorldEntity;
            public int[] ColorSchemaSelected;
        }

        [Serializable]
        public class StationBlockLiftData {
            public int CurrentFloor;
            /// <summary>
            /// From the bottom block of the shaft to the top one.
            /// </summary>
            public List<string> BlockUids;
        }
    }
}
