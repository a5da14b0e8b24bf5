/*
 * Serializable state of one incident: how and when it is shown, who initiated it, its state,
 * source, icon, texts, image and news lines, a duration, delay and two day numbers, the possible
 * answers, the spawner and impl codes, and an action and context for its beginning and its end.
 */
using System;
using System.Collections.Generic;
using App.Game.Act;
using App.Game.Context;
using App.Game.Incident;

namespace App.DB.Data {

    [Serializable]
    public class GameIncidentData {
        public string Uid;
        public GameIncidentShowType ShowType;
        public string ShowTypeOption;
        public GameIncidentShowTime ShowTime;
        public GameIncidentInitiator Initiator;
        public GameIncidentState State;
        public string Source;
        public string SourceType;
        public string Icon;
        public string Title;
        public string SubTitle;
        public string Description;
        public string Image;
        public string[] NewsText;
        public int Duration;
        /// <summary>
        /// Free arguments keyed by name; the values are plain objects, so nothing here fixes their
        /// types, and each reader must cast what it expects.
        /// </summary>
        public Dictionary<string, object> Arguments;
        public int Delay;
        public int CreatedDay;
        public int BeginDay;
        public GameIncidentAnswer[] Answers;
        /// <summary>
        /// Name of the IncidentSpawnerSpec.
        /// </summary>
        public string Spawner;
        /// <summary>
        /// Code of the incident impl.
        /// </summary>
        public string Impl;
        public GameAction BeginAction;
        public GameAction EndAction;
        public GameContext Context;
        public GameContext EndContext;
    }
}
