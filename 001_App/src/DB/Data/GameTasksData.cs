/*
 * Serializable task book: ignored groups, the completed tasks as strings, and the list of tasks.
 */
using System;
using System.Collections.Generic;

namespace App.DB.Data {

    [Serializable]
    public class GameTasksData {
        public List<string> IgnoreGroups;
        public List<string> CompletedTasks;
        public List<GameTaskData> Tasks;
    }
}
