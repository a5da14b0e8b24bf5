using System;

namespace App.DataTypes.Task
{
    /// <summary>
    /// When a task spawner may fire; every part that is set must hold, and an unset part (0, false,
    /// null or empty) does not restrict.
    /// </summary>
    [Serializable]
    public class TaskSpawnerConditionSpec
    {
        /// <summary>
        /// The least number of days played since the start (the universe's DayLeft).
        /// </summary>
        public int AfterDay;

        public bool BeforeStationClose;

        public bool WhenNoTasks;

        /// <summary>
        /// Names of techs that must all be unlocked.
        /// </summary>
        public string[] AnyTechLocked;

        /// <summary>
        /// Names of story elements that must all be opened.
        /// </summary>
        public string[] NeedElements;

        /// <summary>
        /// Names of navigator screens, one of which must be the current screen.
        /// </summary>
        public string[] OnScreens;
    }
}
