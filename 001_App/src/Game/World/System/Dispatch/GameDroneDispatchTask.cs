/*
 * A dispatch task for a drone: a goal, with an optional station object, visit and argument, plus
 * the assigned Drone. Its priority is recomputed only when TimeElapsed is set. The task's block
 * comes from the object or, failing that, the visit.
 */
using App.Game.Visit.Goal;
using UnityEngine;

namespace App.Game.World.System.Dispatch {
    public class GameDroneDispatchTask {
        public AbstractStationGoal Goal;
        public GameSpaceStation.StationObjectInfo ObjectInfo;
        public GamePersonaVisit Visit;
        public string Argument;
        int timeElapsed;
        /// <summary>
        /// Cached value kept only by the TimeElapsed setter. Changing ObjectInfo later does not
        /// update it until TimeElapsed is set again.
        /// </summary>
        int priority;

        public int TimeElapsed {
            get => timeElapsed;
            set {
                timeElapsed = value;
                if (ObjectInfo != null) {
                    // Priority is the elapsed time times (object priority + 1) squared. For
                    // example, 10 elapsed with object priority 2 gives 10 * 9 = 90. Without an
                    // object it equals the elapsed time.
                    priority = (int) (TimeElapsed * Mathf.Pow(ObjectInfo.Priority + 1, 2));
                } else {
                    priority = TimeElapsed;
                }
            }
        }

        public int Priority => priority;

        public GamePersonaVisit Drone;

        /// <summary>
        /// Without an object, the visit's block is used, so Visit must be set in that case.
        /// </summary>
        public GameSpaceStation.StationBlockInfo BlockInfo => ObjectInfo?.Block ?? Visit.StationBlock;

        public override string ToString()
            => "Task (goal=" + (Goal ? Goal.Name : null) + ", object=" +
               ObjectInfo?.Uid + ", argument=$" + Argument + 
               ", priority=" + Priority + ", timeElapsed=" + TimeElapsed + ")";
    }
}
