/*
 * Keeps a list of dispatch tasks, each keyed by a goal plus an optional string argument, for
 * either a station object or a persona visit, depending on which constructor built it. Set
 * refreshes a matching task or creates one that carries that owner reference. Get and Has look a
 * task up, and Unset removes it. Matching compares the goal with == and the argument by string
 * equality, so a null argument only matches tasks stored with null.
 */
using System.Collections.Generic;
using App;
using App.Game.Visit.Goal;

namespace App.Game.World.System.Dispatch
{
    public class GameDroneDispatchInfo
    {
        /// <summary>
        /// Only one of objectInfo and visit is assigned, by the constructor used; the other stays
        /// null and is copied as null into every new task.
        /// </summary>
        private readonly GameSpaceStation.StationObjectInfo objectInfo;
        private readonly GamePersonaVisit visit;

        /// <summary>
        /// Only Set adds to this list and it reuses an existing match, so it holds at most one task
        /// per goal/argument pair.
        /// </summary>
        private readonly List<GameDroneDispatchTask> tasks = new List<GameDroneDispatchTask>();

        public IReadOnlyList<GameDroneDispatchTask> Tasks => tasks;
        
        public GameDroneDispatchInfo(GameSpaceStation.StationObjectInfo objectInfo)
        {
            this.objectInfo = objectInfo;
        }

        public GameDroneDispatchInfo(GamePersonaVisit visit)
        {
            this.visit = visit;
        }

        /// <summary>
        /// Unlike Get, a null goal always yields false here, even if a task was stored with a null
        /// goal.
        /// </summary>
        public bool Has(AbstractStationGoal goal, string argument = null)
        {
            if (goal is null)
            {
                return false;
            }
            foreach (var item in tasks)
            {
                if (item.Goal == goal && item.Argument == argument)
                {
                    return true;
                }
            }

            return false;
        }
        
        public GameDroneDispatchTask Get(AbstractStationGoal goal, string argument = null)
        {
            foreach (var task in tasks)
            {
                if (task.Goal == goal && task.Argument == argument)
                {
                    return task;
                }
            }
            return null;
        }
        
        public GameDroneDispatchTask Set(AbstractStationGoal goal, string argument = null)
        {
            var task = Get(goal, argument);
            if (task !=null)
            {
                // Setting an existing pair resets its TimeElapsed to 1, the same start value a new
                // task gets, instead of adding a duplicate.
                task.TimeElapsed = 1;
                return task;
            }
            task = new GameDroneDispatchTask()
            {
                Goal = goal,
                Argument = argument,
                ObjectInfo = objectInfo,
                Visit = visit,
                TimeElapsed = 1
            };
            tasks.Add(task);
            return task;
        }

        public GameDroneDispatchTask Unset(AbstractStationGoal goal, string argument = null)
        {
            // Returning right after RemoveAt stops the loop before the shifted indices matter; the
            // removed task is returned, or null when nothing matched.
            for (int index = 0; index < tasks.Count; index++)
            {
                var task = tasks[index];
                if (task.Goal == goal && task.Argument == argument)
                {
                    tasks.RemoveAt(index);
                    return task;
                }
            }
            return null;
        }
    }
}
