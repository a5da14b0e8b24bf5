/*
 * Serializable protagonist state: resources, result params, and two stats records, one overall and
 * one for today.
 */
using System;
using App.BehaviourX;

namespace App.DB.Data {

    [Serializable]
    public class GameProtagonistData {
        public GameResources Resources;
        public PersonaResultParams ResultParams;
        public GameObjectStatsData Stats;
        public GameObjectStatsData TodayStats;
    }
}
