/*
 * Models one object placed in a station block: its resources, tags, locks, breakdowns and visitor
 * sessions, plus a lifecycle that runs from NEW or BUILDING through NORMAL to DESTROYING and
 * DESTROYED. One constructor creates a fresh object from a story type; the other rebuilds one from
 * saved data and reconciles the saved resources with the type's current list. Both end by creating
 * a world entity. Tick runs once per game step and does its work in a fixed order: age, cached
 * position, pruning stale visits, build progress, periodic production, destruction progress,
 * broken-state detection, owner spawning and type behaviours. Production and destruction push
 * resource changes into the object and the protagonist, Version is bumped on each visible change,
 * and view work is marshalled through Dispatcher.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Story.StationObject.Behaviour;
using App.DataTypes.Support;
using App.DB.Data;
using App.DB.Support;
using App.Game.Inventory;
using App.Game.Notification;
using App.Game.Station;
using App.Game.Trigger;
using App.Game.Visit;
using App.Game.Visit.Goal;
using App.Game.Visit.Support;
using App.Game.World;
using App.Game.World.Component;
using App.View;
using Common;
using Common.DI;
using Common.Ext;
using Common.GFX;
using Common.Types;
using Common.Unity;
using DataTypes.Story;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using Utils = Common.Ext.Utils;

#pragma warning disable
// ReSharper disable once CheckNamespace
namespace App.Game
{
    public partial class GameSpaceStation
    {
        public partial class StationObjectInfo : IInspectable, IWithHudPositions, IGridValue, ILoadableData<GameSpaceStationData.StationObjectData>, ICameraMoveable,
            World.System.IGameWorldEntityHolder, IStationInterestPointOwner
        {
            /// <summary>
            /// Tag names read by HasTag and HasTags, restored from saved Tags and extended at run
            /// time, for example with "destructed" when Tick finishes a destruction.
            /// </summary>
            private readonly ConcurrentHashSet<string> tags = new ConcurrentHashSet<string>();
            /// <summary>
            /// Names of service locks, added by LockService and removed by UnlockService; set
            /// semantics mean adding the same name twice keeps one entry.
            /// </summary>
            private readonly ConcurrentHashSet<string> lockToService = new ConcurrentHashSet<string>();
            /// <summary>
            /// Names of move locks, managed by LockMove and UnlockMove and restored from saved
            /// LockToMove.
            /// </summary>
            private readonly ConcurrentHashSet<string> lockToMove = new ConcurrentHashSet<string>();
            /// <summary>
            /// Breakdown names; while this set is non-empty, Tick keeps the object broken even when
            /// its strength resource is above its minimum.
            /// </summary>
            private readonly ConcurrentHashSet<string> breakdowns = new ConcurrentHashSet<string>();
            /// <summary>
            /// Named handlers run by DoAction; RegisterAction keeps the first handler for a name
            /// and ignores later ones.
            /// </summary>
            private readonly IDictionary<string, Action<StationObjectInfo, object>> actions = new ConcurrentDictionary<string, Action<StationObjectInfo, object>>();
            /// <summary>
            /// Placement kind, defaulting to BLOCK and overwritten from PlaceWhere when loading.
            /// </summary>
            private GameStationPlaceWhere placeWhere = GameStationPlaceWhere.BLOCK;
            /// <summary>
            /// Visits currently in session at this object; AddSession bounds its size by
            /// MaxCapacity.
            /// </summary>
            private readonly ConcurrentList<GamePersonaVisit> _sessionVisists = new ConcurrentList<GamePersonaVisit>();
            /// <summary>
            /// Visits queued at this object; AddSession also adds here, so this list includes
            /// in-session visits and RemoveSession removes from both lists.
            /// </summary>
            private readonly ConcurrentList<GamePersonaVisit> _visitQueue = new ConcurrentList<GamePersonaVisit>();
            /// <summary>
            /// Visits spawned by this object through Produce or SpawnVisits; their count is
            /// compared with the type's spawn limits, and CleanUp drops the ones that are free.
            /// </summary>
            private readonly ConcurrentList<GamePersonaVisit> _owners = new ConcurrentList<GamePersonaVisit>();
            /// <summary>
            /// Time scale copied onto the view whenever InjectView attaches one.
            /// </summary>
            private float _timeScale = 1f;

            /// <summary>
            /// Number of visits that can hold a session at once; zero makes IsAccessibleFor refuse
            /// every visit. Wall and ceiling objects are raised to at least 1: a type capacity of 0
            /// gives 1 on a WALL but 0 on any other place kind.
            /// </summary>
            public int MaxCapacity
            {
                get
                {
                    // Objects of a type that produces while being destroyed accept no sessions
                    // during DESTROYING.
                    if (Type.ProductionSpec.ProductionOnDestroying && State == StationObjectInfoState.DESTROYING)
                    {
                        return 0;
                    }

                    if (ViewPlaceKind != StoryStationObject.PlaceKindVariant.CEILING && ViewPlaceKind != StoryStationObject.PlaceKindVariant.WALL)
                    {
                        return Type.MaxCapacity;
                    }

                    return Mathf.Max(1, Type.MaxCapacity);
                }
            }

            /// <summary>
            /// Change counter starting at 1 and incremented on resource changes, state changes,
            /// breaking and repair, production and moving, so observers can detect updates by
            /// comparing values.
            /// </summary>
            public ulong Version { get; private set; } = 1;

            /// <summary>
            /// Loading replaces saved values below 1 with 3, and Tick clamps the value to at least
            /// 1.
            /// </summary>
            public int Priority { get; set; } = 3;

            /// <summary>
            /// AutoFix is on from the start; the loading constructor replaces this instance with
            /// the saved one and sets AutoFix again.
            /// </summary>
            public GameResources Resources { get; } = new GameResources { AutoFix = true };

            #region CONSTRUCTORS
            /// <summary>
            /// Конструктор для построения объекта
            /// </summary>
            public StationObjectInfo(StationBlockInfo blockInfo, StoryStationObject o, StoryStationObject.PlaceKindVariant viewPlaceKind, Vector2Int viewPosition)
            {
                // A new object gets a fresh GUID as its uid; its starting resources come from the
                // story type.
                Uid = Guid.NewGuid().ToString();
                Type = o;
                Block = blockInfo;
                ViewPosition = viewPosition;
                ViewPlaceKind = viewPlaceKind;
                // The type's resources are added before OnChange is attached below, so this
                // initial fill does not reach TriggerResourceChange and does not bump Version.
                Resources.Inc(o.Resources);
                Resources.Fix();
                Resources.AutoFix = true;

                Resources.OnChange = TriggerResourceChange;
                TodayStats = new GameObjectStats();
                Stats = new GameObjectStats();

                // A color schema exists only when the type defines at least one variant; otherwise
                // ColorSchema stays null.
                ColorSchema = (Type.ColorSchemaVariants != null && Type.ColorSchemaVariants.Length > 0) ? new ColorSchema(Type.ColorSchemaVariants) : null;

                // The world entity is created last, because the GameStationObject component wraps
                // this fully initialised object.
                SetupWorldEntity();
            }

            /// <summary>
            /// Конструктор для загрузи данных об объекте
            /// </summary>
            public StationObjectInfo(StationBlockInfo blockInfo, GameSpaceStationData.StationObjectData objectData)
            {
                // Saved data without a uid gets a new GUID, so every loaded object still has an
                // identifier.
                Uid = !string.IsNullOrEmpty(objectData.Uid) ? objectData.Uid : Guid.NewGuid().ToString();
                age = objectData.Age;
                State = objectData.State;
                Disabled = objectData.Disabled;
                Type = objectData.Object;
                // A saved priority of 0 or below falls back to the default of 3.
                Priority = objectData.Priority < 1 ? 3 : objectData.Priority;
                // An unknown type aborts loading, and the error names the object and block uids.
                if (Type == null)
                {
                    throw new Exception("object '" + Uid + "' is unknown type, in block: " + blockInfo.Uid);
                }
                Block = blockInfo;
                ViewPlaceKind = objectData.ViewPlaceKind;
                ViewPosition = objectData.ViewPosition;
                ViewHorizontalFlipped = objectData.ViewHorizontalFlipped;
                ViewVerticalFlipped = objectData.ViewVerticalFlipped;
                CustomPosition = objectData.CustomPosition;
                placeWhere = objectData.PlaceWhere;
                IsBroken = objectData.Broken;
                // The saved resource collection is adopted directly and then reconciled with the
                // type's current resource list.
                Resources = objectData.Resources;
                Resources.AutoFix = true;
                Resources.Fix();

                //to add new resources if object has been changed in GameDesigner
                foreach (var r in Type.Resources)
                {
                    if (!Resources.Has(r.Type))
                    {
                        Resources.Inc(r.Type, r.Value);
                    }
                }

                //to remove deleted resources if object has been changed in GameDesigner
                foreach (var r in Resources.GetTypes())
                {
                    if (!Type.Resources.Has(r))
                    {
                        Resources.Remove(r);
                    }
                }

                // The change handler is attached only after reconciliation, so the adds and
                // removes above do not bump Version.
                Resources.OnChange = TriggerResourceChange;
                // A null saved list is skipped; entries are copied into the concurrent sets.
                objectData.Tags?.ForEach(s => tags.Add(s));
                objectData.LockToMove?.ForEach(s => lockToMove.Add(s));
                objectData.LockToService?.ForEach(s => lockToService.Add(s));

                // Statistics are rebuilt from saved snapshots when present and start empty
                // otherwise.
                TodayStats = objectData.TodayStats != null ? new GameObjectStats(objectData.TodayStats) : new GameObjectStats();
                Stats = objectData.Stats != null ? new GameObjectStats(objectData.Stats) : new GameObjectStats();

                BuildTimePassed = objectData.BuildTimePassed;
                CustomBuildTime = objectData.CustomBuildTime;
                this._productionTimePassed = objectData.ProductionTimePassed;

                // Objects that have not finished building do not spawn visits; every later state
                // does.
                if (State == StationObjectInfoState.NEW || State == StationObjectInfoState.BUILDING)
                {
                    _spawnVisits = false;
                }
                else
                {
                    _spawnVisits = true;
                }

                ColorSchema = (Type.ColorSchemaVariants != null && Type.ColorSchemaVariants.Length > 0)
                    ? new ColorSchema(Type.ColorSchemaVariants)
                    : null;
                
                // Saved color choices are restored only when both a schema and a saved selection
                // exist.
                if (ColorSchema != null)
                {
                    if (objectData.ColorSchemaSelected != null)
                    {
                        ColorSchema.LoadSelectedVariants(objectData.ColorSchemaSelected);
                    }
                }

                // Passes the saved world entity as origin so the entity is recreated from it
                // instead of from scratch.
                SetupWorldEntity(objectData.WorldEntity);
            }
            #endregion
            #region ACTIONS

            /// <summary>
            /// Asks the world to create an entity from an optional origin (null for a new object)
            /// with a GameStationObject component that refers back to this object.
            /// </summary>
            private void SetupWorldEntity(GameWorldEntity origin = null)
            {
                WorldEntity = Deps.World.Get.CreateEntity(origin,
                    new GameStationObject(this)
                );
            }

            /// <summary>
            /// A duplicate name is ignored rather than overwritten; to replace a handler, call
            /// UnregisterAction first.
            /// </summary>
            public void RegisterAction(string action, Action<StationObjectInfo, object> onAction)
            {
                if (!HasAction(action))
                {
                    this.actions[action] = onAction;
                }
            }

            public void UnregisterAction(string action)
            {
                this.actions.Remove(action);
            }

            public bool HasAction(string action)
            {
                return actions.ContainsKey(action);
            }

            /// <summary>
            /// Returns true when a handler is registered under the name, even if that handler is
            /// null. Returns false when no handler exists, or when the handler throws; the
            /// exception is logged and not rethrown.
            /// </summary>
            public bool DoAction(string action, object argument = null)
            {
                try
                {
                    if (this.actions.TryGetValue(action, out var handler))
                    {
                        handler?.Invoke(this, argument);
                        return true;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Failed to do action (" + action + ", arg = " + argument + ") on object(" + Uid + "): " + e.Message);
                    Debug.LogException(e);
                }

                return false;
            }

            /// <summary>
            /// Returns <see langword="true" /> if this <see cref="StationObjectInfo" /> has tag <paramref name="tag" />
            /// </summary>
            /// <param name="tag">tag</param>
            public bool HasTag(string tag)
            {
                return tags.Contains(tag);
            }
            /// <summary>
            /// Returns <see langword="true" /> if this <see cref="StationObjectInfo" /> has tags <paramref name="tags" />
            /// </summary>
            /// <param name="tags">tags</param>
            public bool HasTags(params string[] tags)
            {
                // The params array shadows the tags field, and each name is checked against the
                // field through HasTag; an empty call returns true because All over no items is
                // true.
                return tags.All(HasTag);
            }

            public void AddTag(string tag)
            {
                tags.Add(tag);
            }

            public bool RemoveTag(string tag)
            {
                // Returns the result of TryRemove on the tag set.
                return tags.TryRemove(tag);
            }

            public void AddBreakdown(string name)
            {
                // Adding a breakdown takes effect on the next Tick, which then marks the object
                // broken.
                breakdowns.Add(name);
            }

            public bool HasBreakdown(string name)
            {
                return breakdowns.Contains(name);
            }

            public bool RemoveBreakdown(string name)
            {
                return breakdowns.TryRemove(name);
            }

            public void LockService(string tag)
            {
                lockToService.Add(tag);
            }

            public void LockMove(string tag)
            {
                lockToMove.Add(tag);
            }

            /// <summary>
            /// Removing a name that is not present is harmless; TryRemove's result is discarded.
            /// </summary>
            public void UnlockService(string tag)
            {
                lockToService.TryRemove(tag);
            }

            public void UnlockMove(string tag)
            {
                lockToMove.TryRemove(tag);
            }

            public bool IsGridValueFree()
            {
                return IsMoving;
            }
            
            #endregion

            /// <summary>
            /// Replacing an existing view with null throws. The reference is set at once, while
            /// time scale and place kind are applied to the view on the dispatcher.
            /// </summary>
            public void InjectView(MiniObjectView view)
            {
                if (View != null && view == null)
                {
                    throw new Exception("Invalid state");
                }

                View = view;
                Dispatcher.Invoke(() =>
                {
                    view.TimeScale = _timeScale;
                    view.PlaceKind = ViewPlaceKind;
                });
            }

            #region COMMON

            /// <summary>
            /// Any change to any resource bumps Version; the resource and the old and new values
            /// are not used.
            /// </summary>
            private void TriggerResourceChange(StoryResource resource, int newvalue, int oldvalue)
            {
                Version++;
            }

            /// <summary>
            /// Drops in-session and queued visits whose session is no longer activated, and owners
            /// that report IsFree, which frees slots under the spawn limits. It runs at every Tick,
            /// before AddSession and AddQueue, and after RemoveSession.
            /// </summary>
            private void CleanUp()
            {
                _sessionVisists.RemoveAll(visit => !visit.Session.Activated);
                _visitQueue.RemoveAll(visit =>
                {
                    if (!visit.Session.Activated)
                    {
                        return true;
                    }
                    
                    if (!visit.Session.Activated && visit.StationBlock != Block)
                    {
                        return true;
                    }
                    
                    if (!visit.Session.Activated && visit.CurrentTarget?.Object != this)
                    {
                        return true;
                    }

                    return false;
                });
                _owners.RemoveAll(visit => visit.IsFree);
            }

            /// <summary>
            /// Called once per game step; the state checks below return early, so later stages run
            /// only for built objects that are not mid-destruction.
            /// </summary>
            public void Tick(GameUniverse universe)
            {
                // Destroyed objects are frozen and do not even age.
                if (State == StationObjectInfoState.DESTROYED)
                {
                    return;
                }
                age++;
                if (Priority < 1)
                {
                    Priority = 1;
                }

                // Caches the view's centre as the world position, or null while no view is
                // attached.
                if (View != null)
                {
                    worldPosition = View.CenterPosition;
                }
                else
                {
                    worldPosition = null;
                }

                CleanUp();

                // The view's own tick runs on the dispatcher rather than on the caller's thread.
                if (View)
                {
                    Dispatcher.Invoke(View.Tick);
                }

                // A NEW object only ages and cleans up until StartBuild moves it to BUILDING.
                if (State == StationObjectInfoState.NEW)
                {
                    return;
                }

                // Each tick adds one unit of build progress, and completion also waits until no
                // visit is in session. For example, with BuildTime 10 and a worker still present
                // at tick 10, progress keeps rising and the build ends on the first later tick
                // with zero sessions; until then the method returns, so nothing is produced.
                if (State == StationObjectInfoState.BUILDING)
                {
                    BuildTimePassed += 1;
                    if (BuildTimePassed >= BuildTime && SessionVisits.Count == 0)
                    {
                        EndBuild();
                    }
                    else
                    {
                        return;
                    }
                }

                // The production counter advances once per tick while production is allowed and
                // resets after each cycle; with a production time of 5, Produce runs on the 5th,
                // 10th and 15th eligible ticks.
                if (IsCanProduceAtNow)
                {
                    _productionTimePassed++;
                    if (_productionTimePassed >= GetProductionTime())
                    {
                        Produce(universe);
                        _productionTimePassed = 0;
                    }
                }

                // Destruction reuses BuildTimePassed as progress and completes once it reaches
                // BuildTime; until then Tick returns, skipping breakage, spawning and behaviours.
                if (State == StationObjectInfoState.DESTROYING)
                {
                    BuildTimePassed += 1;
                    if (BuildTimePassed >= BuildTime)
                    {
                        AddTag("destructed");
                        // EndDestroy marks the object DESTROYED and disposes it, but the rest of
                        // this Tick still runs; with the view cleared, SpawnVisits returns at
                        // once.
                        EndDestroy();
                    }
                    else
                    {
                        return;
                    }
                }

                // Breakage is tracked only when the story defines a strength resource and this
                // object holds it. The object breaks when strength is at its minimum or any
                // breakdown exists, and is repaired only when both have cleared; each change bumps
                // Version and refreshes the view.
                StoryResource strengResource = universe.Story.ObjectStrengthResource;
                if (strengResource && Resources.Has(strengResource))
                {
                    bool emptyStreng = Resources.Get(strengResource).IsMinValue;
                    bool hasBreakdown = breakdowns.Count > 0;
                    switch (IsBroken)
                    {
                        case false:
                        {
                            if (emptyStreng || hasBreakdown)
                            {
                                IsBroken = true;
                                Version++;
                                if (View)
                                {
                                    Dispatcher.Invoke(View.Refresh);
                                }
                            }

                            break;
                        }
                        case true when !emptyStreng && !hasBreakdown:
                        {
                            IsBroken = false;
                            Version++;
                            if (View)
                            {
                                Dispatcher.Invoke(View.Refresh);
                            }

                            break;
                        }
                    }
                }

                // Owner spawning runs after the broken-state update, so an object that just broke
                // has its IsAbleToWorking check applied in this same tick.
                SpawnVisits();

                // Type behaviours run last on every tick that reaches this point, in the order the
                // type lists them.
                if (Type.Behaviours != null)
                {
                    foreach (AbstractStoryStationObjectBehaviour behaviour in Type.Behaviours)
                    {
                        behaviour.Tick(this);
                    }
                }
            }

            #endregion
            #region VIEW

            /// <summary>
            /// False while a co-worker is required. Otherwise true when the production effects
            /// would change either this object's or the protagonist's resources in the direction
            /// IsWillAntiProfitChange detects.
            /// </summary>
            public bool IsConsuming()
            {
                if (IsNeedCoWorkerAtNow)
                {
                    return false;
                }
                GameResources effects = GetProductionEffects();
                if (Resources.IsWillAntiProfitChange(effects))
                {
                    return true;
                }

                GameResources protagonistsEffects = protagonist.Get.Resources;
                if (protagonistsEffects.IsWillAntiProfitChange(effects))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Objects that spawn races count as producing while their owners are below
            /// SpawnVisitMaxCount, where a negative maximum means no cap. This check comes before
            /// the co-worker check, so such objects read as producing even when they lack a
            /// co-worker.
            /// </summary>
            public bool IsProducing()
            {
                if (Type.ProductionSpec.SpawnVisitRace is { Length: > 0 } && Type.ProductionSpec.SpawnVisitMaxCount is var maxCount && (maxCount < 0 || _owners.Count < maxCount))
                {
                    return true;
                }
                
                if (IsNeedCoWorkerAtNow)
                {
                    return false;
                }

                if (Type.ProductionSpec.ConsumingAlways)
                {
                    return true;
                }
                
                // Uses the real effects, while IsConsuming and the gate in Produce use the cached
                // GetProductionEffects.
                GameResources effects = GetProductionRealEffects();
                if (Resources.IsWillProfitChange(effects))
                {
                    return true;
                }

                GameResources protagonistsEffects = protagonist.Get.Resources;
                if (protagonistsEffects.IsWillProfitChange(effects))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Applies many minutes of build or destruction progress at once and finishes once
            /// BuildReadyFactor reaches 1; unlike Tick, it does not wait for sessions to end.
            /// </summary>
            public void BuildByTimeLeft(int timeLeftInMin)
            {
                Execution.RunSafe(() =>
                {
                    if (State == StationObjectInfoState.BUILDING || State == StationObjectInfoState.DESTROYING)
                    {
                        BuildTimePassed += timeLeftInMin;
                        if (BuildReadyFactor >= 1f)
                        {
                            switch (State)
                            {
                                case StationObjectInfoState.BUILDING:
                                    EndBuild();
                                    break;
                                case StationObjectInfoState.DESTROYING:
                                    EndDestroy();
                                    break;
                            }
                        }
                    }
                    
                });
            }

            /// <summary>
            /// Runs whole production cycles for the given minutes with integer division: 125
            /// minutes at a production time of 30 gives 4 cycles, the remaining 5 minutes are
            /// dropped, and _productionTimePassed is left unchanged. Views are not notified, and
            /// the loop stops early once production is no longer allowed.
            /// </summary>
            public void ProduceByTimeLeft(int timeLeftInMin)
            {
                Execution.RunSafe(() =>
                {
                    if (IsCanProduceAtNow)
                    {
                        int productionTime = GetProductionTime();
                        int count = timeLeftInMin / productionTime;
                        for (int i = 0; i < count; i++)
                        {
                            if (!IsCanProduceAtNow)
                            {
                                break;
                            }

                            Produce(Deps.Universe.Get, false);
                        }
                    }
                });
            }

            /// <summary>
            /// Shows the amounts on the view, then, when a protagonist exists, records them in both
            /// statistics against the protagonist's resources and credits the protagonist. Finally
            /// it records them again against this object's resources.
            /// </summary>
            public void Earn(GameResources resources)
            {
                if (View)
                {
                    Dispatcher.Invoke(
                        () =>
                        {
                            View.NotifyAll(resources);
                        });
                }

                protagonist.OnExists((GameProtagonist instance) =>
                {
                    TodayStats.Earn(resources, instance.Resources);
                    Stats.Earn(resources, instance.Resources);
                    instance.Earn(resources);
                });
                
                TodayStats.Earn(resources, Resources);
                Stats.Earn(resources, Resources);
            }

            /// <summary>
            /// A production cycle has two parts: spawning owner visits for the type's races, then
            /// applying resource effects to the object and the protagonist.
            /// </summary>
            private void Produce(GameUniverse universe, bool useView = true)
            {
                AlienRace[] races = Type.ProductionSpec.SpawnVisitRace;
                int spawnCount = Type.ProductionSpec.SpawnVisitCount;
                int maxCount = Type.ProductionSpec.SpawnVisitMaxCount;

                if (races is { Length: > 0 })
                {
                    // Makes up to spawnCount attempts, each asking Migration for visits of one
                    // random race from the list. A maximum of -1 or below means no cap; for
                    // example, with maximum 3, two owners and spawnCount 2, the first attempt adds
                    // owners and the second stops once the count reaches 3.
                    for (int i = 0; i < spawnCount; i++)
                    {
                        if (maxCount > -1)
                        {
                            if (_owners.Count >= maxCount)
                            {
                                break;
                            }
                        }
                        
                        StoryVisitQueueItem item = new(GameRandom.Default.OneOf(races), 1);
                        foreach (GamePersonaVisit visit in universe.Migration.NewVisits(item))
                        {
                            universe.Migration.StartAcceptedVisit(visit);
                            
                            // A sleep goal takes precedence over interaction. A visit with neither
                            // goal still becomes an owner, but without a session here.
                            if (visit.Nature.HasGoal(Goals.SLEEP))
                            {
                                GamePersonaTarget target = new(this, Goals.SLEEP, GoalNeed.ONE);
                                visit.StartSession(target, true);
                            }
                            else if (visit.Nature.HasGoal(Goals.INTERACT)) 
                            {
                                GamePersonaTarget target = new(this, Goals.INTERACT, GoalNeed.ONE);
                                visit.StartSession(target, true);
                            }
                            
                            _owners.Add(visit);
                        }
                    }
                }

                // Effects are applied only when the type always consumes, when they would profit
                // this object, or when they would change any protagonist resource.
                GameResources effects = GetProductionEffects();
                
                if (Type.ProductionSpec.ConsumingAlways || Resources.IsWillProfitChange(effects) || protagonist.Get.Resources.IsWillChange(effects))
                {
                    GameResources realEffects = GetProductionRealEffects();
                    // For an object without production needs, a cycle whose real effects contain
                    // any positive value is skipped entirely, including statistics and the Version
                    // bump.
                    if (!HasProductionNeeds())
                    {
                        if (realEffects.Any(it => it.Value > 0))
                            return;
                    }

                    // The real effects are applied to the object's own resources and recorded in
                    // both statistics.
                    Resources.Inc(realEffects, true, default, Resources);

                    TodayStats.Produce(realEffects, Resources);
                    Stats.Produce(realEffects, Resources);

                    // The protagonist receives the type's protagonist effects plus the part of the
                    // real effects whose types the protagonist holds, but only when the sum would
                    // change something.
                    GameResources protagonistEffects = GetProductionProtagonistEffects();
                    protagonistEffects.Inc(realEffects.WithOnlyTypes(universe.Protagonist.Resources));
                    if (universe.Protagonist.Resources.IsWillChange(protagonistEffects))
                    {
                        TodayStats.Earn(protagonistEffects);
                        Stats.Earn(protagonistEffects);
                        universe.Protagonist.Earn(protagonistEffects);
                    }

                    // The view shows the real effects plus a freshly computed set of protagonist
                    // effects.
                    Version++;
                    if (useView && View)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            View.NotifyAll(realEffects.Plus(GetProductionProtagonistEffects()));
                        });
                    }
                }
            }

            /// <summary>
            /// The checks run in order and the first failure denies access: zero capacity, abnormal
            /// state, moving (workers are exempt), a block or object the visit's nature ignores,
            /// and an object unable to work for visitors or for workers of race "Builder Drone".
            /// </summary>
            public bool IsAccessibleFor(GamePersonaVisit visit)
            {
                if (MaxCapacity == 0)
                {
                    return false;
                }
                if (!HasNormalState)
                {
                    return false;
                }
                if (IsMoving && !visit.IsWorker)
                {
                    return false;
                }

                if (visit.Nature.IsIgnoredBlockOrObject(Block?.Type, Type))
                {
                    return false;
                }

                if (visit.IsVisitor && !IsAbleToWorking)
                {
                    return false;
                }

                if (visit.IsWorker && visit.Race.Name == "Builder Drone" && !IsAbleToWorking)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Collects resource types whose value factor is below 0.001, skipping types marked
            /// Unnecessary, types this object produces and types it stores.
            /// </summary>
            public List<StoryResource> GetNeedResourcesForVisitAccessable()
            {
                List<StoryResource> resources = new List<StoryResource>();
                foreach (GameResource r in Resources)
                {
                    if (r.Type.Unnecessary)
                    {
                        continue; 
                    }
                    if (Resources.GetValueFactor(r) >= 0.001f)
                    {
                        continue;
                    }
                    if (IsProducerFor(r))
                    {
                        continue;
                    }
                    if (IsStorageFor(r.Type))
                    {
                        continue;
                    }
                    resources.Add(r.Type);
                }
                return resources;
            }

            /// <summary>
            /// Marks the object disposed, drops the view reference without disposing the view, and
            /// destroys the world entity if one exists.
            /// </summary>
            public void Dispose()
            {
                _disposed = true;
                View = null;
                _worldEntity?.Destroy();
            }

            /// <summary>
            /// Starts a session for the visit and also queues it. Returns false when the visit
            /// already has a session or when capacity is reached; for example, capacity 2 with two
            /// active sessions rejects a third visit.
            /// </summary>
            public bool AddSession(GamePersonaVisit visit)
            {
                CleanUp();
                if (!_sessionVisists.Contains(visit))
                {
                    if (_sessionVisists.Count >= MaxCapacity)
                    {
                        return false;
                    }
                    _sessionVisists.Add(visit);
                    if (!_visitQueue.Contains(visit))
                    {
                        _visitQueue.Add(visit);
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Returns true for a visit that is already queued. The capacity check counts the whole
            /// queue, which includes in-session visits.
            /// </summary>
            public bool AddQueue(GamePersonaVisit visit)
            {
                CleanUp();
                if (!_visitQueue.Contains(visit))
                {
                    if (_visitQueue.Count >= MaxCapacity)
                    {
                        return false;
                    }
                    _visitQueue.Add(visit);
                }
                return true;
            }

            /// <summary>
            /// The visit is removed from the queue before the session list, and CleanUp then prunes
            /// stale entries.
            /// </summary>
            public void RemoveSession(GamePersonaVisit visit)
            {
                _visitQueue.Remove(visit);
                _sessionVisists.Remove(visit);
                CleanUp();
            }

            public void RequireDestroy()
            {
                RequireDestroy(false);
            }

            /// <summary>
            /// A NEW object and every place kind other than OBJECT and FREE can be removed at once;
            /// OBJECT and FREE go through a timed destruction, matching the branches of
            /// RequireDestroy.
            /// </summary>
            public bool IsCanDestroyInstantly()
            {
                if (State == StationObjectInfoState.NEW)
                {
                    return true;
                }
                switch (ViewPlaceKind)
                {
                    case StoryStationObject.PlaceKindVariant.OBJECT or StoryStationObject.PlaceKindVariant.FREE:
                        return false;
                    default:
                        return true;
                }
            }
            
            /// <summary>
            /// Unless forced, it respects IsAbleToDestroy. Unbuilt objects are destroyed at once
            /// after their sessions end. OBJECT and FREE placements move to NEW_DESTROY with
            /// progress reset and sessions ended, waiting for StartDestroy to begin the timed
            /// DESTROYING phase; other placements are destroyed at once.
            /// </summary>
            public void RequireDestroy(bool force, bool withoutProfit = false)
            {
                if (!force && !IsAbleToDestroy)
                {
                    return;
                }

                if (State == StationObjectInfoState.NEW || State == StationObjectInfoState.BUILDING)
                {
                    // Iterates a snapshot, so the loop is unaffected if ending a session changes
                    // SessionVisits.
                    foreach (GamePersonaVisit egVisit in SessionVisits.ToArray())
                    {
                        egVisit.EndSession(true);
                    }
                    EndDestroy(withoutProfit);
                }
                else
                {
                    switch (ViewPlaceKind)
                    {
                        case StoryStationObject.PlaceKindVariant.OBJECT or StoryStationObject.PlaceKindVariant.FREE:
                            BuildTimePassed = 0;
                            State = StationObjectInfoState.NEW_DESTROY;
                            foreach (GamePersonaVisit egVisit in SessionVisits.ToArray())
                            {
                                egVisit.EndSession(true);
                            }
                            break;
                        default:
                            EndDestroy(withoutProfit);
                            break;
                    }
                }
            }

            /// <summary>
            /// OBJECT placements wait in NEW for StartBuild, while others start BUILDING at once. A
            /// build time below 1 calls EndBuild, which acts only in BUILDING, so a NEW object is
            /// still left waiting.
            /// </summary>
            public void RequireBuild()
            {
                BuildTimePassed = 0;
                State = ViewPlaceKind == StoryStationObject.PlaceKindVariant.OBJECT ? StationObjectInfoState.NEW : StationObjectInfoState.BUILDING;
                
                Deps.TriggerManager.OnExists((GameTriggerManager manager) =>
                {
                    manager.RequireBuildStationObject(this);
                });
                
                if (BuildTime < 1)
                {
                    EndBuild();
                }
            }

            /// <summary>
            /// Trigger managers are told before the state switches to BUILDING and progress resets.
            /// </summary>
            public void StartBuild()
            {
                Deps.TriggerManager.OnExists((GameTriggerManager manager) =>
                {
                    manager.StartBuildStationObject(this);
                });
                
                State = StationObjectInfoState.BUILDING;
                BuildTimePassed = 0;
                Version++;
            }

            public void CancelDestroy()
            {
                CancelDestroy(false);
            }
            
            /// <summary>
            /// Unless forced, it respects IsAbleToCancelDestroy; it returns the object to NORMAL
            /// with destruction progress reset.
            /// </summary>
            public void CancelDestroy(bool force)
            {
                if (!force && !IsAbleToCancelDestroy)
                {
                    return;
                }

                BuildTimePassed = 0;
                State = StationObjectInfoState.NORMAL;
                Version++;
            }

            /// <summary>
            /// Resets progress and enters DESTROYING, which Tick then advances one unit per step
            /// toward BuildTime.
            /// </summary>
            public void StartDestroy(bool force = false)
            {
                BuildTimePassed = 0;
                State = StationObjectInfoState.DESTROYING;
                Version++;
            }

            /// <summary>
            /// Постройка объекта завершилась
            /// </summary>
            public void EndBuild()
            {
                // Only a building object can finish, so repeated calls do nothing.
                if (State != StationObjectInfoState.BUILDING)
                    return;

                BuildTimePassed = BuildTime;
                State = StationObjectInfoState.NORMAL;

                // Fires a generic trigger and one keyed by the type's name, then tells the trigger
                // manager and posts a localized notification.
                GameUniverse.Triggers.Invoke("EndBuildObject", this);
                GameUniverse.Triggers.Invoke("EndBuildObject-" + Type.name, this);
                
                Deps.TriggerManager.OnExists((GameTriggerManager manager) =>
                {
                    manager.EndBuildStationObject(this);
                });

                GM.Notify(new GameNotification
                {
                    Message = Type.Title + " - " + ("station.object.notification.construction.done").T()
                });

                // Once no object in the block is still NEW or BUILDING, block-level triggers fire
                // the same way.
                if (Block != null)
                {
                    if (Block.Objects.All(info => info.State != StationObjectInfoState.BUILDING && info.State != StationObjectInfoState.NEW))
                    {
                        GameUniverse.Triggers.Invoke("EndBuildBlock", Block);
                        GameUniverse.Triggers.Invoke("EndBuildBlock-" + Block.Type.name, Block);
                    }
                }

                CustomBuildTime = null;
                Version++;
            }

            /// <summary>
            /// Needs an attached view and a working object. While the type's SpawnCount is negative
            /// or above the owner count, it clears the visit queue and accepts the type's spawn
            /// visits, starting each one's sleep session here and recording it as an owner.
            /// </summary>
            private void SpawnVisits()
            {
                if (!View)
                {
                    return;
                }

                if (!IsAbleToWorking)
                {
                    return;
                }

                if (Type.SpawnVisit)
                {
                    if (Type.SpawnCount < 0 || _owners.Count < Type.SpawnCount)
                    {
                        _visitQueue.Clear();
                        Deps.Universe.Get.Migration.StartAcceptedVisit(Type.SpawnVisit).ForEach(
                            (visit) =>
                            {
                                var target = new GamePersonaTarget(this, Goals.SLEEP, GoalNeed.ONE);
                                visit.StartSession(target, true);
                                _owners.Add(visit);
                            });
                    }
                }
            }

            /// <summary>
            /// Объект успешно попал в список удаления на корабле и инвентарь получил компенсацию за объект
            /// </summary>
            public void EndDestroy(bool withoutProfit = false)
            {
                // Already destroyed objects are left untouched, so this can be reached from Tick,
                // RequireDestroy and BuildByTimeLeft without double compensation.
                if (State == StationObjectInfoState.DESTROYED)
                    return;

                State = StationObjectInfoState.DESTROYED;
                BuildTimePassed = BuildTime;

                // The state is already DESTROYED when removal from the block fails and throws.
                if (!Block.RemoveObject(this))
                {
                    throw new Exception("Cannot remove object from block");
                }
                
                // Compensation is skipped when withoutProfit is set. Inventoriable types return
                // one unit to the inventory; other types pay the destroy profit to the
                // protagonist.
                if (!withoutProfit)
                {
                    if (Type.Inventoriable)
                    {
                        Deps.Inventory.OnExists((GameInventory inventory) =>
                        {
                            inventory.Add(Type, 1);
                        });
                    }
                    else
                    {
                        if (Dependency.TryGet(out GameProtagonist protagonist))
                        {
                            protagonist.Earn(GetDestroyProfit());
                        }
                    }
                }

                CustomBuildTime = null;
                Version++;
                // Disposal comes last, after the block removal and compensation have used the
                // object's data.
                Dispose();
            }

            /// <summary>
            /// Ends every session and clears each visit's target before flagging the move; a second
            /// call while already moving does nothing.
            /// </summary>
            public void StartMoving()
            {
                if (!_moving)
                {
                    foreach (GamePersonaVisit session in SessionVisits.ToArray())
                    {
                        session.EndSession(true);
                        session.SetTarget(null);
                    }

                    Version++;
                    _moving = true;
                }
            }

            /// <summary>
            /// Disposes the old view asynchronously on the dispatcher and drops the reference, so a
            /// new view must be injected through InjectView.
            /// </summary>
            public void EndMoving()
            {
                if (_moving)
                {
                    Version++;
                    _moving = false;
                    if (View)
                    {
                        Dispatcher.InvokeAsync(View.Dispose);
                        View = null;
                    }
                }
            }

            /// <summary>
            /// Relocates the object and ends any sessions started during the move before finishing
            /// it.
            /// </summary>
            public void EndMoving(StationBlockInfo newBlockInfo, Vector2Int viewPosition, StoryStationObject.PlaceKindVariant placeKind)
            {
                Block = newBlockInfo;
                ViewPosition = viewPosition;
                ViewPlaceKind = placeKind;

                foreach (GamePersonaVisit session in SessionVisits.ToArray())
                {
                    session.EndSession(true);
                }

                EndMoving();
            }

            /// <summary>
            /// Returns a new collection holding the type's protagonist effects, limited to the
            /// protagonist's resource types when a protagonist exists.
            /// </summary>
            public GameResources GetProductionProtagonistEffects()
            {
                GameResources effects = new GameResources();
                effects.Inc(Type.ProductionSpec.ProtagonistsResourceEffects);
                if (Dependency.TryGet(out GameProtagonist protagonist))
                {
                    effects.SetOnlyTypes(protagonist.Resources);
                }

                return effects;
            }

            /// <summary>
            /// Adds the protagonist effects into the caller's collection instead of allocating, and
            /// does nothing when no protagonist exists.
            /// </summary>
            public void ExtractProductionProtagonistEffects(GameResources outResources)
            {
                if (Dependency.TryGet(out GameProtagonist protagonist))
                {
                    outResources.Inc(Type.ProductionSpec.ProtagonistsResourceEffects, false, default, protagonist.Resources);
                }
            }

            /// <summary>
            /// Returns a shared read-only result that is cached while the type's WorkSpec is
            /// disabled; with WorkSpec enabled, a new collection is built on every call.
            /// </summary>
            [Obsolete("Use ExtractProductionEffects() instead for save GC")]
            public GameResources GetProductionEffects()
            {
                if (cacheProductionEffects != null && !Type.WorkSpec.Enabled)
                {
                    return cacheProductionEffects;
                }

                GameResources effects = new GameResources();

                ExtractProductionEffects(effects);
                effects.ReadOnly = true;
                return cacheProductionEffects = effects;
            }
            #endregion
        }
    }
}
