/*
 * Holds the running game world's shared state: the in-game clock and its speed, a timestamped
 * key-value store, the characters present, and which story elements are unlocked or broken. Update
 * turns real frame time, scaled by the chosen speed, into whole in-game minutes. It calls Tick
 * once per minute and then lets Migration cycle. Speed changes go through TimeScaleIndex and
 * TimeScale, which also push the value to the space station and fire the "Speed" trigger. Pause
 * requests from several callers are stacked, so the earlier speed is only restored when the last
 * one releases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Tech;
using App.DataTypes.Work;
using App.DB;
using App.DB.Data;
using App.DB.Support;
using App.Game;
using App.Game.Flight;
using App.Game.Incident;
using App.Game.Inventory;
using App.Game.Radar;
using App.Game.Rating;
using App.Game.Support;
using App.Game.Task;
using App.Game.Tech;
using App.Game.Trigger;
using App.Game.Work;
using Common;
using Common.DI;
using Common.Log;
using Common.Types;
using Common.Unity;
using Common.Unity.Ext;
using Game;
using Game.Support;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using Object = System.Object;
// ReSharper disable UnusedMember.Global

namespace App.Game
{
    public partial class GameUniverse : ILoadableData<SaveUniverseData>
    {
        /// <summary>
        /// Static, so it is shared by every instance; ReloadDomain clears it at play start.
        /// </summary>
        public static Action<GameUniverseMode, GameUniverseMode> OnSwitchMode;
        
        /// <summary>
        /// Free-form values set by game logic, keyed by name. _dataUpdatedAt keeps, under the same
        /// keys, the in-game date each value was last written, so both maps must be changed
        /// together as SetValue does.
        /// </summary>
        private readonly IDictionary<string, Object> _data =
            new System.Collections.Concurrent.ConcurrentDictionary<string, Object>();

        private readonly IDictionary<string, GameDate> _dataUpdatedAt =
            new System.Collections.Concurrent.ConcurrentDictionary<string, GameDate>();
        
        private GameUniverseMode _mode = GameUniverseMode.FREE;

        private GameDate _startDate;
        private GameDate _nowDate;
        private int _nowDateAdditionalTicks;
        private ISet<AlienRace> _forbiddenRaces;

        private readonly IDictionary<StoryCharacter, PersonaResult> _characters =
            new Dictionary<StoryCharacter, PersonaResult>();

        private readonly IDictionary<string, PersonaResult> _namedPersonas =
            new Dictionary<string, PersonaResult>();

        private GameStats stats = new GameStats();
        private GameEmailbox emailbox = new GameEmailbox();
        private GameFlightBoard flightBoard = new GameFlightBoard();
        private GameRating rating = new GameRating();
        private GameWorkHumanResources humanResources = new GameWorkHumanResources();

        private float _timeScale = 1f;
        private int _timeScaleIndex = 1;
        /// <summary>
        /// Index 0 means paused and index 1 normal speed. TimeScaleIndex picks from this table, so
        /// the index must stay between 0 and 3.
        /// </summary>
        private static readonly float[] TIME_SCALES = {0f, 1f, 2.25f, 6f};
        
        /// <summary>
        /// Real seconds, already multiplied by the time scale, that have built up since the last
        /// whole in-game minute was ticked.
        /// </summary>
        private float _timeLeft;
        private bool _launched;
        private int _timeScalePrevIndex;
        /// <summary>
        /// Names are stored lower-cased, so a lock taken as "Intro" is also released by "intro".
        /// The next day counts as locked while any name remains.
        /// </summary>
        private readonly ConcurrentHashSet<string> nextDayLocks = new ConcurrentHashSet<string>();
        private bool _nextDayLocked;

        private readonly ConcurrentList<GameScheduleAction> _scheduleDayActions = new ConcurrentList<GameScheduleAction>();
            
        private readonly List<GameTech> _unlockedTechs = new List<GameTech>(200);
        private readonly IDictionary<TechSpec, GameTech> _techs = new System.Collections.Concurrent.ConcurrentDictionary<TechSpec, GameTech>();
        private GamePersonaVisit _assistantsVisit;
        private readonly ConcurrentHashSet<StoryResource> _unlockedResources = new ConcurrentHashSet<StoryResource>();
        private readonly ConcurrentHashSet<StoryElement> _unlockedElements = new ConcurrentHashSet<StoryElement>();
        private readonly ConcurrentHashSet<StoryElement> _manuallyUnlockedElements = new ConcurrentHashSet<StoryElement>();
        private readonly ConcurrentHashSet<string> brokenElements = new ConcurrentHashSet<string>();
        private GameTech _researchingTech;
        
        private readonly Inject<GameUniverseMigration> migration;
        private readonly Inject<GameUniverseMigrationFlow> migrationFlow;
        private readonly InjectHolder<GameProtagonist> protagonist = Deps.Protagonist;
        private readonly Inject<GameTech> tech;
        private readonly InjectHolder<GameSpaceStation> spaceStation = Deps.SpaceStation;
        private readonly InjectHolder<Story> story = Deps.Story;
        private readonly Inject<Common.Log.Logger> logger;
        private readonly Inject<GameTaskManager> tasks;

        /// <summary>
        /// One trigger table shared by all code; ReloadDomain replaces it with a fresh one at play
        /// start.
        /// </summary>
        public static Triggers Triggers { get; private set; } = new Triggers();

        public static GameUniverse Find()
        {
            return Deps.Universe.Get;
        }

        public GameDate Now => _nowDate;

        public void AddTimeForNow(int hour, int minute = 0)
        {
            // Moves the clock only; unlike AddDaysForNow it doesn't refresh the migration flow's
            // interest capacity.
            _nowDate = _nowDate.AddTime(hour, minute);
        }
        
        public void AddDaysForNow(int days)
        {
            _nowDate = _nowDate.Add(0, 0, days);
            // After a day jump the migration flow recomputes its interest capacity for the new
            // date.
            MigrationFlow.RefreshInterestCapacity();
        }

        /// <summary>
        /// Before the workday start hour this is today; otherwise it is tomorrow.
        /// </summary>
        public GameDate NextWorkDayDate =>
            new GameDate(Now.Day, Now.Month, Now.Year, Story.WorkDayStartHour, 0)
                .Add(day: Now.Hour < Story.WorkDayStartHour ? 0 : 1);

        /// <summary>
        /// True before the workday starts, in the last two hours before the finish hour, or
        /// whenever the station is closed. With a finish hour of 20 this holds from 19:00 on,
        /// because the check is hour &gt; 18.
        /// </summary>
        public bool IsNeedToSleep
        {
            get
            {
                if (Now.Hour < Story.WorkDayStartHour) return true;
                if (Now.Hour > (Story.WorkDayFinishHour - 2)) return true;
                return SpaceStation.IsClosed;
            }
        }

        /// <summary>
        /// Today's date at the story's finish hour, with minutes set to zero.
        /// </summary>
        public GameDate FinishedAt =>
            new GameDate(_nowDate.Day, _nowDate.Month, _nowDate.Year, Story.WorkDayFinishHour, 0);

        public int DayLeft => _nowDate.Diff(_startDate);

        public Story Story => story.Get;
        public StoryUniverse StoryUniverse => Deps.StoryUniverse.Get;
        public GameProtagonist Protagonist => protagonist.Get;
        public GameStats Stats => stats;
        public bool IsLaunched => _launched;
        public GameTech ResearchingTech => _researchingTech;
        public List<GameTech> UnlockedTechs => _unlockedTechs;
        public ConcurrentHashSet<StoryResource> UnlockedResources => _unlockedResources;

        /// <summary>
        /// Runs when Unity registers subsystems at play start, clearing the static event and
        /// trigger table so handlers from a previous play session don't carry over.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ReloadDomain()
        {
            OnSwitchMode = null;
            Triggers = new Triggers();
        }

        public void LockNextDayBy(string who)
        {
            if (who == null) throw new ArgumentNullException(nameof(who));

            // Lower-casing here and in UnlockNextDayBy makes lock names case-insensitive.
            this.nextDayLocks.Add(who.ToLower());
        }

        public void UnlockNextDayBy(string who)
        {
            if (who == null) throw new ArgumentNullException(nameof(who));

            this.nextDayLocks.TryRemove(who.ToLower());
        }

        public bool IsNextDayLocked => this.nextDayLocks.Count > 0;

        public float TimeScale
        {
            set
            {
                // While any caller holds a time scale lock, speed writes are dropped without
                // notice, including those made through TimeScaleIndex, Pause and Unpause.
                if (IsTimeScaleLocked()) return;

                _timeScale = value;

                // The station gets the same scale only when it exists, tested through the holder's
                // bool conversion.
                if (spaceStation)
                {
                    spaceStation.Get.TimeScale = value;
                }

                Triggers.Invoke("Speed", value);
            }
            get => _timeScale;
        }

        public int TimeScaleIndex
        {
            get => _timeScaleIndex;
            set
            {
                if (IsTimeScaleLocked()) return;
                // The old index is remembered so Unpause can return to the speed used before
                // pausing.
                _timeScalePrevIndex = _timeScaleIndex;
                _timeScaleIndex = value;
                // Values outside 0 to 3 make the array lookup throw.
                TimeScale = TIME_SCALES[value];
            }
        }

        public GameSpaceStation SpaceStation => spaceStation.Get;
        
        public List<AlienRace> VisitRaces => AllRaces.FindAll(race => race.Species.Data.IsVisitor);

        private ConcurrentHashSet<StoryElement> Elements => _unlockedElements;

        /// <summary>
        /// When no forbidden set has been assigned, a new empty set is returned on each call, so
        /// additions made to it are not kept.
        /// </summary>
        public ISet<AlienRace> ForbiddenRaces => _forbiddenRaces ?? new HashSet<AlienRace>();

        /// <summary>
        /// Paused status comes from the index, not the scale. A custom slow scale set during
        /// PauseAndUnpauseAction therefore still counts as paused.
        /// </summary>
        public bool IsPaused => _timeScaleIndex == 0;

        public GameUniverseMode Mode => _mode;

        /// <summary>
        /// Real seconds per in-game minute. With RealSecondsInHour of 60, a minute lasts one real
        /// second at normal speed.
        /// </summary>
        float secondsInMinute => this.story.Get.RealSecondsInHour / 60f;

        public GameEmailbox Emailbox => emailbox;

        public GameFlightBoard FlightBoard => flightBoard;

        public GameRating Rating => rating;
        
        public GameWorkHumanResources HumanResources => humanResources;

        public bool TickFrozen { get; set; }

        /// <summary>
        /// Lets callers test an instance with if (universe); the result is true whenever the
        /// reference is not null.
        /// </summary>
        public static implicit operator bool(GameUniverse obj)
        {
            return obj != null;
        }

        public void SetValue(string name, Object value)
        {
            // A null value deletes both the entry and its timestamp, so HasValue then reports
            // false.
            if (value == null)
            {
                this._data.Remove(name);
                this._dataUpdatedAt.Remove(name);
                return;
            }

            this._data[name] = value;
            this._dataUpdatedAt[name] = this.Now;
        }

        public bool HasValue(string name)
        {
            return this._data.ContainsKey(name);
        }

        public GameDate? GetValueUpdatedAt(string name)
        {
            // The default for a nullable GameDate is null, which callers read as never set.
            if (this._dataUpdatedAt.TryGetValue(name, out GameDate date)) return date;

            return default;
        }

        /// <summary>
        /// Returns false for a key that was never written. Otherwise it is true once at least the
        /// given number of days have passed since the last write.
        /// </summary>
        public bool IsValueUpdatedAtAfterDays(string name, int days)
        {
            var date = this.GetValueUpdatedAt(name);
            if (!date.HasValue)
            {
                return false;
            }

            return Now.Diff(date.Value) >= days;
        }

        public bool IsValueUpdatedAtAfterMinutes(string name, int minutes)
        {
            var date = this.GetValueUpdatedAt(name);
            if (!date.HasValue)
            {
                return false;
            }

            return Now.DiffInMinutes(date.Value) >= minutes;
        }

        public T GetValue<T>(string name, T def = default)
        {
            // A missing key and a value of another type both give def, so a stored int read as
            // string returns the default.
            return this._data.TryGetValue(name, out object data)
                ? data is T data1 ? data1 : def
                : def;
        }
        
        /// <summary>
        /// Names of callers that currently block speed changes; any single entry freezes the time
        /// scale.
        /// </summary>
        private readonly ISet<string> timeScaleLocks = new HashSet<string>();
        /// <summary>
        /// Holds who is pausing now. pausedByInfo keeps, per pauser, the speed in force when it
        /// paused and a version number giving the order of pauses.
        /// </summary>
        private readonly ISet<string> pausedBy = new HashSet<string>();
        
        private readonly List<PausedInfo> pausedByInfo = new List<PausedInfo>();
        
        // ReSharper disable once MemberHidesStaticFromOuterClass
        private struct PausedInfo
        {
            public ulong version;
            public string who;
            public float timeScale;
            public int timeScaleIndex;
        }
        
        public bool IsTimeScaleLocked()
        {
            return this.timeScaleLocks.Count > 0;
        }

        public void LockTimeScale(string who)
        {
            this.timeScaleLocks.Add(who);
        }

        public void UnlockTimeScale(string who)
        {
            this.timeScaleLocks.Remove(who);
        }
        
        /// <summary>
        /// Newest pause by version, or null when nobody is pausing.
        /// </summary>
        private PausedInfo? FindLastVersionPausedInfo()
        {
            return pausedByInfo.Count == 0
                ? default(PausedInfo?)
                : pausedByInfo.OrderByDescending(it => it.version).FirstOrDefault();
        }
        
        /// <summary>
        /// Speed index saved by the newest pause, or the current index when no pause is held.
        /// </summary>
        public int FindLastVersionPausedTimeScaleIndex()
        {
            return FindLastVersionPausedInfo()?.timeScaleIndex ?? TimeScaleIndex;
        }
        
        public float FindLastVersionPausedTimeScale()
        {
            return FindLastVersionPausedInfo()?.timeScale ?? TimeScale;
        }
        
        /// <summary>
        /// Oldest pause still held. Its saved speed is the one that was running before the whole
        /// stack of pauses began.
        /// </summary>
        private PausedInfo? FindFirstVersionPausedInfo()
        {
            return pausedByInfo.Count == 0
                ? default(PausedInfo?)
                : pausedByInfo.OrderBy(it => it.version).FirstOrDefault();
        }

        /// <summary>
        /// Pauses for the named caller and returns the action that releases that pause. The speed
        /// to restore comes from the oldest still-held pause, or from the current scale if none is
        /// held, so nested pauses all restore the first speed. Example: at scale 2.25, caller A
        /// pauses and then B does. B's own info saves 0, but both actions capture 2.25.
        /// </summary>
        public Action PauseAndUnpauseAction(string who, float customPauseTimeScale = 0f)
        {
            var pausedTimeScale = FindFirstVersionPausedInfo()?.timeScale ?? _timeScale;
            
            this.PauseBy(who);

            // A custom value above 0.01 replaces the paused speed with a slow-motion scale. The
            // index stays 0, so IsPaused remains true.
            if (customPauseTimeScale > 0.01f)
            {
                TimeScale = customPauseTimeScale;
            }
            
            return () =>
            {
                // Release removes this caller's entries; running the action a second time finds
                // nothing to remove.
                if (this.pausedBy.Contains(who))
                {
                    this.pausedBy.Remove(who);
                    this.pausedByInfo.RemoveAll(it => it.who == who);
                }

                // If the clock is in slow motion between 0.01 and 1 and this pause didn't set that
                // speed itself, the slow speed is left alone.
                if ((TimeScale > 0.01f && TimeScale < 1f) && customPauseTimeScale <= 0.01f)
                {
                    // do not return to normal speed
                    return;
                }
                
                // Other callers are still pausing, so the speed stays as it is until the last
                // release.
                if (this.pausedBy.Count != 0) return;

                // Unpause first restores the index, then the captured scale is written directly. A
                // captured scale of 0 skips Unpause and leaves the clock paused.
                if (pausedTimeScale > 0.01f) Unpause();
                TimeScale = pausedTimeScale;
            };
        }
        
        /// <summary>
        /// Returns false and records nothing when the caller is already pausing.
        /// </summary>
        private bool PauseBy(string who)
        {
            if (this.pausedBy.Add(who))
            {
                // The first pause gets version 0, and later ones get one more than the highest
                // held, so with versions 0 and 1 held the next is 2. The saved scale and index are
                // those in force just before this pause.
                pausedByInfo.Add(new PausedInfo
                {
                    version = (ulong)((FindLastVersionPausedInfo()?.version + 1) ?? 0),
                    who = who,
                    timeScale = this._timeScale, 
                    timeScaleIndex = this.TimeScaleIndex
                });

                // Pause(false) forces the paused state instead of toggling it.
                this.Pause(false);
                return true;
            }

            return false;
        }

        /// <summary>
        /// In toggle mode an already paused clock is unpaused; otherwise the clock is set to index
        /// 0. Returns true when the state changed and false when it was already paused without
        /// toggle.
        /// </summary>
        public bool Pause(bool toggle = true)
        {
            EditorDebug.Log($"Pause (toggle={toggle})");
            if (this.IsPaused && toggle)
            {
                Unpause();
                return true;
            }

            if (this.TimeScaleIndex != 0)
            {
                TimeScaleIndex = 0;
                return true;
            }

            // Setting 0 again also stores 0 as the previous index, unless the scale is locked, so
            // a later Unpause resumes at index 1.
            this.TimeScaleIndex = 0;
            return false;
        }

        public void Unpause()
        {
            if (!this.IsPaused) return;
            EditorDebug.Log($"Unpause");
            // A previous index of 0 would leave the clock paused, so normal speed, index 1, is
            // used instead.
            this.TimeScaleIndex = _timeScalePrevIndex == 0 ? 1 : _timeScalePrevIndex;
        }
        
        public void SetMaxSpeed()
        {
            // With four entries this is index 3, scale 6.
            TimeScaleIndex = TIME_SCALES.Length - 1;
        }
        
        public void SetMinSpeed()
        {
            TimeScaleIndex = 1;
        }
        
        public void SetAvgSpeed()
        {
            // With four entries this is index 2, scale 2.25.
            TimeScaleIndex = TIME_SCALES.Length / 2;
        }

        /// <summary>
        /// Drops the character's stored persona and clears the assistant reference when this is the
        /// assistant's visit. It then disposes the visit.
        /// </summary>
        public void RemoveCharacter(GamePersonaVisit visit)
        {
            var character = visit.Character;
            
            this._characters.Remove(character);

            if (visit.Character && visit.Character.name == "Assistent")
            {
                this._assistantsVisit = null;
            }

            visit.Dispose();
        }
        
        public void RemoveCharacter(StoryCharacter character)
        {
            // Characters with a live migration visit go through the full visit removal; otherwise
            // only the stored persona is dropped.
            if (Migration.TryGetVisitByCharacter(character, out var visit))
            {
                RemoveCharacter(visit);
            }
            else
            {
                this._characters.Remove(character);
            }
        }

        /// <summary>
        /// Keeps the visit's persona under its code so TryFindSavedPersona can return it for
        /// another visit with the same code. Visits without a code are skipped, and a repeated code
        /// overwrites the earlier entry.
        /// </summary>
        public void AddSavedPersona(GamePersonaVisit visit)
        {
            if (!String.IsNullOrEmpty(visit.Code))
            {
                var character = visit.Result;
                this._namedPersonas[visit.Code] = character;
            }
        }

        public bool TryFindSavedPersona(GamePersonaVisit visit, out PersonaResult personaResult)
        {
            if (!String.IsNullOrEmpty(visit.Code) && this._namedPersonas.TryGetValue(visit.Code, out personaResult))
            {
                return true;
            }

            personaResult = null;
            
            return false;
        }

        /// <summary>
        /// Records the persona for the character and wires up the protagonist or assistant by their
        /// fixed names. It then fires a general "NewCharacter" trigger and a name-specific one such
        /// as "NewCharacter-Protagonist". Visits without a character are ignored.
        /// </summary>
        public void AddCharacter(GamePersonaVisit visit)
        {
            var character = visit.Character;
            
            if (character == null)
            {
                return;
            }

            var personaResult = visit.Result;
            
            this._characters[character] = personaResult;

            switch (character.name)
            {
                case "Protagonist":
                    Protagonist.InjectVisit(visit);
                    break;
                case "Assistent":
                    _assistantsVisit = visit;
                    break;
            }

            Triggers.Invoke("NewCharacter", character.name);
            Triggers.Invoke("NewCharacter-" + character.name, character.name);
        }

        public bool HasCharacter(StoryCharacter character)
        {
            return this._characters.ContainsKey(character);
        }

        [CanBeNull]
        public PersonaResult FindCharacter(StoryCharacter character)
        {
            // Returns null for characters not recorded here.
            return !HasCharacter(character) ? null : this._characters[character];
        }
        
        /// <summary>
        /// A character stored with a null persona also yields null here, so this reports false even
        /// though HasCharacter is true.
        /// </summary>
        public bool TryFindCharacter(StoryCharacter character, out PersonaResult result)
        {
            result = FindCharacter(character);

            return result != null;
        }

        /// <summary>
        /// When the character already has a migration visit, that visit is sent out. If a new
        /// persona is supplied, the old visit is first removed and disposed; only then is
        /// GetOrCreateCharacterVisit asked for the character.
        /// </summary>
        public GamePersonaVisit CreateCharacterVisit(StoryCharacter character, PersonaResult personaResult = null)
        {
            if (Migration.TryGetVisitByCharacter(character, out var visit))
            {
                if (personaResult != null)
                {
                    RemoveCharacter(visit);
                }

                visit.ToOut(false);
            }
            
            return GetOrCreateCharacterVisit(character, personaResult);
        }

        [CanBeNull]
        public GamePersonaVisit GetOrCreateCharacterVisit(string character, PersonaResult personaResult = null)
        {
            // Resolves the name through the story universe, with null as the fallback passed to
            // Apply. An unresolved name makes the method return null.
            var storyCharacter =
                Deps.StoryUniverse.Apply(instance => instance.GetCharacter(character), (StoryCharacter)null);

            if (storyCharacter == null)
            {
                return null;
            }

            return GetOrCreateCharacterVisit(storyCharacter, personaResult);
        }
        
        [CanBeNull]
        public GamePersonaVisit GetCharacterVisit(StoryCharacter character)
        {
            if (character == null)
            {
                return null;
            }
            
            if (Migration.TryGetVisitByCharacter(character, out var visit))
            {
                return visit;
            }

            return null;
        }

        /// <summary>
        /// Acts only when the story defines a protagonist character. It creates that character's
        /// visit, adds a fixed five-star protagonist review dated now, and injects the visit into
        /// the protagonist.
        /// </summary>
        void CreateCharacters()
        {
            if (story.Get.ProtagonistCharacter)
            {
                var protagonistVisit = GetOrCreateCharacterVisit(story.Get.ProtagonistCharacter, null);
                rating.AddReview(new GameRatingReview
                    {
                        Comment = L18N.T("game.rating.review.protagonist"),
                        Race = protagonistVisit.Race,
                        Reviewer = protagonistVisit.FullName,
                        ReviewerUid = protagonistVisit.Uid,
                        Value = 5,
                        ReviewedAt = this.Now
                    }, true
                );
                protagonist.Get.InjectVisit(protagonistVisit);
            }
        }

        public void After(int minutes, Action action)
        {
            After(0, minutes, action);
        }

        /// <summary>
        /// With both parts zero the action runs at once, inside this call. Otherwise it is queued,
        /// due at the current date plus the given hours and minutes.
        /// </summary>
        public void After(int hours, int minutes, Action action)
        {
            if (hours == 0 && minutes == 0)
            {
                action?.Invoke();
                return;
            }
            
            _scheduleDayActions.Add(new GameScheduleAction(_nowDate.AddTime(hours, minutes), action));
        }

        #region Mode switching

        public void ToMode(GameUniverseMode mode, bool force = false, Action onFinish = null, bool withoutTransition = false)
        {
            // Packs the arguments into a request; the request overload does the switching.
            ToMode(new GameUniverseModeRequest
            {
                Mode = mode,
                Force = force,
                OnFinished = onFinish,
                WithoutTransition = withoutTransition,
            });
        }

        /// <summary>
        /// Passes the slept minutes to the protagonist, the station and, when it exists, the
        /// trigger manager.
        /// </summary>
        void Sleep(int diffInMinutes)
        {
            Protagonist.Sleep(diffInMinutes);
            SpaceStation.Sleep(diffInMinutes);
            Deps.TriggerManager.OnExists(instance => { instance.Sleep(diffInMinutes); });
        }

        private void StartNewWorkday(int diffInMinutes)
        {
            // Sleep is applied first, then the task manager, if present, archives its tasks.
            this.Sleep(diffInMinutes);
            Deps.TaskManager.OnExists(instance => { instance.Archive(); });
        }

        public void Update(float deltaTime = 1f)
        {
            // A frozen tick skips everything, including the "Date" trigger.
            if (TickFrozen)
            {
                return;
            }
            
            // Computed once before ticking, so every minute ticked in this call gets the same
            // flag, even if the minutes cross the finish hour.
            var isAfterWorkDayFinishHour = _nowDate.IsAfter(
                new GameDate(_nowDate.Day, _nowDate.Month, _nowDate.Year, Story.WorkDayFinishHour, 0));

            // The clock only advances when the story gives a positive minute length.
            if (this.secondsInMinute > 0)
            {
                // Example: with secondsInMinute 1, scale 6, deltaTime 0.5 and 0.4 already stored,
                // _timeLeft becomes 3.4. diff is then 3.4, three ticks run and 0.4 is kept.
                _timeLeft += deltaTime * this._timeScale;
                var diff = _timeLeft / secondsInMinute;

                // diff must exceed 1, so exactly one minute's worth waits for a later frame. At
                // scale 0 nothing accrues.
                if (diff > 1)
                {
                    for (var i = 0; i < (int)diff; i++)
                    {
                        this.Tick(isAfterWorkDayFinishHour, true);
                    }

                    // Keeps the leftover part of a minute, in seconds.
                    _timeLeft = (diff - (int)diff) * secondsInMinute;

                    // Migration cycles once per frame that ticked at least one minute, not once
                    // per minute.
                    Migration.Cycle();
                }
            }

            // Fires on every unfrozen frame, even when no minute passed.
            Triggers.Invoke("Date", _nowDate);
        }
        #endregion

        public bool IsOpenedElement(StoryElement element)
        {
            if (element == null)
            {
                return false;
            }
            
            return Elements.Contains(element);
        }

        /// <summary>
        /// Broken state is tracked by element name, so the StoryElement overloads funnel into the
        /// string ones.
        /// </summary>
        public bool IsBrokenElement(StoryElement element)
        {
            if (element == null)
            {
                return false;
            }
            
            return IsBrokenElement(element.name);
        }

        public void OpenElement(string element)
        {
            // Unknown names throw. Known ones go into both the manual set and the general unlocked
            // set, so the manual set records which unlocks came from here.
            var item = StoryElement.Get(element);

            if (item == null) throw new Exception("Unknown element: " + element);

            _manuallyUnlockedElements.Add(item);
            _unlockedElements.Add(item);
        }

        /// <summary>
        /// Unlike the StoryElement overload, an unknown name throws instead of returning false.
        /// </summary>
        public bool IsOpenedElement(string element)
        {
            var item = StoryElement.Get(element);

            if (item == null) throw new Exception("Unknown element: " + element);

            return Elements.Contains(item);
        }

        public bool IsBrokenElement(string element)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));

            return this.brokenElements.Contains(element);
        }

        public void BreakElement(StoryElement element)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            
            this.BreakElement(element.name);
        }

        public void BreakElement(string element)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));
            
            Debug.Log($"Break element '{element}'");
            
            // Breaking twice has no extra effect, since names are held in a set.
            this.brokenElements.Add(element);
        }

        public void RepairElement(StoryElement element)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));

            Debug.Log($"Repair element '{element}'");
            
            this.RepairElement(element.name);
        }

        public void RepairElement(string element)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));

            // Repairing an element that isn't broken does nothing.
            this.brokenElements.TryRemove(element);
        }

        /// <summary>
        /// Always returns a new, empty set.
        /// </summary>
        private ISet<AlienRace> FindForbiddenRaces()
        {
            return new HashSet<AlienRace>();
        }

        private List<AlienRace> FindOpenedRaces()
        {
            // Without a registered GameTech service, no races are reported as opened.
            if (!Dependency.TryGet<GameTech>(out var gameTech))
            {
                return new List<AlienRace>();
            }

            return gameTech.AllUnlockedRaces;
        }

        private List<StoryStationBlock> FindOpenedBlocks()
        {
            if (!Dependency.TryGet<GameTech>(out var gameTech))
            {
                return new List<StoryStationBlock>();
            }

            return gameTech.FindAllUnlockedBlocks();
        }

        public bool IsOpened(TechSpec techSpec)
        {
            if (techSpec == null)
            {
                return false;
            }
            
            // A tech counts only if it has a GameTech entry here and that entry is unlocked.
            return this._techs.TryGetValue(techSpec, out var gameTech) && gameTech.IsUnlocked;
        }
        
        public bool IsOpened(AlienRace alienRace)
        {
            if (alienRace == null)
            {
                return false;
            }
            
            return AllRaces.Contains(alienRace);
        }
        
        public bool IsOpened(StoryStationBlock block)
        {
            if (block == null)
            {
                return false;
            }
            
            return AllStationBlocks.Contains(block);
        }
        
        public bool IsOpened(StoryStationObject @object)
        {
            if (@object == null)
            {
                return false;
            }
            
            return AllStationObjects.Contains(@object);
        }

        /// <summary>
        /// A category is opened as soon as any one of its station blocks is opened, so a category
        /// without blocks is never opened.
        /// </summary>
        public bool IsOpened(StoryStationBlockCategory blockCategory)
        {
            if (blockCategory == null)
            {
                return false;
            }

            return StoryUniverse.StationBlocks
                .Where(block => block.Category == blockCategory)
                .Where(IsOpened)
                .Any();
        }
        
        /// <summary>
        /// Keeps the unlocked documents that the race's species also lists, in unlocked order, and
        /// throws on a null race. Example: unlocked A, B, C and race list C, A, D give A, C.
        /// </summary>
        public List<StoryDocument> FindRequiredDocumentsFor(AlienRace race)
        {
            if (race == null) throw new ArgumentNullException(nameof(race));

            // ToList makes a new list, so the RemoveAll below doesn't change the tech's own
            // collection.
            var allUnlockedDocuments = this.Tech.AllUnlockedDocuments.ToList();

            var raceDocuments = race.Species.Data.FetchDocuments();
            allUnlockedDocuments.RemoveAll(document => !raceDocuments.Contains(document));

            return allUnlockedDocuments;
        }
    }
}
