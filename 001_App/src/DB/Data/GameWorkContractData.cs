using System;
using App.BehaviourX;
using App.DataTypes.Work;
using App.Game;

namespace App.DB.Data {

    [Serializable]
    public class GameWorkContractData {
        public WorkSpec Spec;
        /// <summary>
        /// Uid of the hired visit.
        /// </summary>
        public string Visit;
        public int Days;
        public GameResources Salary;
        /// <summary>
        /// GameDate.Empty when not set.
        /// </summary>
        public GameDate HireAt;
        public GameDate FireAt;
    }
}
