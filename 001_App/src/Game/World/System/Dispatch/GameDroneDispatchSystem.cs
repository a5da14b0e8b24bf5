/*
 * Each background tick, the system turns station and visit state into dispatch tasks and hands
 * those tasks to idle worker drones. Collect runs first. It resets the resource totals and the
 * storage and producer lists, then scans every station object twice: once for resources, and once
 * for task conditions and worker home objects. It also adds kill tasks for parasite visits. Give
 * then sorts worker visits into idle drones and exit-to-destroy drones, assigns priority tasks
 * drone by drone and distance tasks task by task, and tries to send leftover idle drones home.
 * Last, it prunes entries for destroyed objects and freed visits. All collections are fields
 * reused across ticks, so each is cleared or reset before it is refilled.
 */
using System;
using System.Collections.Generic;
using App.BehaviourX;
using Common.Ext;
using Common.Unity;
using Common.Unity.Ext;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.AI;
using App.Game.Visit.Goal;
using App.Game.Visit.Support;
using App.Game.World.Component;
using App.Game.World.System.Dispatch;
using UnityEngine;

namespace App.Game.World.System.Dispatch {
    /// <summary>
    /// The attribute lets instances be created as assets from the editor's create menu, and the
    /// serialized resource and goal fields below are filled on that asset.
    /// </summary>
    [CreateAssetMenu(fileName = nameof(GameDroneDispatchSystem), menuName = "GameWorld/System/GameDroneDispatchSystem")]
    public class GameDroneDispatchSystem : GameWorldSystem {
        public override GameWorldSystemKind TickKind => GameWorldSystemKind.GAME_BACKGROUND;

        /// <summary>
        /// Holds the workers judged idle this tick. When a drone gets a task, its entry is replaced
        /// with null rather than removed, so indexes stay aligned with idleDroneBehaviours and
        /// FindDroneFor results, and later passes skip the null entries.
        /// </summary>
        private readonly List<GamePersonaVisit> idleDrones = new List<GamePersonaVisit>(150);
        /// <summary>
        /// Holds workers whose current target is an unfinished EXIT_TO_DESTROY. Give forces those
        /// that still have a home object back home.
        /// </summary>
        private readonly List<GamePersonaVisit> exitToDestroyDrones = new List<GamePersonaVisit>(150);
        /// <summary>
        /// For each goal, counts how many idle drones have that goal enabled. A drone with three
        /// enabled goals adds one to each of three counters. CollectTasks compares this with
        /// allTaskCountPerGoal.
        /// </summary>
        private readonly IDictionary<AbstractStationGoal, int> idleDroneCountPerGoal = new Dictionary<AbstractStationGoal, int>();
        /// <summary>
        /// Kept parallel to idleDrones: entry i is the navigation behaviour of idleDrones[i].
        /// </summary>
        private readonly List<WorkerStationVisitController.NavigationBehavior> idleDroneBehaviours = new List<WorkerStationVisitController.NavigationBehavior>(150);
        private readonly IDictionary<AbstractStationGoal, int> allTaskCountPerGoal = new Dictionary<AbstractStationGoal, int>();
        /// <summary>
        /// Priority tasks are sorted by descending Priority, and each one picks its nearest idle
        /// drone in FindDroneFor.
        /// </summary>
        private readonly List<GameDroneDispatchTask> allPriorityTasks = new List<GameDroneDispatchTask>(150);
        /// <summary>
        /// Distance tasks are picked per drone by FindTaskFor. An entry is set to null once it is
        /// handed out.
        /// </summary>
        private readonly List<GameDroneDispatchTask> allDistancePriorityTasks = new List<GameDroneDispatchTask>(150);
        /// <summary>
        /// Maps each worker drone to an owned object in normal state. It is cleared and rebuilt
        /// every tick in Collect. Drones without an entry get no tasks and are never sent home,
        /// only possibly to the exit.
        /// </summary>
        private readonly IDictionary<GamePersonaVisit, GameSpaceStation.StationObjectInfo> homeObjects = new Dictionary<GamePersonaVisit, GameSpaceStation.StationObjectInfo>();
        /// <summary>
        /// Dispatch infos keyed by station object persist across ticks, so their tasks keep
        /// accumulating TimeElapsed until unset or until CleanUp removes a destroyed object.
        /// </summary>
        private readonly IDictionary<GameSpaceStation.StationObjectInfo, GameDroneDispatchInfo> dispatches = new Dictionary<GameSpaceStation.StationObjectInfo, GameDroneDispatchInfo>();
        /// <summary>
        /// Dispatch infos keyed by visit (used for parasite kill tasks) persist until the visit
        /// becomes free.
        /// </summary>
        private readonly IDictionary<GamePersonaVisit, GameDroneDispatchInfo> visitDispatches = new Dictionary<GamePersonaVisit, GameDroneDispatchInfo>();
        /// <summary>
        /// Set in Initialize to the Values views of both dispatch dictionaries. Those views reflect
        /// later additions and removals, so CollectTasks always sees current contents.
        /// </summary>
        private ICollection<GameDroneDispatchInfo>[] dispatchInfos = Array.Empty<ICollection<GameDroneDispatchInfo>>();
        /// <summary>
        /// Resource to objects that store it. Lists are cleared each tick rather than removed, so
        /// keys from earlier ticks remain with empty lists.
        /// </summary>
        private readonly IDictionary<StoryResource, List<GameSpaceStation.StationObjectInfo>> storages = new Dictionary<StoryResource, List<GameSpaceStation.StationObjectInfo>>();
        private readonly IDictionary<StoryResource, List<GameSpaceStation.StationObjectInfo>> producers = new Dictionary<StoryResource, List<GameSpaceStation.StationObjectInfo>>();
        /// <summary>
        /// Per-resource totals held in storages and producers, reset to each type's Min at the
        /// start of every Collect.
        /// </summary>
        private readonly GameResources allStoredResources = new GameResources();
        /// <summary>
        /// Per-resource totals held on producers only. IsFeasible reads this for STORE tasks.
        /// </summary>
        private readonly GameResources allStoredOnProducerResources = new GameResources();
        /// <summary>
        /// Goals missing from this map go to the priority list in CollectTasks.
        /// </summary>
        private readonly IDictionary<AbstractStationGoal, GameDroneDispatchSystemTaskStrategy> taskStrategies = new Dictionary<AbstractStationGoal, GameDroneDispatchSystemTaskStrategy>();
        /// <summary>
        /// Supplies scratch resource sets for production effects. Sets taken in CollectResources
        /// are returned before CollectObjectInfo runs, and sets taken there are returned at the
        /// next tick's Collect.
        /// </summary>
        private readonly GameResourcesPool objectProductionResourcesPool = new GameResourcesPool();
        [SerializeField]
        private StoryResource flameResource = null!;
        [SerializeField]
        private StoryResource flamePowerResource = null!;
        /// <summary>
        /// When null, no fire-extinguishing tasks are created and no strategy is registered for it.
        /// </summary>
        [SerializeField]
        private AbstractStationGoal? putOfFireGoal;
        private GameSpaceStation? station;
        /// <summary>
        /// Reused by GiveTasks to skip drones that already refused the current priority task.
        /// </summary>
        private readonly ISet<int> excludeDroneIndexes = new HashSet<int>();

        /// <summary>
        /// Registers the per-goal strategies. Dictionary.Add throws on a duplicate key, so
        /// putOfFireGoal must differ from the five goals listed.
        /// </summary>
        protected override void Initialize() {
            base.Initialize();
            // Both entries are live views, so this array needs building only once.
            dispatchInfos = new ICollection<GameDroneDispatchInfo>[] {
                dispatches.Values,
                visitDispatches.Values
            };
            taskStrategies.Add(Goals.CLEAN, GameDroneDispatchSystemTaskStrategy.DISTANCE);
            taskStrategies.Add(Goals.CLEAN_TRASH_BIN, GameDroneDispatchSystemTaskStrategy.DISTANCE);
            taskStrategies.Add(Goals.BUILD, GameDroneDispatchSystemTaskStrategy.PRIORITY_OR_DISTANCE);
            taskStrategies.Add(Goals.REPAIR, GameDroneDispatchSystemTaskStrategy.PRIORITY_OR_DISTANCE);
            taskStrategies.Add(Goals.ALARM_KILL, GameDroneDispatchSystemTaskStrategy.DISTANCE);
            if (putOfFireGoal != null) {
                taskStrategies.Add(putOfFireGoal, GameDroneDispatchSystemTaskStrategy.PRIORITY_OR_DISTANCE);
            }
        }

        /// <summary>
        /// Refreshes the station reference every tick and does nothing while there is none. Collect
        /// must precede Give because Give reads the home objects, resource totals and tasks that
        /// Collect rebuilds.
        /// </summary>
        protected override void Tick(GameWorld gameWorld) {
            station = Deps.SpaceStation.GetOrDefault;
            if (station == null) {
                return;
            }

            void Collect() {
                // Resets totals to the type's Min instead of clearing the collection, so
                // CollectResources can Inc on top.
                allStoredResources.Each(resource => {
                    resource.Set(resource.Type.Min, null);
                    return true;
                });
                allStoredOnProducerResources.Each(resource => {
                    resource.Set(resource.Type.Min, null);
                    return true;
                });
                storages.ForEach(pair => {
                    pair.Value.Clear();
                });
                producers.ForEach(pair => {
                    pair.Value.Clear();
                });
                // First pass over all station objects: fills producers, storages and both resource
                // totals.
                gameWorld.EachComponent<GameStationObject>(CollectResources);
                // Cleared here because CollectObjectInfo refills it. Drones whose home was not
                // re-registered this tick lose their home.
                homeObjects.Clear();
                // Frees the effect sets borrowed by the first pass before the second pass borrows
                // again.
                objectProductionResourcesPool.ReturnAll();
                gameWorld.EachComponent<GameStationObject>(CollectObjectInfo);
                CollectVisitInfo();
            }

            void Give() {
                idleDrones.Clear();
                idleDroneBehaviours.Clear();
                idleDroneCountPerGoal.Clear();
                exitToDestroyDrones.Clear();
                IEnumerable<GamePersonaVisit>? visits = Deps.Universe.GetOrDefault?.Migration.Visits;
                if (visits != null) {
                    // Only worker visits are considered. Non-workers never enter either list.
                    foreach (GamePersonaVisit d in visits)
                        if (d.IsWorker) {
                            GamePersonaTarget? t = d.CurrentTarget;
                            AbstractStationGoal? g = (t != null) ? t.Goal : null;
                            // An exit-bound drone counts only while its exit target is unfinished.
                            // It is never treated as idle.
                            if (g == Goals.EXIT_TO_DESTROY) {
                                if (t != null && !t.IsCompleted) {
                                    exitToDestroyDrones.Add(d);
                                }
                            }
                            else if ((t != null && t.IsCompleted && t.NextTarget == null) || g == Goals.IDLE || (g == Goals.WAIT && t?.LastNextTarget?.Goal == Goals.IDLE) || g == Goals.SLEEP || g == null) {
                                idleDrones.Add(d);
                                idleDroneBehaviours.Add(WorkerStationVisitController.GetDroneBehaviour(d));
                                // Each enabled goal of the idle drone raises that goal's idle
                                // count by one.
                                foreach (AbstractStationGoal idleGoal in d.Nature.EnabledGoals) {
                                    if (!idleDroneCountPerGoal.ContainsKey(idleGoal))
                                        idleDroneCountPerGoal[idleGoal] = 0;
                                    ++idleDroneCountPerGoal[idleGoal];
                                }
                            }
                        }
                }
                // With no idle drones, CollectTasks does not run. Stale drone assignments on tasks
                // are then not checked this tick.
                if (idleDrones.Count > 0) {
                    GiveTasks();
                }
                // Exit-bound drones that regained a home object are forced home. force skips the
                // completed-target check in SendDroneToHome. The goal is rechecked in case
                // GiveTasks changed the target.
                for (int i = 0; i < exitToDestroyDrones.Count; i++) {
                    GamePersonaVisit drone = exitToDestroyDrones[i];
                    if (drone != null) {
                        if (drone.CurrentTarget?.Goal == Goals.EXIT_TO_DESTROY) {
                            if (homeObjects.TryGetValue(drone, out GameSpaceStation.StationObjectInfo home) && home != null) {
                                SendDroneToHome(drone, force: true);
                            }
                        }
                    }
                }
                // Runs after assignment, so the entries removed here were still visible during
                // this tick's matching.
                CleanUp();
            }
            
            Collect();
            Give();
        }

        /// <summary>
        /// For one object, registers it as a producer of every resource with a positive production
        /// effect, and as a storage for every storage resource and session production effect. Its
        /// current amounts are added to the totals. Amounts on producers go into both totals;
        /// storage amounts go only into allStoredResources.
        /// </summary>
        private bool CollectResources(GameStationObject component, GameWorldEntity entity) {
            GameSpaceStation.StationObjectInfo objectInfo = component.Info;
            GameResources productionEffects = objectProductionResourcesPool.Get();
            objectInfo.ExtractProductionEffects(productionEffects, false);
            objectInfo.ExtractProductionSessionEffects(productionEffects);
            productionEffects.Each(resource => {
                // Only positive effects mark a producer, so consumed resources (negative effects)
                // are ignored here.
                if (resource.Value > 0) {
                    if (!producers.ContainsKey(resource.Type))
                        producers[resource.Type] = new List<GameSpaceStation.StationObjectInfo>(150);
                    producers[resource.Type].Add(objectInfo);
                    // A producer holding none of the resource is still listed, but adds nothing to
                    // the totals.
                    if (objectInfo.Resources.TryGet(resource.Type, out GameResource ori)) {
                        allStoredOnProducerResources.Inc(resource.Type, ori.Value);
                        allStoredResources.Inc(resource.Type, ori.Value);
                    }
                }
                return true;
            });
            foreach (StoryResource storageResource in objectInfo.GetStorageResources()) {
                if (!storages.ContainsKey(storageResource))
                    storages[storageResource] = new List<GameSpaceStation.StationObjectInfo>(150);
                storages[storageResource].Add(objectInfo);
                if (objectInfo.Resources.TryGet(storageResource, out GameResource ori)) {
                    allStoredResources.Inc(storageResource, ori.Value);
                }
            }
            // Session production effects are registered as storage targets as well, with the same
            // total update as storage resources.
            List<StoryResource> sessionEffects = objectInfo.Type.ProductionSpec.SessionProductionEffects;
            if (sessionEffects.Count > 0) {
                foreach (StoryResource storageResource in sessionEffects) {
                    if (!storages.ContainsKey(storageResource))
                        storages[storageResource] = new List<GameSpaceStation.StationObjectInfo>(150);
                    storages[storageResource].Add(objectInfo);
                    if (objectInfo.Resources.TryGet(storageResource, out GameResource ori)) {
                        allStoredResources.Inc(storageResource, ori.Value);
                    }
                }
            }
            return true;
        }
        
        /// <summary>
        /// Rebuilds both task lists from every dispatch info. The first pass counts tasks per goal.
        /// The second pass drops assignments whose drone no longer works on the task, then routes
        /// each task by strategy. Tasks that still have a valid drone are skipped by the second
        /// pass and stay assigned.
        /// </summary>
        private CollectedTaskResult CollectTasks() {
            allPriorityTasks.Clear();
            allDistancePriorityTasks.Clear();
            allTaskCountPerGoal.Clear();
            CollectedTaskResult res = default;
            foreach (ICollection<GameDroneDispatchInfo> arg in dispatchInfos) {
                foreach (GameDroneDispatchInfo d in arg)
                    for (int i = 0; i < d.Tasks.Count; i++) {
                        GameDroneDispatchTask task = d.Tasks[i];
                        if (task?.Goal == null || (task.Goal != putOfFireGoal && d.Has(putOfFireGoal))) continue;
                        // Counts include tasks that already have a drone, so gc below is the total
                        // open demand for the goal.
                        if (!allTaskCountPerGoal.ContainsKey(task.Goal))
                            allTaskCountPerGoal[task.Goal] = 0;
                        ++allTaskCountPerGoal[task.Goal];
                    }
            }

            foreach (ICollection<GameDroneDispatchInfo> arg in dispatchInfos) {
                foreach (GameDroneDispatchInfo d in arg)
                    for (int i = 0, c = d.Tasks.Count; i < c; i++) {
                        GameDroneDispatchTask task = d.Tasks[i];
                        if (task?.Goal == null || (task.Goal != putOfFireGoal && d.Has(putOfFireGoal))) continue;
                        GamePersonaVisit? taskDrone = task.Drone;
                        if (taskDrone != null) {
                            GamePersonaTarget? taskDroneTarget = taskDrone.CurrentTarget;
                            GamePersonaTarget? taskDroneNextTarget = taskDrone.CurrentTarget?.LastNextTarget;
                            bool appropriateTarget = true;
                            // A free drone can no longer hold the task. A busy drone keeps it only
                            // if its current or last-next target matches the task's goal, object
                            // (when set), visit (when set) and argument.
                            if (taskDrone.IsFree) {
                                appropriateTarget = false;
                            } else if ((taskDroneTarget?.Goal != task.Goal
                                        && taskDroneNextTarget?.Goal != task.Goal)
                                       || (task.ObjectInfo != null
                                           && taskDroneTarget?.Object != task.ObjectInfo
                                           && taskDroneNextTarget?.Object != task.ObjectInfo)
                                       || (task.Visit != null
                                           && taskDroneTarget?.Visit != task.Visit
                                           && taskDroneNextTarget?.Visit != task.Visit)
                                       || (taskDroneTarget?.Argument != task.Argument
                                           && taskDroneNextTarget?.Argument != task.Argument)) {
                                appropriateTarget = false;
                            }
                            if (appropriateTarget) {
                                continue;
                            }
                            EditorDebug.Log(string.Format("Drone ({0} with Target({1}) and NextTarget({2})) do incorrect task ({3}), it will be reset.",
                                taskDrone, taskDroneTarget, taskDroneNextTarget, task));
                            // Clearing the drone lets the task be distributed again in this same
                            // pass.
                            task.Drone = null;
                        }

                        // PRIORITY_OR_DISTANCE uses priority order only when there are enough idle
                        // drones. Example: 3 REPAIR tasks and 5 idle drones able to repair gives
                        // idc 5 >= gc 3, so the task goes to the priority list; with 2 such drones
                        // it goes to the distance list.
                        if (taskStrategies.TryGetValue(task.Goal, out GameDroneDispatchSystemTaskStrategy taskStrategy)) {
                            switch (taskStrategy) {
                                case GameDroneDispatchSystemTaskStrategy.DISTANCE:
                                    allDistancePriorityTasks.Add(task);
                                    break;
                                case GameDroneDispatchSystemTaskStrategy.PRIORITY_OR_DISTANCE: {
                                    int gc = allTaskCountPerGoal.TryGetValue(task.Goal, out int gcValue) ? gcValue : 0;
                                    int idc = idleDroneCountPerGoal.TryGetValue(task.Goal, out int idcValue) ? idcValue : 0;
                                    if (idc >= gc) {
                                        allPriorityTasks.Add(task);
                                    } else {
                                        allDistancePriorityTasks.Add(task);
                                    }
                                    break;
                                }
                                // PRIORITY and any other value go to the priority list.
                                default:
                                    allPriorityTasks.Add(task);
                                    break;
                            }
                        } else {
                            // Goals without a registered strategy, such as STORE, CHARGE and
                            // DESTROY, are always handled in priority order.
                            allPriorityTasks.Add(task);
                        }
                        if (task.Goal == Goals.CHARGE) {
                            res.ChargeExists = true;
                        }
                    }
            }

            // Sorts in descending Priority, so the highest-priority task gets the first pick of
            // drones.
            allPriorityTasks.Sort((a, b) => b.Priority - a.Priority);
            return res;
        }

        private struct CollectedTaskResult {
            public bool ChargeExists;

        }

        private struct FindDroneForResult {
            public GamePersonaVisit? Drone;
            public int Distance;
            public int Index;

        }
        /// <summary>
        /// Returns the idle drone nearest to the task's block, or Index -1 with a null Drone when
        /// none fits. A drone must have a home object, be able to service the task block from its
        /// home block, still hold an idle-type goal, and have the task goal enabled. The strict
        /// comparison keeps the earliest drone on ties, and a distance of 0 ends the search.
        /// </summary>
        private FindDroneForResult FindDroneFor(GameDroneDispatchTask task, ISet<int>? excludeDroneIndexes = null) {
            FindDroneForResult res = new FindDroneForResult {
                Index = -1
            };
            GameSpaceStation.StationBlockInfo? tb = task.BlockInfo;
            for (int i = 0; i < idleDrones.Count; i++) {
                GamePersonaVisit? d = idleDrones[i];
                if (d == null) continue;
                if (excludeDroneIndexes != null && excludeDroneIndexes.Contains(i)) continue;
                if (!homeObjects.ContainsKey(d)) continue;
                WorkerStationVisitController.NavigationBehavior db = idleDroneBehaviours[i];
                AbstractStationGoal? dg = d.CurrentTarget?.Goal;
                GameSpaceStation.StationObjectInfo? homeObject = homeObjects.TryGetValue(d, out GameSpaceStation.StationObjectInfo v) ? v : null;
                if (!WorkerStationVisitController.IsCanBeServiced(homeObject?.Block, tb, db))
                    continue;
                // Idle status alone is not enough here. A drone that is idle only because a
                // non-idle target completed is skipped for priority tasks, though FindTaskFor can
                // still give it distance tasks.
                if (dg != null && dg != Goals.IDLE && (dg != Goals.WAIT || d.CurrentTarget?.LastNextTarget?.Goal != Goals.IDLE) &&
                    dg != Goals.SLEEP) continue;
                if (!d.Nature.IsGoalEnabled(task.Goal)) continue;
                int cd = StationBlockUtils.CoordDistanceOf(tb, d.StationBlock);
                if (res.Drone == null || cd < res.Distance) {
                    res.Drone = d;
                    res.Distance = cd;
                    res.Index = i;
                    if (cd == 0) {
                        break;
                    }
                }
            }
            return res;
        }

        private struct FindTaskForResult {
            public GameDroneDispatchTask? Task;
            public int Distance;
            public int Index;
            public int Priority;
        }
        /// <summary>
        /// Scans the tasks for the best one for this drone. A candidate replaces the current best
        /// when it is no farther and its priority is over a tenth of the best's, or when its
        /// priority is over five times the best's and its distance under ten times. Example: best
        /// has priority 10 at distance 8; a task with priority 60 at distance 30 gives pf 6 and df
        /// 3.75, so it wins despite being farther.
        /// </summary>
        private FindTaskForResult FindTaskFor(GamePersonaVisit drone, IList<GameDroneDispatchTask> tasks) {
            FindTaskForResult res = new FindTaskForResult {
                Distance = -1,
                Index = -1
            };
            GameSpaceStation.StationObjectInfo? homeObject = homeObjects.TryGetValue(drone, out GameSpaceStation.StationObjectInfo v) ? v : null;
            // Drones without a home object get nothing, and Index stays -1.
            if (homeObject == null) return res;
            WorkerStationVisitController.NavigationBehavior db = WorkerStationVisitController.GetDroneBehaviour(drone);
            for (int i = 0, c = tasks.Count; i < c; i++) {
                GameDroneDispatchTask task = tasks[i];
                // Also skips entries nulled by GiveTasks after being handed out.
                if (task?.Goal == null) continue;
                // Visit-based tasks need a block, and are never taken in root or gateway blocks.
                if (task.Visit != null) {
                    if (task.BlockInfo == null) continue;
                    if (task.BlockInfo?.Type.Kind == StoryStationBlockKind.ROOT) continue;
                    if (task.BlockInfo?.Type.Kind == StoryStationBlockKind.GATEWAY) continue;
                }
                if (!WorkerStationVisitController.IsCanBeServiced(homeObject.Block, task.BlockInfo, db))
                    continue;
                if (!drone.Nature.IsGoalEnabled(task.Goal)) continue;
                int cd = StationBlockUtils.CoordDistanceOf(task.BlockInfo, drone.StationBlock);
                // Max with 1 keeps the divisions defined when the best priority or distance is 0.
                float pf = res.Task == null ? 1f : (float)task.Priority / (float)Mathf.Max(res.Task.Priority, 1);
                float df = res.Task == null ? 1f : (float) cd / (float)Mathf.Max(res.Distance, 1);
                if (res.Task == null || (cd <= res.Distance && pf > 0.1f)
                    || (pf > 5f && df < 10f)) {
                    // On equal distance, a lower-priority candidate never displaces the current
                    // best.
                    if (cd == res.Distance && task.Priority < res.Priority) continue;
                    res.Task = task;
                    res.Distance = cd;
                    res.Index = i;
                    res.Priority = task.Priority;
                }
            }
            return res;
        }

        /// <summary>
        /// The priority pass goes task by task from highest priority. It finds the nearest drone;
        /// if GiveTask fails, it excludes that drone and retries, up to 100 attempts per task. The
        /// distance pass then lets each remaining drone pick from the distance list. Whatever idle
        /// drones are left are offered a trip home.
        /// </summary>
        private void GiveTasks() {
            CollectTasks();
            for (int ti = allPriorityTasks.Count, pti = 0; pti < ti; pti++) {
                GameDroneDispatchTask task = allPriorityTasks[pti];
                // STORE and CHARGE tasks without enough stock are skipped, so no drone is spent on
                // them.
                if (!IsFeasible(task)) continue;
                excludeDroneIndexes.Clear();
                // Caps the retries, so a task facing many refusing drones gives up after 100
                // attempts.
                int i = 100;
                do {
                    --i;
                    FindDroneForResult tdr = FindDroneFor(task, excludeDroneIndexes);
                    if (tdr.Drone == null) {
                        break;
                    }
                    bool taskSuccessful = GiveTask(task, tdr.Drone);
                    if (taskSuccessful) {
                        if (tdr.Index > -1) {
                            // Marks the drone as taken so later tasks and the distance pass skip
                            // it.
                            idleDrones[tdr.Index] = null!;
                        }
                        break;
                    }
                    // Index is valid here, because a null Drone already broke out of the loop.
                    excludeDroneIndexes.Add(tdr.Index);
                } while (i > 0);
            }
            if (allDistancePriorityTasks.Count > 0) {
                for (int di = idleDrones.Count, dii = 0; dii < di; dii++) {
                    GamePersonaVisit drone = idleDrones[dii];
                    if (drone == null) continue;
                    if (!homeObjects.ContainsKey(drone)) continue;
                    FindTaskForResult tdr = FindTaskFor(drone, allDistancePriorityTasks);
                    if (tdr.Task != null) {
                        if (GiveTask(tdr.Task, drone)) {
                            idleDrones[dii] = null!;
                            // Nulls the task entry so later drones in this loop cannot take the
                            // same task.
                            allDistancePriorityTasks[tdr.Index] = null!;
                        }
                    }
                }
            }
            // Drones that got a task are null entries, and SendDroneToHome returns at once on
            // null.
            SendDronesToHome(idleDrones);
        }

        /// <summary>
        /// Builds a target on the task's visit or object, carrying the task argument, and lets the
        /// goal replace it. Without a replacement, CHARGE and STORE are reached through a LOAD stop
        /// first, with the task target chained as NextTarget. Returns false when no target exists
        /// or the drone rejects it, so the caller can try another drone.
        /// </summary>
        private bool GiveTask(GameDroneDispatchTask task, GamePersonaVisit drone) {
            GamePersonaTarget taskTarget;
            if (task.Visit != null) {
                taskTarget = new GamePersonaTarget(task.Visit, task.Goal);
            } else {
                taskTarget = new GamePersonaTarget(task.ObjectInfo, task.Goal, GoalNeed.ONE);
            }
            taskTarget.Argument = task.Argument;
            GamePersonaTarget? target = taskTarget.Goal.GetOverridedTargetAtFind(drone, taskTarget);
            if (target == null && (taskTarget.Goal == Goals.CHARGE || taskTarget.Goal == Goals.STORE)) {
                // STORE excludes storages, so the load point for a store run is always a producer.
                GameSpaceStation.StationObjectInfo? loadPoint = FindLoadPointFor(task, drone, excludeStorage: task.Goal == Goals.STORE);
                if (loadPoint != null) {
                    target = new GamePersonaTarget(loadPoint, Goals.LOAD) {
                        Argument = task.Argument,
                        NextTarget = taskTarget
                    };
                }
            }
            if (target == null) {
                return false;
            }
            // Any active session of the drone is ended through the dispatcher before the new
            // target is applied.
            if (drone.Session.Activated) {
                Dispatcher.Invoke(() => {
                    drone.EndSession(true, true);
                });
            }
            if (!drone.ApplyTarget(target)) {
                return false;
            }
            // The previous drone is reset only if its session is not active, and asynchronously,
            // after the task has moved to the new drone.
            GamePersonaVisit? oldTaskDrone = task.Drone;
            if (oldTaskDrone != null && !oldTaskDrone.Session.Activated) {
                Dispatcher.InvokeAsync(() => {
                    oldTaskDrone.ApplyTarget(null);
                });
            }
            task.Drone = drone;
            return true;
        }

        /// <summary>
        /// A STORE task needs more than 10 units of its resource sitting on producers. A CHARGE
        /// task needs at least 20 across storages and producers. The task argument names the
        /// resource, and an unknown name is infeasible. Example: 10 units on producers rejects
        /// STORE, while 11 accepts it. Other goals are always feasible.
        /// </summary>
        public bool IsFeasible(GameDroneDispatchTask task) {
            AbstractStationGoal? taskGoal = task.Goal;
            if (taskGoal == Goals.STORE) {
                StoryResource? taskGoalResource = StoryResource.ByName(task.Argument);
                if (taskGoalResource == null) {
                    return false;
                }
                if (allStoredOnProducerResources.TryGet(taskGoalResource, out GameResource producerResource)
                    && producerResource.Value > 10) {
                    return true;
                }
                return false;
            }
            if (taskGoal == Goals.CHARGE) {
                StoryResource? taskGoalResource = StoryResource.ByName(task.Argument);
                if (taskGoalResource == null) {
                    return false;
                }
                if (allStoredResources.TryGet(taskGoalResource, out GameResource storageResource)
                    && storageResource.Value >= 20) {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Picks a storage (at least 10 units) and a producer (at least 15 units) that hold the
        /// task resource and are serviceable from the drone's home. Round distance is task block to
        /// object plus drone block to object. When both exist and their distances differ by under
        /// 4, the larger stock wins; otherwise the nearer one wins, with ties going to the
        /// producer. Example: storage at 12 with 40, producer at 14 with 60, gives the producer.
        /// </summary>
        public GameSpaceStation.StationObjectInfo? FindLoadPointFor(GameDroneDispatchTask task, GamePersonaVisit drone,
            bool excludeStorage = false, bool excludeProducer = false
        ) {
            StoryResource? taskGoalResource = StoryResource.ByName(task.Argument);
            if (taskGoalResource == null) {
                return null;
            }
            GameSpaceStation.StationObjectInfo? homeObject = homeObjects.TryGetValue(drone, out GameSpaceStation.StationObjectInfo v) ? v : null;
            WorkerStationVisitController.NavigationBehavior db = WorkerStationVisitController.GetDroneBehaviour(drone);
            // A drone without a home object gets no load point.
            if (homeObject == null) return null;
            GameSpaceStation.StationObjectInfo? selectedStorage = null;
            int selectedStorageDistance = -1;
            int selectedStorageValue = 0;
            if (!excludeStorage && storages.TryGetValue(taskGoalResource, out List<GameSpaceStation.StationObjectInfo> storagesObjects)) {
                // distance is never lowered, so within each list the choice goes by stored amount
                // alone: a later object replaces the pick only when it holds strictly more.
                int distance = Int32.MaxValue;
                for (int i = 0, c = storagesObjects.Count; i < c; i++) {
                    GameSpaceStation.StationObjectInfo storageObject = storagesObjects[i];
                    if(storageObject.Disabled) continue;
                    if (!WorkerStationVisitController.IsCanBeServiced(homeObject.Block, storageObject.Block, db))
                        continue;
                    int storedValue = 0;
                    if (storageObject.Resources.TryGet(taskGoalResource, out GameResource storedResource)) {
                        if (storedResource.Value < 10) continue;
                        storedValue = storedResource.Value;
                    }
                    // An object with no entry for the resource keeps storedValue 0 and is skipped.
                    if (storedValue == 0) continue;
                    int storaRoundDistance = StationBlockUtils.CoordDistanceOf(task.BlockInfo, storageObject.Block)
                                           + StationBlockUtils.CoordDistanceOf(drone.StationBlock, storageObject.Block);
                    if (storaRoundDistance > distance || selectedStorageValue >= storedValue) continue;
                    selectedStorage = storageObject;
                    selectedStorageDistance = storaRoundDistance;
                    selectedStorageValue = storedValue;
                }
            }

            GameSpaceStation.StationObjectInfo? selectedProducer = null;
            int selectedProducerDistance = -1;
            int selectedProducerValue = 0;
            if (!excludeProducer && producers.TryGetValue(taskGoalResource, out List<GameSpaceStation.StationObjectInfo> producersObjects)) {
                int distance = Int32.MaxValue;
                for (int i = 0, c = producersObjects.Count; i < c; i++) {
                    GameSpaceStation.StationObjectInfo producerObject = producersObjects[i];
                    if(producerObject.Disabled) continue;
                    if (!WorkerStationVisitController.IsCanBeServiced(homeObject.Block, producerObject.Block, db))
                        continue;
                    int storedValue = 0;
                    if (producerObject.Resources.TryGet(taskGoalResource, out GameResource storedResource)) {
                        if (storedResource.Value < 15) continue;
                        storedValue = storedResource.Value;
                    }
                    if (storedValue == 0) continue;
                    int producerRoundDistance = StationBlockUtils.CoordDistanceOf(task.BlockInfo, producerObject.Block)
                                              + StationBlockUtils.CoordDistanceOf(drone.StationBlock, producerObject.Block);
                    if (producerRoundDistance > distance || selectedProducerValue >= storedValue) continue;
                    selectedProducer = producerObject;
                    selectedProducerDistance = producerRoundDistance;
                    selectedProducerValue = storedValue;
                }
            }
            if (selectedStorage != null && selectedProducer != null) {
                return Mathf.Abs(selectedStorageDistance - selectedProducerDistance) < 4
                    ? (selectedStorageValue > selectedProducerValue ? selectedStorage : selectedProducer)
                    : (selectedStorageDistance < selectedProducerDistance ? selectedStorage : selectedProducer);
            }
            if (selectedStorage != null) {
                return selectedStorage;
            }
            if (selectedProducer != null) {
                return selectedProducer;
            }
            return null;
        }

        /// <summary>
        /// Acts only on workers. Unless forced, it acts only when the drone has no goal or its
        /// target is completed with nothing next. A drone with a home gets an IDLE target at that
        /// object. A drone without one is sent to the station exit, if there is one and the drone
        /// has the EXIT_TO_DESTROY goal.
        /// </summary>
        private void SendDroneToHome(GamePersonaVisit? drone, bool force = false) {
            if (drone == null) return;
            if (!drone.IsWorker) return;
            GamePersonaTarget? currentTarget = drone.CurrentTarget;
            if (force || ((currentTarget?.Goal == null)
                || (currentTarget is { IsCompleted: true, NextTarget: null }))) {
                if (homeObjects.TryGetValue(drone, out GameSpaceStation.StationObjectInfo? homeObject)) {
                    EditorDebug.Log(string.Format("Drone ({0}, currentTarget={1}) Dispatcher.SendToHome({2}) (force: {3})", drone, drone.CurrentTarget, homeObject, force));
                    Dispatcher.Invoke(() => {
                        drone.ApplyTarget(
                            new GamePersonaTarget(homeObject, Goals.IDLE, GoalNeed.ONE)
                        );
                    });
                } else if (Deps.SpaceStation.Get.ExitBlock is {} exitBlockInfo && drone.Nature.HasGoal(Goals.EXIT_TO_DESTROY)) {
                    EditorDebug.Log(string.Format("Drone ({0}) Dispatcher.SendToExit({1}) (force: {2})", drone, exitBlockInfo, force));
                    Dispatcher.Invoke(() => {
                        drone.ApplyTarget(
                            new GamePersonaTarget(exitBlockInfo, GoalNeed.ONE, Goals.EXIT_TO_DESTROY)
                        );
                    });
                }
            }
        }

        private void SendDronesToHome(IList<GamePersonaVisit> drones) {
            for (int i = 0, c = drones.Count; i < c; i++) {
                SendDroneToHome(drones[i]);
            }
        }

        /// <summary>
        /// Keeps an ALARM_KILL task on every non-free parasite visit. The multiplier is 3 while
        /// health is above 30% of its range, or when there is no health resource, and 1 otherwise.
        /// Returns false only when no universe is available.
        /// </summary>
        private bool CollectVisitInfo() {
            IEnumerable<GamePersonaVisit>? visits = Deps.Universe.GetOrDefault?.Migration.Visits;
            if (visits == null) {
                return false;
            }
            foreach (GamePersonaVisit visit in visits)
                if (!visit.IsFree && visit.IsParasite) {
                    float healthFactor = visit.Resources.TryGet(StoryResource.Health, out GameResource healthRes)
                        ? visit.Resources.GetValueFactor(healthRes)
                        : 1f;
                    // The condition is always true, so the task is never unset here. It goes away
                    // when CleanUp drops the freed visit.
                    UpdateTask(() => true, visit, Goals.ALARM_KILL, priorityMultiplier: healthFactor > 0.3f ? 3 : 1);
                }
            return true;
        }

        /// <summary>
        /// Second pass over objects; destroyed ones are skipped. Every other object gets clean or
        /// destroy and fire checks. Free-placed, corridor, root-block and gateway-block objects
        /// stop there. The rest register worker owners' homes and get repair, trash-bin, build,
        /// store and charge checks.
        /// </summary>
        private bool CollectObjectInfo(GameStationObject component, GameWorldEntity entity) {
            GameSpaceStation.StationObjectInfo objectInfo = component.Info;
            GameSpaceStation.StationObjectInfoState infoState = objectInfo.State;
            if (infoState == GameSpaceStation.StationObjectInfoState.DESTROYED) {
                return true;
            }
            // Clean check
            StoryResource garbageResource = StoryResource.Garbage!;
            StoryResource strengthResource = StoryResource.Strength;
            bool canClean = objectInfo.Resources.Has(garbageResource);
            // Objects marked for destruction get a cleaning task while they hold garbage, else a
            // destroy task.
            UpdateTask(() => infoState == GameSpaceStation.StationObjectInfoState.NEW_DESTROY,
                objectInfo, canClean ? Goals.CLEAN : Goals.DESTROY,
                priorityMultiplier: objectInfo.Type.PriorityMultiplier);
            // The fire task exists only while the object has a flame resource with a positive
            // value.
            if (flameResource != null && putOfFireGoal != null
                                      && objectInfo.Resources.TryGet(flameResource, out GameResource flame)) {
                UpdateTask(() => flame.Value > 0, objectInfo, putOfFireGoal,
                    priorityMultiplier: objectInfo.Type.PriorityMultiplier);
            }
            // Check block placement kind
            if (objectInfo.ViewPlaceKind == StoryStationObject.PlaceKindVariant.FREE) {
                return true;
            }
            // Check corridor
            if (objectInfo.ViewPlaceKind == StoryStationObject.PlaceKindVariant.CORRIDOR) {
                return true;
            }
            GameSpaceStation.StationBlockInfo blockInfo = objectInfo.Block;
            if (blockInfo.Type.Kind == StoryStationBlockKind.ROOT) {
                return true;
            }
            if (blockInfo.Type.Kind == StoryStationBlockKind.GATEWAY) {
                return true;
            }
            // These effects come from a pool set that is returned at the next tick's Collect.
            GameResources productionEffects = objectProductionResourcesPool.Get();
            objectInfo.ExtractProductionEffects(productionEffects, true);
            objectInfo.ExtractProductionSessionEffects(productionEffects);
            bool isBroken = objectInfo.IsBroken;
            bool hasState = objectInfo.HasNormalState;
            bool isNeedService = objectInfo.IsNeedRepairService;
            // Only objects in normal state become homes. If a worker owns several, the last one
            // scanned wins.
            if (hasState) {
                for (int i = 0; i < objectInfo.Owners.Count; i++) {
                    var owner = objectInfo.Owners[i];
                    if (!owner.IsWorker) continue;
                    homeObjects[owner] = objectInfo;
                }
            }
            StoryStationObjectSessionSpec sessionSpec = objectInfo.Type.SessionSpec;
            // Needed only for a normal-state, enabled object that is broken or needs service. It
            // becomes CLEAN_TRASH_BIN when the session removes exactly the garbage maximum, and
            // REPAIR otherwise. Being broken triples the multiplier.
            UpdateTask(() => hasState && (isBroken || isNeedService) && !objectInfo.Disabled, objectInfo, sessionSpec.Enabled
                    && sessionSpec.ResourceEffects.TryGet(garbageResource, out GameResource powerEffect)
                    && powerEffect.Value == -garbageResource.Max
                ? Goals.CLEAN_TRASH_BIN : Goals.REPAIR,
                priorityMultiplier: objectInfo.Type.PriorityMultiplier * (isBroken ? 3 : 1));
            // A build task exists exactly while the object is in NEW state.
            UpdateTask(() => infoState == GameSpaceStation.StationObjectInfoState.NEW, objectInfo, Goals.BUILD,
                priorityMultiplier: objectInfo.Type.PriorityMultiplier);
            bool productionExists = false;
            foreach (GameResource res in productionEffects)
                if (res.Value > 0) {
                    productionExists = true;
                    break;
                }
            for (int i = 0; i < objectInfo.Resources.Count; i++) {
                // Guards against the resource list shrinking while the loop runs.
                if (i >= objectInfo.Resources.Count) break;
                GameResource resource = objectInfo.Resources[i];
                StoryResource type = resource.Type;
                // Max-only, unnecessary and level-like resources, strength, flame and flame power
                // never get store or charge tasks.
                if (type.UsedOnlyForMax || type.Unnecessary || type.IsAsLevel
                    || type == strengthResource || type == flameResource || type == flamePowerResource) {
                    continue;
                }
                // Only if during production resource is not using
                if (productionEffects.TryGet(type, out GameResource productionResource) && productionResource.Value > 0) {
                    continue;
                }
                float valueFactor = objectInfo.Resources.GetValueFactor(resource);
                // Storage resources get a STORE task while the object is under 99% full and
                // enabled. The resource name is the task argument.
                if (objectInfo.IsStorageFor(type)) {
                    UpdateTask(() => valueFactor < 0.99f && !objectInfo.Disabled, objectInfo, Goals.STORE, arg: type.Name, priorityMultiplier: objectInfo.Type.PriorityMultiplier);
                } else {
                    bool needToCharge = true;
                    // If any produced resource of the object is already above 90% full, charging
                    // inputs is suppressed.
                    if (productionExists) {
                        needToCharge = true;
                        foreach (GameResource res in objectInfo.Resources) {
                            if (!type.UsedOnlyForMax &&
                                !type.Unnecessary && !type.IsAsLevel && productionEffects.TryGet(res.Type, out GameResource pr)
                                && pr.Value > 0 && objectInfo.Resources.GetValueFactor(res) > 0.9f) {
                                needToCharge = false;
                                break;
                            }
                        }
                    }
                    {
                        int priorityMultiplier = 1;
                        // The multiplier rises as the resource empties. Example: a fill of 0.005
                        // gives 12, 0.2 gives 4, and 0.5 gives 1. A charge task exists only below
                        // 55% fill.
                        if (valueFactor < 0.01) {
                            priorityMultiplier = 12;
                        } else  if (valueFactor < 0.3) {
                            priorityMultiplier = 4;
                        } else {
                            priorityMultiplier = 1;
                        }
                        UpdateTask(() => valueFactor < 0.55f & needToCharge && !objectInfo.Disabled, objectInfo, Goals.CHARGE, arg: type.Name, priorityMultiplier: objectInfo.Type.PriorityMultiplier * priorityMultiplier);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// When the condition holds, it creates the task if it is missing or its argument differs.
        /// A new task's TimeElapsed is scaled by the multiplier and raised by five times the object
        /// priority when that is above 1. An existing task grows by the multiplier each tick, so a
        /// multiplier of 3 adds 30 over 10 ticks. When the condition fails, the task is unset and
        /// its drone cleared.
        /// </summary>
        private void UpdateTask(Func<bool> condition, GameDroneDispatchInfo dispatchInfo, AbstractStationGoal goal, string? arg = null, int priorityMultiplier = 1) {
            if (dispatchInfo == null) {
                return;
            }
            if (condition.Invoke()) {
                GameDroneDispatchTask task = dispatchInfo.Get(goal, arg);
                if (task == null || task.Argument != arg) {
                    GameDroneDispatchTask newTask = dispatchInfo.Set(goal, arg);
                    newTask.TimeElapsed *= priorityMultiplier;
                    if (newTask.ObjectInfo is var oi && oi != null) {
                        int priority = oi.Priority;
                        if (priority > 1) {
                            newTask.TimeElapsed += (priority * 5);
                        }
                    }
                } else {
                    task.TimeElapsed += priorityMultiplier;
                }
            } else {
                GameDroneDispatchTask? taskToUnset = dispatchInfo.Unset(goal, arg);
                if (taskToUnset != null) {
                    taskToUnset.Drone = null;
                }
            }
        }

        /// <summary>
        /// Creates the object's dispatch info on first use, so every scanned object ends up in
        /// dispatches.
        /// </summary>
        private void UpdateTask(Func<bool> condition, GameSpaceStation.StationObjectInfo objectInfo, AbstractStationGoal goal, string? arg = null, int priorityMultiplier = 1) {
            if (!dispatches.TryGetValue(objectInfo, out GameDroneDispatchInfo dispatchInfo)) {
                dispatchInfo = dispatches[objectInfo] = new GameDroneDispatchInfo(objectInfo);
            }
            UpdateTask(condition, dispatchInfo, goal, arg, priorityMultiplier);
        }

        /// <summary>
        /// Creates the visit's dispatch info on first use, for kill tasks on parasites.
        /// </summary>
        private void UpdateTask(Func<bool> condition, GamePersonaVisit visit, AbstractStationGoal goal, string? arg = null, int priorityMultiplier = 1) {
            if (!visitDispatches.TryGetValue(visit, out GameDroneDispatchInfo dispatchInfo)) {
                dispatchInfo = visitDispatches[visit] = new GameDroneDispatchInfo(visit);
            }
            UpdateTask(condition, dispatchInfo, goal, arg, priorityMultiplier);
        }

        /// <summary>
        /// Removes dispatch infos of destroyed objects, destroyed entries in the storage and
        /// producer lists, homes of freed drones or destroyed objects, and dispatch infos of freed
        /// visits. Keys are gathered first because removing from a dictionary during enumeration
        /// throws.
        /// </summary>
        private void CleanUp() {
            // Clean destroyed
            List<GameSpaceStation.StationObjectInfo>? remObjs = null;
            foreach (GameSpaceStation.StationObjectInfo info in dispatches.Keys) {
                if (info.State == GameSpaceStation.StationObjectInfoState.DESTROYED) {
                    (remObjs ??= new List<GameSpaceStation.StationObjectInfo>()).Add(info);
                }
            }
            if (remObjs != null) {
                remObjs.ForEach(s => dispatches.Remove(s));
            }
            storages.Values.ForEach(storages
                => storages.RemoveAll(info => info.State == GameSpaceStation.StationObjectInfoState.DESTROYED));
            producers.Values.ForEach(producers
                => producers.RemoveAll(info => info.State == GameSpaceStation.StationObjectInfoState.DESTROYED));

            // Clean destroyed
            List<GamePersonaVisit>? remVisits = null;
            foreach (var kv in homeObjects) {
                var (drone, info) = kv;
                if (drone.IsFree || info.State == GameSpaceStation.StationObjectInfoState.DESTROYED) {
                    (remVisits ??= new List<GamePersonaVisit>()).Add(drone);
                }
            }
            if (remVisits != null) {
                foreach (GamePersonaVisit drone in remVisits) {
                    homeObjects.Remove(drone);
                }
            }

            // Clean destroyed
            HashSet<GamePersonaVisit>? remVisit = null;
            foreach (var (drone, _) in visitDispatches) {
                if (drone.IsFree) {
                    (remVisit ??= new HashSet<GamePersonaVisit>()).Add(drone);
                }
            }
            if (remVisit != null) {
                foreach (GamePersonaVisit drone in remVisit) {
                    visitDispatches.Remove(drone);
                }
            }
        }
    }
}
