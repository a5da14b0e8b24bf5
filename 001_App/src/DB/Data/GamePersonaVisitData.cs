/*
 * Serializable state of one persona visit: identity and custom name, flags, whether it is out or
 * inspected, a seed, race and story character, visit length and script, default invalid level,
 * session, where it stands in the station and the world, resources with their change log, current
 * target, nature, tags and free data, start date, whether and why the visit is over, and its world
 * entity, customization and configuration.
 */
using System;
using System.Collections.Generic;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.Game;
using App.Game.World;
using UnityEngine;

namespace App.DB.Data {

    [Serializable]
    public class GamePersonaVisitData {
        public string Uid;
        public string CustomName;
        /// <summary>
        /// GamePersonaFlags as int.
        /// </summary>
        public int Flags;
        public bool IsOut;
        public GamePersonaVisitState State;
        public bool Inspected;
        public uint Seed;
        public AlienRace Race;
        public StoryCharacter Character;
        public int VisitDays;
        /// <summary>
        /// Script expression, see AbstractVisitScript.Expr.
        /// </summary>
        public string VisitScript;
        public PersonaRequestInvalidLevel DefaultInvalidLevel;
        public GamePersonaSessionData Session;
        public GameStationPlaceWhere StationPlaceWhere;
        public Vector2 WorldPosition;
        /// <summary>
        /// Nullable, unlike WorldPosition, so a visit can hold a position with no scale of its own
        /// stored.
        /// </summary>
        public Vector2? WorldLocalScale;
        public string StationBlockUid;
        public GameResources Resources;
        public GameResourcesChangeLog ResourcesChangeLog;
        public GamePersonaTargetData CurrentTarget;
        public GamePersonaNatureData Nature;
        public List<string> Tags;
        public Dictionary<string, object> Data;
        public GameDate StartDate;
        public bool IsOver;
        public GameVisitOverReason OverReason;
        public GameWorldEntity WorldEntity;
        public GamePersonaVisitDataCustomization Customization;
        public GamePersonVisitDataConfiguration Configuration;
    }
}
