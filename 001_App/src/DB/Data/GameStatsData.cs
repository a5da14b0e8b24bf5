using System;
using System.Collections.Generic;
using App.BehaviourX;

namespace App.DB.Data {

    [Serializable]
    public class GameStatsData {
        /// <summary>
        /// A copy of the protagonist resources per new day, oldest first.
        /// </summary>
        public List<GameResources> HistoryProtagonistResources;
    }
}
