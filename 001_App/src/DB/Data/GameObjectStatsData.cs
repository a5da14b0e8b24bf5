/*
 * Serializable resource totals of one object, kept as four GameResources: earned, produced, income
 * and outcome.
 */
using System;
using App.BehaviourX;

namespace App.DB.Data {

    [Serializable]
    public class GameObjectStatsData {
        public GameResources Earned;
        public GameResources Produced;
        public GameResources Income;
        public GameResources Outcome;
    }
}
