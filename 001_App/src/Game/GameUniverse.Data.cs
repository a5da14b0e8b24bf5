using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DB;
using App.DB.Data;
using App.DB.Support;
using App.Game.Flight;
using App.Game.Incident;
using App.Game.Inventory;
using App.Game.Notification;
using App.Game.Radar;
using App.Game.Rating;
using App.Game.Task;
using App.Game.Tech;
using App.Game.Trigger;
using App.Game.Violation;
using App.Game.Visit;
using App.Game.Work;
using App.Systems;
using App.View.Space;
using Common;
using Common.DI;
using Common.Ext;
using Common.View;
using JetBrains.Annotations;
using UnityEngine;

namespace App.Game
{
    /// <summary>
    /// The universe's launch, clock, modes, tech state and save data.
    /// </summary>
    public partial class GameUniverse
    {
        private List<StoryStationBlock> _allStationBlocks = new List<StoryStationBlock>();
        private List<StoryStationObject> _allStationObjects = new List<StoryStationObject>();
        private GameUniverseMode? _requestedMode;

        public GameUniverseMigration Migration => migration.Get;
        public GameUniverseMigrationFlow MigrationFlow => migrationFlow.Get;
        public GameTech Tech => tech.Get;
        public PersonaSpawner MainSpawner => Dependency.Get<PersonaSpawner>();

        public List<AlienRace> AllRaces => FindOpenedRaces();
        private List<StoryStationBlock> AllStationBlocks => _allStationBlocks;
        private List<StoryStationObject> AllStationObjects => _allStationObjects;

        #region Launch

        /// <summary>
        /// A new game: the clock starts at the story's initial date at the workday start hour, with
        /// the story's resources, station, techs, radar, inventory and the first day's mail. Fires
        /// "Launch".
        /// </summary>
        public void Launch(Story story)
        {
            if (story == null) throw new ArgumentNullException(nameof(story));

            Prepare(story, true);

            var initial = story.Initial;
            _startDate = _nowDate = new GameDate(initial.Day, initial.Month, initial.Year, story.WorkDayStartHour, 0);
            _mode = GameUniverseMode.FREE;

            if (initial.ProtagonistResources != null) Protagonist.Launch(this);
            RefreshTech();

            if (initial.StationGeneration != null && initial.StationGeneration.RootBlock)
            {
                SpaceStation.BuildNow(initial.StationGeneration);
            }

            initial.InventoryStationObjects?.Where(it => it).ForEach(it => Deps.Inventory.Get.Add(it, 1));
            Migration.LoadData(null);

            Execution.RunSafe(CreateCharacters);

            // Unlocked after the characters exist, so the techs' protagonist traits have a visit
            // to go to.
            initial.UnlockedTechs?.Where(it => it)
                .Select(spec => Tech?.FindTechBySpecName(spec.name))
                .Where(it => it != null)
                .ForEach(it => Execution.RunSafe(() => it.Unlock(false)));

            Execution.RunSafe(() => MigrationFlow.RefreshInterestCapacity());
            Execution.RunSafe(() => emailbox.Receive(StoryUniverse.EmailGenerators, this));
            Launched();
        }

        /// <summary>
        /// A saved game: the universe is built from the save's story and loaded. Fires "Launch".
        /// </summary>
        public void Launch(SaveUniverseData data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            LoadData(data);
            Launched();
        }

        private void Launched()
        {
            _launched = true;
            Deps.TriggerManager.OnExists(it => it.Launch(this));

            if (Dependency.TryGet(out SpaceStationView stationView))
            {
                stationView.Launch();
            }

            Triggers.Invoke("Launch", this);
        }

        /// <summary>
        /// Binds the story, this universe and its parts to the scene. A new game renews the parts;
        /// a load keeps the ones that exist (views are bound to them) and rebuilds the tech tree
        /// only for another root tech. The trigger manager is always kept: scene components
        /// register into it.
        /// </summary>
        private void Prepare(Story story, bool renew)
        {
            Bind(story);
            Bind(this);

            Part(() => new GameTriggerManager(), false);
            Part(() => new GameProtagonist(), renew);
            Part(() => new GameSpaceStation(), renew);
            Part(() => new GameUniverseMigration(), renew);
            Part(() => new GameUniverseMigrationFlow(), renew);
            Part(() => new GameRadar(), renew);
            Part(() => new GameInventory(), renew);
            Part(() => new GameInventoryShop(), renew);
            Part(() => new GameStoryteller(), renew);
            Part(() => new GameViolatorManager(), renew);
            Part(() => new GameEconomy(), renew);
            Part(() => new GameNotifications(), renew);
            Part(() => new GameTaskManager(), renew);

            if (!story.RootTech)
            {
                Scope.Scene.Unbind<GameTech>();
            }
            else if (renew || !tech.Try(out var root) || root.Spec != story.RootTech)
            {
                Bind(new GameTech(story.RootTech));
            }
        }

        private static T Bind<T>(T instance)
        {
            Scope.Scene.Bind<T>().FromInstance(instance);
            return instance;
        }

        /// <summary>
        /// The old part is released before the new one is made, so its unsubscribing cannot undo
        /// the new one's subscriptions.
        /// </summary>
        private static void Part<T>(Func<T> create, bool renew)
        {
            if (renew) Scope.Scene.Unbind<T>();
            if (!Dependency.TryGet(out T _)) Bind(create());
        }

        #endregion

        #region Clock

        /// <summary>
        /// One game minute. A date change waits while the next day is locked: the held minutes are
        /// counted, as are ticks that do not advance the date, and the date catches up with them at
        /// the next change it is free to make.
        /// </summary>
        private void Tick(bool isAfterWorkDayFinishHour, bool advanceDate)
        {
            if (advanceDate)
            {
                AdvanceMinute();
            }
            else
            {
                _nowDateAdditionalTicks++;
            }

            RunScheduledActions();

            // The tech under research gains a point every game hour.
            if (_nowDate.Minute == 0) Execution.RunSafe(() => _researchingTech?.AddResearchPoints(1));
            // Incidents may change the unlocked elements, so the tech state is refreshed hourly.
            if (_nowDate.Minute == 0) Execution.RunSafe(RefreshTech);

            Execution.RunSafe(() => SpaceStation.Tick(this));
            Execution.RunSafe(() => Migration.Tick());
            Execution.RunSafe(() => MigrationFlow.Tick());
            Execution.RunSafe(() => flightBoard.Tick());
            Deps.Storyteller.OnExists(it => Execution.RunSafe(it.Tick));
            Deps.TriggerManager.OnExists(it => Execution.RunSafe(() => it.Tick(this)));
            Deps.World.OnExists(it => Execution.RunSafe(it.Tick));
            Deps.World.OnExists(it => Execution.RunSafe(it.TickBackground));

            if (_mode == GameUniverseMode.HOME && _nowDate.Hour == Story.WorkDayStartHour && _nowDate.Minute == 0)
            {
                StartWorkday(0, true);
            }
            else if (isAfterWorkDayFinishHour && _mode != GameUniverseMode.HOME && !IsNextDayLocked)
            {
                Execution.RunSafe(() => ToMode(GameUniverseMode.HOME));
            }

            Triggers.Invoke("Tick", _nowDate);
        }

        private void AdvanceMinute()
        {
            var next = _nowDate.AddTime(0, 1 + _nowDateAdditionalTicks);
            var dayChanged = !next.EqualsByDate(_nowDate);

            if (dayChanged && IsNextDayLocked)
            {
                if (!_nextDayLocked) Debug.Log($"The next day is locked by {string.Join(", ", nextDayLocks)}");

                _nextDayLocked = true;
                _nowDateAdditionalTicks++;
                return;
            }

            _nowDate = next;
            _nowDateAdditionalTicks = 0;
            _nextDayLocked = false;

            if (dayChanged) ChangeDay(0);
        }

        private void RunScheduledActions()
        {
            // The list enumerates a copy, so actions may schedule new ones.
            foreach (var action in _scheduleDayActions)
            {
                Execution.RunSafe(() =>
                {
                    if (action.TryInvoke(_nowDate)) _scheduleDayActions.Remove(action);
                }, _ => _scheduleDayActions.Remove(action));
            }
        }

        /// <summary>
        /// Sleeps to the next workday start hour: today's if it is still ahead, else tomorrow's.
        /// Locks do not stop it, as it is the player's own way to end the day.
        /// </summary>
        public void NewDay(bool withTransition = true)
        {
            var next = new GameDate(_nowDate.Day, _nowDate.Month, _nowDate.Year, Story.WorkDayStartHour, 0);
            if (!_nowDate.IsBefore(next)) next = next.Add(0, 0, 1);

            var diffInMinutes = next.DiffInMinutes(_nowDate);
            var dayChanged = !next.EqualsByDate(_nowDate);

            Execution.RunSafe(() => flightBoard.Sleep(diffInMinutes));

            _nowDate = next;
            _nowDateAdditionalTicks = 0;
            _nextDayLocked = false;

            if (dayChanged) ChangeDay(diffInMinutes);

            RunScheduledActions();
            StartWorkday(diffInMinutes, withTransition);
        }

        /// <summary>
        /// The date change, once a day whether the night runs or is slept through: visitors end
        /// their day (salaries, stays, leaving) before the new day's stats begin.
        /// </summary>
        private void ChangeDay(int diffInMinutes)
        {
            Execution.RunSafe(() => Migration.Sleep(diffInMinutes));
            Execution.RunSafe(() => stats.NewDay(this));
            Execution.RunSafe(() => Migration.NextDay());
            Deps.Storyteller.OnExists(it => Execution.RunSafe(() => it.NewDay(diffInMinutes)));
            Execution.RunSafe(() => MigrationFlow.RefreshInterestCapacity());
            Execution.RunSafe(() => emailbox.Receive(StoryUniverse.EmailGenerators, this));

            Triggers.Invoke("NewDay", _nowDate);
        }

        private void StartWorkday(int diffInMinutes, bool withTransition)
        {
            Execution.RunSafe(() => StartNewWorkday(diffInMinutes));
            SpaceStation.Open();
            Deps.Storyteller.OnExists(it => Execution.RunSafe(() => it.TellForNewDay()));

            ToMode(new GameUniverseModeRequest
            {
                Mode = GameUniverseMode.FREE,
                WithoutTransition = !withTransition,
            });
        }

        #endregion

        #region Mode switching

        /// <summary>
        /// The switch happens in the middle of the camera's screen transition, or at once without
        /// one. HOME closes the station. A request for the mode already set or on its way is only
        /// finished, unless forced.
        /// </summary>
        public void ToMode(GameUniverseModeRequest request)
        {
            if (request.Mode == (_requestedMode ?? _mode) && !request.Force)
            {
                request.OnFinished?.Invoke();
                return;
            }

            _requestedMode = request.Mode;

            void Switch()
            {
                var oldMode = _mode;
                _mode = request.Mode;
                _requestedMode = null;

                if (_mode == GameUniverseMode.HOME) Execution.RunSafe(() => SpaceStation.Close());

                OnSwitchMode?.Invoke(_mode, oldMode);
                Triggers.Invoke("Mode", _mode);
            }

            if (Deps.Camera.Try(out var camera))
            {
                camera.Transit(Switch, request.OnFinished, request.WithoutTransition, request.HalfTransition);
            }
            else
            {
                Switch();
                request.OnFinished?.Invoke();
            }
        }

        #endregion

        #region Characters

        /// <summary>
        /// A live visit of the character is returned as is. Otherwise a new one starts, from the
        /// given persona or the one remembered for the character.
        /// </summary>
        [CanBeNull]
        public GamePersonaVisit GetOrCreateCharacterVisit(StoryCharacter character, PersonaResult personaResult = null)
        {
            if (character == null)
            {
                return null;
            }

            if (Migration.TryGetVisitByCharacter(character, out var visit) && !visit.Disposed)
            {
                return visit;
            }

            return StartCharacterVisit(character, character.Race, personaResult ?? FindCharacter(character));
        }

        /// <summary>
        /// The character's visit and remembered persona are dropped and a new visit of the given
        /// race takes its place.
        /// </summary>
        [CanBeNull]
        public GamePersonaVisit ReplaceCharacter(StoryCharacter character, AlienRace race)
        {
            if (character == null || race == null)
            {
                return null;
            }

            RemoveCharacter(character);
            Migration.UnregisterCharacter(character);

            return StartCharacterVisit(character, race, null);
        }

        private GamePersonaVisit StartCharacterVisit(StoryCharacter character, AlienRace race, PersonaResult personaResult)
        {
            // Script choice as for queued visits: the character's, then the species'.
            var expr = string.IsNullOrEmpty(character.VisitScript) ? race.Species?.VisitScript : character.VisitScript;
            var script = AbstractVisitScript.Create(expr) ?? ScriptableObject.CreateInstance<SimpleVisitScript>();
            var visit = new GamePersonaVisit(race, character, PersonaRequestInvalidLevel.NONE, script, personaResult?.Seed);
            script.InjectVisit(visit);

            Migration.StartVisitInUniverse(visit, personaResult);

            return visit;
        }

        #endregion

        #region Tech

        /// <summary>
        /// Rebuilds what the tech tree opens: techs, races, blocks, objects, elements (the manual
        /// ones, the techs' ones, then the running incidents' changes) and resources.
        /// </summary>
        public void RefreshTech()
        {
            var root = Tech;

            _techs.Clear();
            _unlockedTechs.Clear();
            root?.Each(it => _techs[it.Spec] = it);
            root?.Each(it =>
            {
                if (it.IsUnlocked) _unlockedTechs.Add(it);
            });
            root?.RefreshAllUnlockedRaces();
            root?.RefreshAllUnlockedDocuments();

            _researchingTech = root?.FindResearchingTech();
            _allStationBlocks = FindOpenedBlocks();
            _allStationObjects = root?.FindAllUnlockedObjects() ?? new List<StoryStationObject>();
            // A job opens with the first opened object it is done at.
            humanResources.SetUnlockedWorks(_allStationObjects.Where(it => it.WorkSpec.Enabled).Select(it => it.WorkSpec.Type).Distinct());
            _forbiddenRaces = FindForbiddenRaces();

            _unlockedElements.Clear();
            _manuallyUnlockedElements.ForEach(it => _unlockedElements.Add(it));
            _unlockedTechs.SelectMany(it => it.Spec.UnlockElements).Where(it => it).ForEach(it => _unlockedElements.Add(it));
            Deps.Storyteller.OnExists(it => it.ModifyUnlockedElements(_unlockedElements));

            RefreshResources();
        }

        /// <summary>
        /// A resource is unlocked when no station object serves it or an opened one does; the
        /// protagonist's own resources always are.
        /// </summary>
        private void RefreshResources()
        {
            _unlockedResources.Clear();
            Story?.Initial?.ProtagonistResources?.GetTypes().ForEach(it => _unlockedResources.Add(it));

            var storyUniverse = Deps.StoryUniverse.GetOrDefault;
            if (storyUniverse == null) return;

            var objects = storyUniverse.StationObjects?.Where(it => it && it.Resources != null).ToList()
                          ?? new List<StoryStationObject>();

            foreach (var resource in storyUniverse.Resources ?? Array.Empty<StoryResource>())
            {
                if (!resource) continue;

                var servedBy = objects.Where(it => it.Resources.Has(resource)).ToList();
                if (servedBy.Count == 0 || servedBy.Any(_allStationObjects.Contains))
                {
                    _unlockedResources.Add(resource);
                }
            }
        }

        #endregion

        #region ILoadableData

        /// <summary>
        /// Finished visits are left out: they end with the day.
        /// </summary>
        public SaveUniverseData ToData()
        {
            return new SaveUniverseData
            {
                Story = Story,
                Mode = _mode,
                TimeScaleIndex = _timeScaleIndex,
                Zoom = Deps.CameraZoomWorldSpace.Apply(it => it.ZoomIndex, 0),
                CameraPosition = Deps.CameraMovement.Apply(it => it.CameraPosition, Vector2.zero),
                StartDate = _startDate,
                NowDate = _nowDate,
                Techs = _techs.Values.Select(it => it.ToData()).ToList(),
                Protagonist = Protagonist.ToData(),
                Data = new Dictionary<string, object>(_data),
                DataUpdatedAt = new Dictionary<string, GameDate>(_dataUpdatedAt),
                Visits = Migration.Visits.Where(it => it.State != GamePersonaVisitState.DONE).Select(it => it.ToData()).ToList(),
                Radar = Deps.Radar.GetOrDefault?.ToData(),
                SpaceStation = SpaceStation.ToData(),
                Migration = Migration.ToData(),
                HumanResources = humanResources.ToData(),
                ManuallyUnlockedElements = _manuallyUnlockedElements.ToList(),
                Tasks = Deps.TaskManager.GetOrDefault?.ToData(),
                Emailbox = emailbox.ToData(),
                FlightBoard = flightBoard.ToData(),
                Rating = rating.ToData(),
                Stats = stats.ToData(),
                Inventory = Deps.Inventory.GetOrDefault?.ToData(),
                InventoryShop = Deps.InventoryShop.GetOrDefault?.ToData(),
                Storyteller = Deps.Storyteller.GetOrDefault?.ToData(),
                ViolatorManager = Deps.ViolatorManager.GetOrDefault?.ToData(),
                BrokenElements = brokenElements.ToArray(),
                Economy = Deps.Economy.GetOrDefault?.ToData(),
                Notifications = Dependency.GetOrDefault<GameNotifications>()?.ToData(),
                NextDayLocks = nextDayLocks.ToArray(),
            };
        }

        /// <summary>
        /// Replaces this universe's state with the saved one, part by part: the station before the
        /// visits that stand in it, the visits before the migration stats and the contracts that
        /// refer to them. Does not fire "Launch".
        /// </summary>
        public void LoadData(SaveUniverseData data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (data.Story == null) throw new ArgumentException("The save has no story", nameof(data));

            if (migration.Try(out var oldMigration))
            {
                oldMigration.Visits.ToList().ForEach(it => it.Dispose());
                oldMigration.CleanUpVisits();
            }

            Prepare(data.Story, false);

            _characters.Clear();
            _namedPersonas.Clear();
            _assistantsVisit = null;
            _scheduleDayActions.Clear();

            _startDate = data.StartDate;
            _nowDate = data.NowDate;
            _nowDateAdditionalTicks = 0;
            _nextDayLocked = false;
            _mode = data.Mode;
            _requestedMode = null;
            _timeScaleIndex = Mathf.Clamp(data.TimeScaleIndex, 0, TIME_SCALES.Length - 1);
            _timeScale = TIME_SCALES[_timeScaleIndex];

            _data.Clear();
            data.Data?.ForEach(it => _data[it.Key] = it.Value);
            _dataUpdatedAt.Clear();
            data.DataUpdatedAt?.ForEach(it => _dataUpdatedAt[it.Key] = it.Value);

            _manuallyUnlockedElements.Clear();
            data.ManuallyUnlockedElements?.Where(it => it).ForEach(it => _manuallyUnlockedElements.Add(it));
            brokenElements.Clear();
            data.BrokenElements?.ForEach(it => brokenElements.Add(it));
            nextDayLocks.Clear();
            data.NextDayLocks?.ForEach(it => nextDayLocks.Add(it));

            var techs = Tech?.GetAll();
            data.Techs?.Where(it => it.Spec && techs != null && techs.ContainsKey(it.Spec))
                .ForEach(it => techs[it.Spec].LoadData(it));
            RefreshTech();

            if (data.Protagonist != null) Protagonist.LoadData(data.Protagonist);
            if (data.SpaceStation != null) SpaceStation.LoadData(data.SpaceStation);
            SpaceStation.TimeScale = _timeScale;

            emailbox = new GameEmailbox(data.Emailbox);
            flightBoard = new GameFlightBoard(data.FlightBoard);
            rating = data.Rating != null ? new GameRating(data.Rating) : new GameRating();
            stats = new GameStats(data.Stats);

            data.Visits?.ForEach(it => Execution.RunSafe(() => LoadVisit(it)));
            // The objects take back their owners (a dock's drone, a post's officer) now that the
            // visits exist; an object without them spawns new ones.
            data.SpaceStation?.Blocks.SelectMany(it => it.Objects)
                .ForEach(it => { if (SpaceStation.TryGetObjectByUid(it.Uid, out var objectInfo)) objectInfo.PostLoadData(it); });
            Migration.LoadData(data.Migration);
            humanResources = new GameWorkHumanResources();
            humanResources.LoadData(data.HumanResources);

            Deps.Radar.OnExists(it => it.LoadData(data.Radar));
            Deps.TaskManager.OnExists(it => it.LoadData(data.Tasks));
            Deps.Inventory.OnExists(it => it.LoadData(data.Inventory));
            Deps.InventoryShop.OnExists(it => it.LoadData(data.InventoryShop));
            Deps.Storyteller.OnExists(it => it.LoadData(data.Storyteller));
            Deps.ViolatorManager.OnExists(it => it.LoadData(data.ViolatorManager));
            Deps.Economy.OnExists(it => it.LoadData(data.Economy));
            Dependency.GetOrDefault<GameNotifications>()?.LoadData(data.Notifications);

            // Again, now that the loaded incidents can change the unlocked elements.
            RefreshTech();

            Deps.CameraZoomWorldSpace.OnExists(it => it.ZoomTo(data.Zoom, null, false));
            Deps.CameraMovement.OnExists(it => it.CameraPosition = data.CameraPosition);

            Execution.RunSafe(() => MigrationFlow.RefreshInterestCapacity());

            // The station view of a launched universe follows this station: the replaced blocks'
            // views go (as SpaceStationView.Clear, whose null model their observables can't read)
            // and the loaded station is drawn.
            if (_launched && Dependency.TryGet(out SpaceStationView stationView))
            {
                stationView.GetComponentsInChildren<SpaceStationBlockView>().ForEach(it => UnityEngine.Object.DestroyImmediate(it.gameObject));
                stationView.Render();
            }
        }

        /// <summary>
        /// The persona is spawned again from the saved seed and parameters before the visit takes
        /// back its saved state.
        /// </summary>
        private void LoadVisit(GamePersonaVisitData data)
        {
            var visit = new GamePersonaVisit(data);
            var spawner = MainSpawner;
            var persona = spawner.Create(spawner.transform, false, visit.Race, visit.Character,
                data.Customization?.ResultParams, data.Seed);

            persona.Visit = visit;
            visit.ToUnknown(persona);
            visit.Resources.Clear();
            if (data.Resources != null) visit.Resources.Inc(data.Resources, false);

            Migration.RegisterVisit(visit);
            if (visit.Character) AddCharacter(visit);
            AddSavedPersona(visit);

            visit.LoadData(data);
        }

        #endregion
    }
}
