/*
 * Keeps the ordered list of tasks, the codes of completed tasks and the groups whose tasks should
 * not spawn automatically, and saves and restores all three. A nested trigger handler is
 * registered with the trigger manager on construction and removed on destroy. On every universe
 * and cabin tick it tries each automatic spawner, counts down delayed tasks and starts them, and
 * finishes started tasks whose end context holds. Spawning checks group, duplicates, contexts,
 * conditions and a probability roll before a task is built and added. Most list changes happen
 * under one lock, which the same thread can re-enter, as SpawnAndAdd does through Add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.Systems;
using App.DataTypes.Task;
using App.DB.Data;
using App.DB.Support;
using App.Game.Task.Scripts;
using App.Game.Trigger;
using Common;
using Common.DI;
using Common.Ext;
using Common.Unity.Ext;
using UnityEngine;

#nullable enable
namespace App.Game.Task
{
    public class GameTaskManager : AbstractGameTrigger, IDestroiable, ILoadableData<GameTasksData>
    {
        private readonly GameTaskManager.TriggerHandlers triggerHandlers;
        
        /// <summary>
        /// True when no task is STARTED, even if NEW or delayed tasks are waiting.
        /// </summary>
        public bool IsEmpty => CurrentTask == null;

        /// <summary>
        /// Group names are stored lower-cased, so ignoring a group is case-insensitive.
        /// </summary>
        private readonly ISet<string> ignoreGroups = new HashSet<string>();
        private readonly LinkedList<GameTask> tasks = new LinkedList<GameTask>();
        /// <summary>
        /// Codes of tasks that reached DONE, kept apart from the list so that completion survives
        /// Archive removing the task.
        /// </summary>
        private readonly ISet<string> completedTasks = new HashSet<string>();
        
        private readonly object mutex = new object();
        
        /// <summary>
        /// The most recently added STARTED task, since new tasks are appended to the end.
        /// </summary>
        public GameTask? CurrentTask => Tasks.LastOrDefault(task => task.State == GameTaskState.STARTED);
        public IReadOnlyCollection<GameTask> Tasks
        {
            get
            {
                lock (mutex)
                {
                    return tasks;
                }
            }
        }

        public GameTaskManager() 
        {
            triggerHandlers = new GameTaskManager.TriggerHandlers(this);
            // Registered under the class name, which OnDestroyInstance uses to remove it.
            Deps.TriggerManager.Get.AddTrigger(nameof(GameTaskManager), triggerHandlers);
        }

        public void OnDestroyInstance()
        {
            Deps.TriggerManager.Get.RemoveTrigger(nameof(GameTaskManager));
        }

        public void IgnoreGroup(string group)
        {
            ignoreGroups.Add(group.ToLower());
        }

        private bool IsIgnoredGroup(string? group)
        {
            if (group == null) return false;
            return ignoreGroups.Contains(group.ToLower());
        }

        /// <summary>
        /// Drops DONE and CANCELED tasks from the list. DONE codes stay in the completed set, so
        /// those spawners stay blocked; a CANCELED task's code is not in that set, so once archived
        /// its spawner may spawn it again.
        /// </summary>
        public void Archive()
        {
            bool Predicate(GameTask task)
            {
                return task.State is GameTaskState.DONE or GameTaskState.CANCELED;
            }

            lock (mutex)
            {
                tasks.RemoveAll(Predicate);
            }
        }

        public void LoadData(GameTasksData data)
        {
            lock (mutex)
            {
                // Everything is cleared before loading, so a null data leaves the manager empty.
                ignoreGroups.Clear();
                tasks.Clear();
                completedTasks.Clear();
                
                data?.IgnoreGroups?.ForEach(IgnoreGroup);
                data?.CompletedTasks?.ForEach(s => completedTasks.Add(s));

                if (data == null) return;
                
                data.Tasks.ForEach(taskData =>
                {
                    // Register only takes effect for STARTED tasks; NEW tasks get their triggers
                    // when their script begins.
                    var task = new GameTask(taskData);
                    
                    task.Script?.Register();
                        
                    // Rebuilds the completed-set entry from each task's loaded state.
                    RefreshTask(task);
                    tasks.AddLast(task);
                });
            }
        }

        /// <summary>
        /// Looks the spawner up by name. A missing spawner logs a warning; without a content store
        /// nothing happens.
        /// </summary>
        public void SpawnAndAdd(string spawner, bool withContext = true)
        {
            Deps.ContentStore.OnExists((instance =>
            {
                var taskSpawner = instance.Find<TaskSpawnerSpec>(spawner, true);
                if (taskSpawner != null)
                {
                    SpawnAndAdd(taskSpawner, withContext);
                    return;
                }

                Debug.LogWarning($"Cannot find task spawner (name = {spawner}) in content store");
            }));
        }
        
        public bool IsTaskDone(string taskName)
        {
            return completedTasks.Contains(taskName);
        }
        
        /// <summary>
        /// Any task still in the list counts, whatever its state, including DONE tasks not yet
        /// archived.
        /// </summary>
        public bool IsTaskIsProcessing(string taskName)
        {
            return Tasks.Any(task => task.Code == taskName);
        }

        /// <summary>
        /// Keeps the completed set in step with a task's state: DONE adds its code, and any other
        /// state removes it.
        /// </summary>
        public void RefreshTask(GameTask task)
        {
            if (task.State == GameTaskState.DONE)
                completedTasks.Add(task.Code);
            else completedTasks.Remove(task.Code);
        }

        /// <summary>
        /// Every field that is set on the condition must pass; a null condition passes.
        /// </summary>
        private bool IsTrueCondition(TaskSpawnerConditionSpec? condition)
        {
            if (condition == null) return true;

            if (condition.AfterDay > 0)
            {
                // Without a universe DayLeft reads as 0, so any AfterDay above 0 fails. Example:
                // AfterDay 3 fails with DayLeft 2 and passes with DayLeft 3.
                var dayLeft = Deps.Universe.Apply(instance => instance.DayLeft, 0);
                if (dayLeft < condition.AfterDay) return false;
            }
            
            if (condition.BeforeStationClose)
            {
                // Passes only while the universe reports IsNeedToSleep; without a universe it
                // fails.
                var needToSleep = Deps.Universe.Apply(instance => instance.IsNeedToSleep, false);
                if (!needToSleep) return false;
            }

            if (condition.WhenNoTasks && CurrentTask != null)
            {
                return false;
            }

            if (condition.AnyTechLocked != null && condition.AnyTechLocked.Any())
            {
                var techs = Deps.Universe.Apply(instance => instance.UnlockedTechs);

                // Every listed name must match an unlocked tech's name exactly, with case
                // counting; one name without a match fails the check.
                if (condition.AnyTechLocked.Any(s => techs.All(tech => !string.Equals(tech.Spec.GetName(), s, StringComparison.InvariantCulture))))
                    return false;
            }
            
            if (condition.NeedElements != null && condition.NeedElements.Any())
            {
                // Fails if any listed element is not opened. A missing universe yields false here,
                // so the check passes then.
                if (condition.NeedElements.Any(element => Deps.Universe.Apply(instance => !instance.IsOpenedElement(element), false))) return false;
            }
            
            if (condition.OnScreens != null && condition.OnScreens.Any())
            {
                // Without a navigator the screen is null and no listed screen can match, so the
                // check fails.
                var screen = SingletonPerScene<Navigator>.Exists ? SingletonPerScene<Navigator>.Current.CurrentScreen.Name : null;
                
                if (!condition.OnScreens.Any(it => string.Equals(screen, it, StringComparison.OrdinalIgnoreCase)))
                    return false;
            }

            return true;
        }
        
        public void SpawnAndAdd(TaskSpawnerSpec? spawner, bool withContext = true)
        {
            lock (mutex)
            {
                if (spawner == null) return;
                // Manually spawned tasks bypass ignored groups; automatic ones in an ignored group
                // never spawn.
                if (!spawner.Manually && IsIgnoredGroup(spawner.Group)) return;

                var taskCode = spawner.GetName();
                // A code that is already done, or still in the list, is not spawned twice.
                if (IsTaskDone(taskCode) || IsTaskIsProcessing(taskCode)) return;

                // Passing false for withContext skips the context, condition and script checks,
                // leaving only the probability roll.
                if (withContext)
                {
                    if (spawner.Context != null && !spawner.Context.IsTrue()) return;
                    if (!IsTrueCondition(spawner.Condition)) return;
                    
                    // A script with no task is built only to ask its spawn condition, then
                    // discarded.
                    var script = AbstractTaskScript.Create(spawner.Script, null);

                    if (script != null && !script.IsTrueCondition(spawner)) return;
                }

                if (GameRandom.Default.IsTrue(spawner.Probability))
                {
                    // Data is copied, so the task's changes don't reach the spawner's dictionary,
                    // and a reward is drawn at random for each spawn.
                    var task = new GameTask(new GameTaskData()
                    {
                        Code = spawner.GetName(),
                        Title = spawner.Title,
                        Video = spawner.Video,
                        Image = spawner.Image,
                        DoneImage = spawner.DoneImage,
                        Description = spawner.Description,
                        DoneDescription = spawner.DoneDescription,
                        Script = spawner.Script,
                        Delay = spawner.Delay,
                        Highlights = spawner.Highlights,
                        Data = spawner.Data == null ? new Dictionary<string, object?>() : new Dictionary<string, object?>(spawner.Data),
                        Reward = spawner.Reward == null ? new GameResources() : spawner.Reward.GetRandom(),
                        EndContext = spawner.EndContext,
                        EndAction = spawner.EndAction,
                        EndHighlightContext = spawner.EndHighlightContext
                    });

                    // BeginAction runs before Add, so it runs before the task's script begins.
                    spawner.BeginAction?.DoAction();
                    Add(task);
                }
            }
        }

        public void Add(GameTask task)
        {
            // Only NEW tasks are accepted; others are logged and dropped.
            if (task.State != GameTaskState.NEW)
            {
                Debug.LogError($"Failed to add not NEW task, task (uid = {task.Uid})");
                return;
            }

            lock (mutex)
            {
                // Removing the code lets a re-added task count as not done until it completes
                // again.
                if (!string.IsNullOrEmpty(task.Code)) 
                    completedTasks.Remove(task.Code);

                tasks.AddLast(task);
            }
            
            // Tasks with a delay start later from CycleTasks; Begin runs outside the lock.
            if (task.Delay == 0)
                task.Script?.Begin();
        }

        public GameTasksData ToData()
        {
            lock (mutex)
            {
                return new GameTasksData
                {
                    IgnoreGroups = ignoreGroups.ToList(),
                    CompletedTasks = completedTasks.ToList(),
                    Tasks = tasks.Select(task => task.ToData()).ToList()
                };
            }
        }

        private class TriggerHandlers : AbstractGameTrigger
        {
            private readonly GameTaskManager taskManager;
            /// <summary>
            /// Spawners are read once, when the manager is built; specs added to the content store
            /// later are not seen by this handler.
            /// </summary>
            private readonly TaskSpawnerSpec[]? spawners;

            public TriggerHandlers(GameTaskManager taskManager)
            {
                this.taskManager = taskManager;
                spawners = Deps.ContentStore.Apply(instance => instance.FindAll<TaskSpawnerSpec>())?.ToArray();
            }

            private void CycleTasks()
            {
                // Each cycle first tries every automatic spawner, then counts down delays, then
                // ends finished tasks.
                if (spawners != null)
                {
                    foreach (var spawner in spawners)
                    {
                        if (!spawner.Manually)
                            taskManager.SpawnAndAdd(spawner);
                    }
                }

                foreach (var task in taskManager.Tasks.Where(task => task.State == GameTaskState.NEW && task.Delay > 0))
                {
                    // Delay counts cycles: a task added with Delay 2 drops to 1 on the next cycle
                    // and begins on the one after.
                    task.Delay--;
                    if (task.Delay <= 0)
                    {
                        task.Delay = 0;
                        task.Script?.Begin();
                    }
                }
                
                // The matching tasks are copied to an array before Done runs, so the loop never
                // enumerates the live list while Done and the triggers it fires do their work.
                foreach (var task in taskManager.tasks
                             .Where(task => task.State == GameTaskState.STARTED)
                             .Where(task => task.EndContext != null && task.EndContext.IsTrue())
                             .ToArray())
                {
                    task.Script?.Done();
                }
            }

            /// <summary>
            /// Universe ticks and cabin ticks drive the same cycle.
            /// </summary>
            public override void Tick(GameUniverse universe)
            {
                CycleTasks();
            }

            public override void TickInCabin(GamePersonaVisit currentVisit)
            {
                CycleTasks();
            }
        }
    }
}
