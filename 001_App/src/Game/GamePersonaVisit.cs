/*
 * Represents one persona visiting the space station, from its request through document inspection,
 * its stay in station blocks and sessions at station objects, to leaving and saving. A visit
 * script chosen at creation or restored from save decides race, character, nature, needs,
 * documents, visit length and the station controller. The state moves from PENDING to REQUEST in
 * SetReady, to UNKNOWN in ToUnknown, to CHECKING in ToCheck, to ON_STATION in ToStation, and to
 * DONE in ToOut. Tick drives per-frame work, and TryGotoSleep and GotoNextDay drive daily patience
 * and day counting. ToData saves the visit, and the data constructor plus LoadData restore it;
 * LoadData only reattaches the view, block and session once a Result is present.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Systems;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Support;
using App.DataTypes.Trait;
using App.DataTypes.Work;
using App.DB.Data;
using App.DB.Support;
using App.Game.AI;
using App.Game.Audit;
using App.Game.Incident;
using App.Game.Trigger;
using App.Game.Visit;
using App.Game.Visit.Goal;
using App.Game.Visit.Support;
using App.Game.World;
using App.Game.World.Component;
using App.Game.World.System;
using App.Game.Work;
using App.Systems;
using App.View;
using Common.DI;
using Common.Ext;
using Common.GFX;
using Common.Types;
using Common.Unity;
using Common.Unity.Ext;
using Common.UX;
using Game;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;
using static Common.Execution;
using static App.Game.GameSpaceStation;


namespace App.Game {
    public class GamePersonaVisit : IInspectable, IWithHudPositions, ILoadableData<GamePersonaVisitData>,
        ICameraMoveable, IGameWorldEntityHolder {
        /// <summary>
        /// Cached generated name; FullName fills it on first use from the faker and Result and
        /// never regenerates it afterwards.
        /// </summary>
        [CanBeNull] private string fullName;

        /// <summary>
        /// Pending thought bubbles. Think enqueues them and Thinking ages them each tick, then
        /// shows them one at a time on the mini view.
        /// </summary>
        private readonly ConcurrentQueue<GamePersonaVisitThink> _thinks = new();

        private readonly InjectHolder<GameUniverse> universe = Deps.Universe;


        /// <summary>
        /// Holds the first invalid target reported per document field. InvalidDataAmount counts its
        /// keys, and TriggerFoundInvalidData only reports a field once.
        /// </summary>
        private readonly IDictionary<StoryDocumentField, ComparableTarget> _foundInvalidData =
            new Dictionary<StoryDocumentField, ComparableTarget>();

        /// <summary>
        /// Looked up lazily by IsCanToInspect and kept for later calls.
        /// </summary>
        [CanBeNull] StoryElement inspectionStoryElement;

        /// <summary>
        /// Free-form tags. On load, the "freeze" and "dusting" tags are turned into flags and
        /// removed.
        /// </summary>
        private readonly Common.Types.ConcurrentHashSet<string> _tags = new();

        private readonly InjectHolder<GameFaker> faker = Deps.Faker;

        [CanBeNull]
        private StationBlockInfo _stationGateway;

        /// <summary>
        /// Invoked by ToOut with this visit right after the state becomes DONE.
        /// </summary>
        [CanBeNull]
        private Action<GamePersonaVisit> _onOut;

        public string Uid { get; }
        public string Code { get; set; }

        public GameWorldEntity WorldEntity { get; private set; }


        /// <summary>
        /// Cached "Arrested" trait for IsArrested; it stays null if the trait is not defined.
        /// </summary>
        [CanBeNull] PersonaTrait arrestedTrait;

        /// <summary>
        /// Arbitrary per-visit values read through the typed GetData helpers. A null value is never
        /// stored, and ToData saves a copy of the dictionary.
        /// </summary>
        private readonly IDictionary<string, object> _data = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// Created by the visit script in both constructors; ApplyTarget, Tick and TryGotoSleep all
        /// delegate to it.
        /// </summary>
        private readonly AbstractStationVisitController stationController;

        /// <summary>
        /// Builds a new visit in a fixed order: script-chosen race and character, then nature with
        /// goals, then visit days (which also stamps the start date), then the station controller
        /// and world entity. A custom seed creates a bare PersonaResult holding only that seed
        /// until ToUnknown supplies the real one.
        /// </summary>
        public GamePersonaVisit(AlienRace race, StoryCharacter character, PersonaRequestInvalidLevel defaultInvalidLevel,
            AbstractVisitScript visitScript, uint? customSeed = null) {
            Uid = Guid.NewGuid().ToString();

            _visitScript = visitScript;
            Race = _visitScript.DetermineRace(race);
            Character = _visitScript.DetermineCharacter(character);
            DefaultInvalidLevel = defaultInvalidLevel;

            GeneratePersonaNature();
            DetermineVisitDays();
            stationController = visitScript.CreateStationController(this);
            SetupWorldEntity();

            if (customSeed != null) Result = new PersonaResult { Seed = (uint)customSeed };
        }

        /// <summary>
        /// Restores a saved visit. The script is rebuilt from its saved expression, falling back to
        /// the character's script name and then to a SimpleVisitScript, so _visitScript is set
        /// before anything that uses it.
        /// </summary>
        public GamePersonaVisit(GamePersonaVisitData data) {
            Uid = data.Uid;
            State = data.State;
            Inspected = data.Inspected;
            CustomName = data.CustomName;
            Character = data.Character;

            _visitScript = AbstractVisitScript.Create(data.VisitScript);
            if (!_visitScript) {
                if (Character && !string.IsNullOrWhiteSpace(Character.VisitScript))
                    _visitScript = AbstractVisitScript.Create(Character.VisitScript);
                else
                    _visitScript = ScriptableObject.CreateInstance<SimpleVisitScript>();
            }

            Race = data.Race;
            VisitDays = data.VisitDays;
            _startDate = data.StartDate;
            DefaultInvalidLevel = data.DefaultInvalidLevel;
            stationController = _visitScript.CreateStationController(this);

            // Freeze and dusting come back; the other flags belong to a lift ride or a walk that a
            // load does not resume.
            Flags = (GamePersonaFlags)data.Flags & (GamePersonaFlags.Freeze | GamePersonaFlags.Dusting);
            data.Tags?.ForEach(tag => _tags.Add(tag));

            // Freeze and dusting stored as tags are converted to flags here. The tags are removed
            // so they are not saved twice.
            if (HasTag("freeze")) {
                Flags |= GamePersonaFlags.Freeze;
                RemoveTag("freeze");
            }

            if (HasTag("dusting")) {
                Flags |= GamePersonaFlags.Dusting;
                RemoveTag("dusting");
            }

            // Goes through SetData, so saved entries with null values are dropped rather than
            // stored.
            data.Data?.ForEach(it => SetData(it.Key, it.Value));

            // Only the plain session fields are copied here; the session's object or partner visit
            // is reattached later by LoadData.
            if (data.Session != null) {
                Session.Activated = data.Session.Activated;
                Session.StartedAt = data.Session.StartedAt;
                Session.FinishedAt = data.Session.FinishedAt;
                Session.ObjectSlot = data.Session.ObjectSlot;
            }

            StationPlaceWhere = data.StationPlaceWhere;

            // When the script marks nature as not savable, nature and goals are rebuilt. Nature is
            // still null at this point, so GeneratePersonaNature does not return early.
            if (_visitScript.PersonaNatureNotSavable) {
                GeneratePersonaNature();
            } else {
                Nature = new GamePersonaNature(data.Nature);
            }

            // Replaces the change log created by the field initializer with the saved entries.
            ResourcesChangeLog.Clear();
            if (data.ResourcesChangeLog != null) ResourcesChangeLog.AddRange(data.ResourcesChangeLog);

            SetupWorldEntity(data.WorldEntity);
        }

        private void SetupWorldEntity([CanBeNull] GameWorldEntity origin = null) {
            // Registers a world entity whose GamePerson component points back at this visit; a
            // saved entity is passed as the origin when loading.
            WorldEntity = GameWorld.Get().CreateEntity(origin, new IGameWorldComponent[] { new GamePerson { Visit = this } });
        }

        [CanBeNull] string customName;

        public string CustomName {
            get => customName;
            set => customName = value;
        }

        /// <summary>
        /// A non-empty custom name always wins. Otherwise the faker builds a first and last name
        /// from Result, and the first result is cached in fullName.
        /// </summary>
        public string FullName {
            get {
                if (string.IsNullOrEmpty(customName))
                    return fullName ??= faker.Get.FirstLastName(GameFakerValueKind.ORIGINAL, Result, 0u).ToString();
                return CustomName;
            }
        }


        public int ThinkCount => _thinks.Count;

        [CanBeNull] private Vector2? worldPosition;

        /// <summary>
        /// Setting a non-null position also moves the mini view when one exists. Setting null only
        /// clears the stored value.
        /// </summary>
        [CanBeNull]
        public Vector2? WorldPosition {
            get => worldPosition;
            set {
                if (value != null) {
                    if (Result?.MiniView) Result?.MiniView.MoveTo((Vector2)value);
                }

                worldPosition = value;
            }
        }

        /// <summary>
        /// Sets the stored position without moving the mini view.
        /// </summary>
        public Vector2? RawWorldPosition {
            set => worldPosition = value;
        }

        public GamePersonaVisitState State { get; private set; }
        public GamePersonaFlags Flags { get; set; }
        public bool Inspected { get; set; }
        public bool InspectIgnored { get; set; }

        /// <summary>
        /// Checks run in order: characters and non-visitors are excluded, then finished visits,
        /// then visits without a Result. Only after that are documents, the opened Inspection
        /// element, kick-out, arrest and required needs consulted. Reading Documents generates them
        /// on first access. Any exception is logged and the visit is treated as not inspectable.
        /// </summary>
        public bool IsCanToInspect {
            get {
                try {
                    // disallow inspect Universal Worker
                    if (IsCharacter || !IsVisitor) return false;

                    if (IsOver) return false;

                    // miniview required to do actions
                    if (Result == null) return false;

                    if (inspectionStoryElement == null) inspectionStoryElement = StoryElement.Get("Inspection");
                    return Documents.IsNotEmpty() &&
                           !Inspected &&
                           universe.Get.IsOpenedElement(inspectionStoryElement) &&
                           !IsKickedOut &&
                           !IsArrested &&
                           Resources.HasRequiredNeedResource();
                } catch (Exception ex) {
                    Debug.LogError(ex.Message);
                    Debug.LogError(ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// A visitor can be hired once inspected, or when no required need is pending, provided no
        /// contract already exists. Kicked-out, finished or arrested visitors are excluded first.
        /// </summary>
        public bool IsCanBeHired {
            get {
                // disallow inspect Universal Worker
                if (IsCharacter || !IsVisitor) return false;

                if (IsKickedOut) return false;

                // cancel if visit finished
                if (IsOver) return false;

                if (IsArrested) return false;

                // inspectable
                return (Inspected || !Resources.HasRequiredNeedResource()) &&
                       WorkContract == null;
            }
        }

        /// <summary>
        /// Required to arrest personas with forged documents.
        /// </summary>
        public bool IsCanBeArrested {
            // Only live, non-kicked visitor personas that are not already arrested qualify;
            // characters never do.
            get {
                // disallow inspect Universal Worker
                if (IsCharacter || !IsVisitor) return false;

                if (IsKickedOut) return false;

                // cancel if visit finished
                if (IsOver) return false;

                return !IsArrested;
            }
        }

        /// <summary>
        /// True only while the nature holds the Arrested trait; the trait is looked up once and
        /// cached.
        /// </summary>
        public bool IsArrested {
            get {
                if (arrestedTrait == null) arrestedTrait = PersonaTrait.ByName("Arrested");
                return arrestedTrait != null && Nature.HasTrait(arrestedTrait);
            }
        }

        /// <summary>
        /// Review anchor. Includes miniview access, text controller and more.
        /// </summary>
        public PersonaResult Result { get; private set; }

        /// <summary>
        /// Dereferences Result and its controller, so it needs a Result with a controller.
        /// </summary>
        public SpeechController Speech => Result.Controller.Speech;


        public GamePersonaNature Nature { get; private set; }
        public GamePersonaSession Session { get; } = new();

        public GameAuditRecordGroup Audit { get; set; } = new();

        public GameStationPlaceWhere StationPlaceWhere { get; set; } = GameStationPlaceWhere.NONE;
        [CanBeNull] private StationBlockInfo _stationBlock;

        /// <summary>
        /// The setter keeps the block's own visit list in step: the old block unlinks this visit
        /// before the new one links it. Assigning null only unlinks, and assigning the same block
        /// unlinks and then relinks it.
        /// </summary>
        [CanBeNull]
        public StationBlockInfo StationBlock {
            get => _stationBlock;
            private set {
                _stationBlock?.UnlinkVisit(this);
                _stationBlock = value;
                value?.LinkVisit(this);
            }
        }

        /// <summary>
        /// The current block and its left and right neighbours, with nulls removed. It reads
        /// StationBlock's neighbours directly, so StationBlock must be set.
        /// </summary>
        public IEnumerable<StationBlockInfo> NearStationBlocks {
            get {
                return Enumerable
                    .Empty<StationBlockInfo>()
                    .Append(StationBlock)
                    .Append(StationBlock.LeftBlock)
                    .Append(StationBlock.RightBlock)
                    .Where(info => info != null);
            }
        }

        public GameResources Resources { get; } = new() { AutoFix = true };
        public GameResourcesChangeLog ResourcesChangeLog { get; } = new();

        [CanBeNull] public GamePersonaTarget CurrentTarget { get; private set; }
        [CanBeNull] public GamePersonaTarget PreviousTarget { get; private set; }

        public bool Disposed { get; private set; }

        [UsedImplicitly] public int VisitDays { get; private set; }

        /// <summary>
        /// True once ToOut or Dispose has run; block refresh and inspection stop then.
        /// </summary>
        public bool IsFree => Disposed || _out;
        public AlienRace Race { get; }
        public StoryCharacter Character { get; }

        /// <summary>
        /// The script may raise or lower the stored default for this persona.
        /// </summary>
        public PersonaRequestInvalidLevel InvalidLevel => _visitScript.GetDocInvalidLevel(this, DefaultInvalidLevel);
        public PersonaRequestInvalidLevel DefaultInvalidLevel { get; set; }
        public int InvalidDataAmount => _foundInvalidData.Count;
        /// <summary>
        /// The first read creates and fills the documents through FetchDocuments, so even a read
        /// has side effects.
        /// </summary>
        public GameVisitDocuments Documents => FetchDocuments();
        public bool IsAllDocumentsValid => Documents != null && Documents.IsAllValid();

        public bool IsCheckingStateValid => Result != null && Result.IsStateValid();

        #region Visit Day

        private GameDate _startDate;
        [CanBeNull] private GameVisitDocuments _documents;

        public GameDate StartDate => _startDate;

        /// <summary>
        /// All measured from _startDate. For example, with a start on day 3, now day 5 and
        /// VisitDays 2, DayOnStation is 2 and MaxDayOnStation is 4.
        /// </summary>
        public int TimeOnStation => universe.Get.Now.DiffInMinutes(_startDate);
        public int DayOnStation => universe.Get.Now.Diff(_startDate);
        public int MaxDayOnStation => DayOnStation + VisitDays;

        #endregion

        #region Visit Over

        public bool IsOver { get; private set; }
        public GameVisitOverReason OverReason { get; private set; }

        #endregion

        #region World Entity

        [CanBeNull] public PersonaController Controller => Result?.Controller;

        #endregion

        #region Visit Type

        public bool IsWorker => Race.Species.Data.IsWorker;

        public bool IsCoWorker => Nature.HasGoal(Goals.WORK);

        /// <summary>
        /// May be inspected.
        /// Required to check step...
        /// </summary>
        public bool IsVisitor => Race.Species.Data.IsVisitor;

        public bool IsMonster => Race.Species.Data.IsMonster;

        public bool IsParasite => Race.Species.Data.IsParasite;

        #endregion

        #region Character

        /// <summary>
        /// True when persona is important character.
        /// Character has special rules.
        /// </summary>
        public bool IsCharacter => Character != null;

        public bool IsCanBeRenamed => IsWorker;

        #endregion

        #region Work Contract

        /// <summary>
        /// Null when no universe exists or no contract is found.
        /// </summary>
        [CanBeNull]
        public GameWorkContract WorkContract =>
            universe.Apply<GameWorkContract>(instance => instance.HumanResources.FindContractOf(this), null);

        public bool HasWorkContract =>
            universe.Apply(instance => instance.HumanResources.HasContractFor(this), false);

        #endregion

        #region Special Methods

        /// <summary>
        /// Adds the resources and records the change under the given name and source in
        /// ResourcesChangeLog.
        /// </summary>
        public void PutResources(GameResources otherResources,
            string changeLogName, string changeLogSource) {
            Resources.Inc(otherResources, true,
                new GameResourceChangeLogRequest(ResourcesChangeLog, changeLogName, changeLogSource));
        }


        public void PutResources(GameResources otherResources, string changeLogName) {
            PutResources(otherResources, changeLogName, null);
        }

        public void AddTag(string tag) {
            if (tag == null) return;
            _tags.Add(tag);
        }

        public bool HasTag(string tag) {
            if (tag == null) return false;
            return _tags.Contains(tag);
        }

        /// <summary>
        /// An empty argument list returns true, as LINQ All does on an empty sequence.
        /// </summary>
        public bool HasTags(params string[] tags) => tags.All(HasTag);

        public bool RemoveTag(string tag) {
            if (tag == null) return false;
            return _tags.TryRemove(tag);
        }

        /// <summary>
        /// Storing null removes the key, so GetData then falls back to its default.
        /// </summary>
        public void SetData(string key, object value) {
            if (value == null) {
                _data.Remove(key);
            } else {
                _data[key] = value;
            }
        }

        /// <summary>
        /// A null key, a missing key or a null stored value all return def.
        /// </summary>
        public object GetData(string key, object def = null) {
            if (key != null && _data.TryGetValue(key, out var value))
                if (value != null)
                    return value;
            return def;
        }

        /// <summary>
        /// Non-string values are formatted with string.Format. A missing key with a null default
        /// therefore yields an empty string, not null.
        /// </summary>
        public string GetDataString(string key, string def = null) {
            var val = GetData(key, def);
            if (val is string str) return str;
            return string.Format("{0}", val);
        }

        /// <summary>
        /// Accepts the listed numeric types only; a stored string such as "1.5" returns def. A
        /// missing key returns def through the boxed float default.
        /// </summary>
        public float GetDataFloat(string key, float def = 0) {
            var val = GetData(key, def);
            if (val is float f) return f;
            if (val is double d) return (float)d;
            if (val is int i) return (float)i;
            if (val is byte b) return (float)b;
            if (val is short s) return (float)s;
            if (val is long l) return (float)l;
            return def;
        }

        /// <summary>
        /// Fractions truncate toward zero, so 2.9f gives 2 and -2.7 gives -2. Non-numeric values
        /// return def.
        /// </summary>
        public int GetDataInt(string key, int def = 0) {
            var val = GetData(key, def);
            if (val is float f) return (int)f;
            if (val is double d) return (int)d;
            if (val is int i) return i;
            if (val is byte b) return b;
            if (val is short s) return s;
            if (val is long l) return (int)l;
            return def;
        }


        /// <summary>
        /// Clamps at zero. For example, 1 plus -3 gives 0. GotoNextDay can still lower the count to
        /// -1 afterwards.
        /// </summary>
        public void AddVisitDays(int visitDay) {
            VisitDays += visitDay;
            if (VisitDays < 0) VisitDays = 0;
        }


        /// <summary>
        /// Each handler runs once: AcceptSelf and RejectSelf clear it after invoking.
        /// </summary>
        public void SetAcceptHandler(Action acceptHandler) {
            _acceptHandler = acceptHandler;
        }

        public void SetRejectHandler(Action rejectHandler) {
            _rejectHandler = rejectHandler;
        }

        [CanBeNull] Action _acceptHandler;
        [CanBeNull] Action _rejectHandler;
        private readonly AbstractVisitScript _visitScript;


        /// <summary>
        /// Only a PENDING visit can move to REQUEST; DONE and every other state throw.
        /// </summary>
        public void SetReady() {
            if (State == GamePersonaVisitState.DONE)
                throw new Exception("Is already DONE");
            if (State != GamePersonaVisitState.PENDING)
                throw new Exception("Cannot set ready for migration, state must be PENDING, but it's = " + State);
            State = GamePersonaVisitState.REQUEST;
        }


        /// <summary>
        /// A null target clears CurrentTarget, leaves PreviousTarget alone and returns true. A
        /// non-null target is taken only if its goal exists and Begin succeeds; the old current
        /// target then becomes PreviousTarget. On failure both targets stay unchanged.
        /// </summary>
        public bool SetTarget(GamePersonaTarget target) {
            if (target == null) {
                CurrentTarget = null;
                return true;
            }

            if (target.Goal != null && target.Goal.Begin(this, target)) {
                PreviousTarget = CurrentTarget;
                CurrentTarget = target;
                return true;
            }

            return false;
        }

        public bool ApplyTarget(GamePersonaTarget target) {
            return stationController.ApplyTarget(target);
        }


        /// <summary>
        /// Thoughts are dropped while the block already holds more than four per unit of size. With
        /// Size 2, a count of 8 still enqueues and a count of 9 drops.
        /// </summary>
        public void Think(GamePersonaVisitThink think) {
            if (StationBlock != null) {
                if (StationBlock.GetVisitThinkCount() > StationBlock.Size * 4)
                    return;
            }

            _thinks.Enqueue(think);
        }

        /// <summary>
        /// Attaches the persona result. Documents that were already created are actualized now that
        /// the persona exists.
        /// </summary>
        public void ToUnknown(PersonaResult result) {
            if (State == GamePersonaVisitState.DONE)
                throw new Exception("Is already DONE");

            State = GamePersonaVisitState.UNKNOWN;
            Result = result;
            // Documents requested before the persona existed are generated now.
            _documents?.Actualize();
        }

        /// <summary>
        /// Inspection starts from scratch. Return clears an earlier over state so the visitor waits
        /// again.
        /// </summary>
        public void ToCheck() {
            if (State == GamePersonaVisitState.DONE)
                throw new Exception("Is already DONE");

            State = GamePersonaVisitState.CHECKING;
            Inspected = false;

            // Awake
            Return();
        }

        /// <summary>
        /// DONE visits are ignored and REQUEST visits throw. A CHECKING visit only changes block
        /// and stays in checking; any other state moves to ON_STATION and hides the documents.
        /// </summary>
        public void ToStation(StationBlockInfo block) {
            if (State == GamePersonaVisitState.DONE) return;
            if (State == GamePersonaVisitState.REQUEST)
                throw new Exception("Is requesting, must be prepare to station state");

            if (State == GamePersonaVisitState.CHECKING) {
                StationBlock = block;
                return;
            }

            State = GamePersonaVisitState.ON_STATION;
            StationBlock = block;

            if (Result != null && Result.Controller) {
                Result?.Controller.HideDocuments();
            }
        }

        /// <summary>
        /// Clears IsOver and resets the reason to PATIENCE_OVER. It has no effect when the visit is
        /// not over.
        /// </summary>
        public void Return() {
            if (IsOver) {
                // refresh time to wait
                IsOver = false;
                OverReason = GameVisitOverReason.PATIENCE_OVER;
            }
        }

        /// <summary>
        /// Scores the needs that the station can serve per session hour, ignoring unnecessary and
        /// level resources. A required need counts ±3 and an optional one ±1, minus when very
        /// needed. Pending required needs always give NoDocuments. Otherwise a score above 1 gives
        /// Fine and below -1 gives PatienceOver. For example, +3 with two unmet optional needs
        /// makes 1, so no review is spawned.
        /// </summary>
        void SpawnReviewOnOver() {
            Deps.Universe.OnExists(instance => {
                var resourceSum = Deps.SpaceStation.Apply<GameResources>(it => it.SumOfResourcesPerSessionInHour, null);

                var rateSum = 0;
                var resourceCounter = 0;
                foreach (var resource in Resources) {
                    if (!resource.Type.Unnecessary && !resource.Type.IsAsLevel && resourceSum.Has(resource.Type)) {
                        resourceCounter++;
                        if (resource.IsVeryNeed()) {
                            rateSum -= resource.Type.Required ? 3 : 1;
                        } else {
                            rateSum += resource.Type.Required ? 3 : 1;
                        }
                    }
                }

                if (Resources.HasRequiredNeedResource()) {
                    instance.Rating.SpawnByReasonAndAdd(this, "NoDocuments");
                    return;
                }

                if (rateSum > 1) {
                    instance.Rating.SpawnByReasonAndAdd(this, "Fine");
                    return;
                }

                if (rateSum < -1) {
                    instance.Rating.SpawnByReasonAndAdd(this, "PatienceOver");
                }
            });
        }

        /// <summary>
        /// Workers never go over, and repeated calls are ignored. Unless the reason is KICK, an
        /// active session is ended without effects, guarded by toOverEndSession. A patience-over
        /// visit also shows a random leaving phrase for 20 ticks and spawns a review. Both a
        /// generic and a reason-specific trigger fire.
        /// </summary>
        public void ToOver(GameVisitOverReason reason) {
            if (IsWorker) return;

            if (IsOver) return;

            if (!toOverEndSession && Session.Activated && reason != GameVisitOverReason.KICK) {
                toOverEndSession = true;
                EndSession(withoutEffects: true);
            }

            IsOver = true;
            OverReason = reason;

            if (reason == GameVisitOverReason.PATIENCE_OVER) {
                var patienceOverGoNextPhrase = Common.GameRandom.Default.OneOf(
                    "person.phrase.on.go.out.1",
                    "person.phrase.on.go.out.2",
                    "person.phrase.on.go.out.3",
                    "person.phrase.on.go.out.4",
                    "person.phrase.on.go.out.5"
                );
                Think(new GamePersonaVisitThink(
                    IconPacks.Get("footprint-classic"),
                    patienceOverGoNextPhrase.T(),
                    20
                ));

                SpawnReviewOnOver();
            }

            GM.Trigger("VisitOver", this);
            GM.Trigger("VisitOver-" + reason, this);
        }

        private bool toOverEndSession = false;

        bool _out;

        /// <summary>
        /// Runs once; later calls and calls on DONE visits return. The visit releases its object
        /// session, fires any contract, clears its target, disposes the script and drops lift
        /// requests. It then marks DONE, notifies _onOut, unlinks the block and position,
        /// optionally hides the body, and hides and clears the mini view.
        /// </summary>
        public void ToOut(bool hideBodies = false) {
            if (Disposed) return;

            if(IsWorker) EditorDebug.Log("Out worker visit");
            if (_out || State == GamePersonaVisitState.DONE) return;
            _out = true;

            if (Session.Object != null) {
                Session.Object.RemoveSession(this);
                if (Session.Object.View) Session.Object.View.Refresh();
            }

            if (HasWorkContract)
                Deps.Universe.OnExists(instance => { instance.HumanResources.Fire(WorkContract); });

            SetTarget(null);

            if (_visitScript) _visitScript.OnDispose();

            if (universe) {
                universe.Get.SpaceStation.EachLift(lift => lift?.RemoveRequest(this));
            }

            State = GamePersonaVisitState.DONE;
            _onOut?.Invoke(this);
            StationBlock = null;
            WorldPosition = null;

            if (Result != null
                && Result.Controller
                & hideBodies) {
                Result.Controller.StopIdle();
                Result.Controller.HideDocuments();
                Result.Controller.Hide();
            }

            if (Result != null && Result.MiniView) {
                Result.MiniView.gameObject.SetActive(false);
                Result.MiniView.ClearVisit();
            }
        }

        /// <summary>
        /// ToOut runs before Disposed is set because ToOut returns early on disposed visits. The
        /// controller and documents are then released.
        /// </summary>
        public void Dispose() {
            if (Disposed) return;

            ToOut();
            Disposed = true;

            if (Result != null && Result.Controller != null) Result.Controller.Dispose();

            _documents?.Dispose();
            _documents = null;
        }

        /// <summary>
        /// Marks the result accepted ahead of AcceptFor, which sets it again.
        /// </summary>
        public void PrepareAcceptFor() {
            Result.State = PersonaResultState.ACCEPTED;
        }

        /// <summary>
        /// The script's finished hook runs before the state changes. State is set to ON_STATION
        /// before ToStation so that ToStation skips its CHECKING branch, hides the documents and
        /// links the block, or the station root when no block is set. Daily and cabin stats count
        /// only player decisions on visitors.
        /// </summary>
        public void AcceptFor(bool byPlayer = false) {
            Audit.Record("Accept");
            
            TriggerFinishedVisit(accepted: true);
            if (byPlayer) {
                Result.Controller.StopIdle();
                Result.Controller.Hide();
                Result.Controller.HideDocuments();
            }

            Result!.State = PersonaResultState.ACCEPTED;
            State = GamePersonaVisitState.ON_STATION;
            ToStation(StationBlock ?? universe.Get.SpaceStation.RootBlock);

            Deps.Universe.OnExists(instance => {
                if (byPlayer && IsVisitor) {
                    instance.Migration.TodayStats.AcceptedVisitCount++;

                    instance.Stats.IncCounter(GameStatCounter.CABIN_INSPECTED);
                    instance.Stats.IncCounter(GameStatCounter.CABIN_ACCEPTED);
                }
            });
        }

        /// <summary>
        /// Unlike AcceptFor, the result is marked rejected and the visit moved to the station
        /// before the script's finished hook runs.
        /// </summary>
        public void RejectFor(bool byPlayer = false) {
            Audit.Record("Reject");
            
            Result.State = PersonaResultState.REJECTED;
            if (byPlayer) {
                Result.Controller.StopIdle();
                Result.Controller.Hide();
                Result.Controller.HideDocuments();
            }

            State = GamePersonaVisitState.ON_STATION;
            ToStation(StationBlock ?? universe.Get.SpaceStation.RootBlock);

            TriggerFinishedVisit(accepted: false);

            Deps.Universe.OnExists(instance => {
                if (byPlayer && IsVisitor) {
                    instance.Migration.TodayStats.RejectedVisitCount++;
                    instance.Stats.IncCounter(GameStatCounter.CABIN_INSPECTED);
                    instance.Stats.IncCounter(GameStatCounter.CABIN_REJECTED);
                }
            });
        }

        /// <summary>
        /// Marks the result destroyed and the visit inspected, then runs the finished hook; the
        /// visit state is left unchanged.
        /// </summary>
        public void EjectFor() {
            Audit.Record("Eject");
            
            Result!.State = PersonaResultState.DESTROYED;
            Inspected = true;

            TriggerFinishedVisit(accepted: false);
        }

        public void RejectSelf() {
            _rejectHandler?.Invoke();
            _rejectHandler = null;
        }

        public void AcceptSelf() {
            _acceptHandler?.Invoke();
            _acceptHandler = null;
        }


        public void Cycle() {
            Deps.Universe.OnExists(instance => { _visitScript.OnStationCycle(this, instance); });
        }

        /// <summary>
        /// Refreshes the block before and after the per-tick work: session expiry, the goal's
        /// session tick, nature, thought bubbles and the controller. Movement made during the tick
        /// is reflected in StationBlock before the next caller reads it.
        /// </summary>
        public void Tick() {
            RefreshStationBlock();

            if (Session.IsSessionExpired) EndSession();

            if (Session.Activated) {
                if (CurrentTarget?.Goal != null) {
                    CurrentTarget?.Goal.TickOnSession(this);
                }
            }

            Nature.Tick();
            Thinking();
            stationController.Tick();

            RefreshStationBlock();
        }
        
        /// <summary>
        /// Uses the mini view's bottom point. Standing in a cabin clears the InsideBlock flag. The
        /// current block is kept if it still contains the point; otherwise joint blocks are tried
        /// first, and UpdateStationBlock does a wider search only if none matches.
        /// </summary>
        public void RefreshStationBlock() {
            if (IsFree) return;
            if (!Result?.MiniView || StationBlock == null) return;
            Vector2 position = Result.MiniView.BottomPosition;
            if (StationBlock.Type.Kind == StoryStationBlockKind.CABIN) {
                Flags &= ~GamePersonaFlags.InsideBlock;
            }
            if (StationBlock.IsPointInsideView(position)) return;

            var found = false;
            StationBlock.EachJointBlock(delegate(StationBlockInfo jointBlock) {
                if (jointBlock.IsPointInsideView(position)) {
                    StationBlock = jointBlock;
                    found = true;
                    return false;
                }

                return true;
            });

            if (found) return;
            UpdateStationBlock();
        }

        /// <summary>
        /// Uses the transform position. Without a block it tries an exact lookup, then a near
        /// lookup with the first offset, then with the second, and finally falls back to the root
        /// block with an error log. With a block that no longer holds the point, it walks the
        /// blocks reachable through EachApplyBlock and takes the first that contains it.
        /// </summary>
        private void UpdateStationBlock() {
            if (!universe || Result == null || !Result.MiniView) return;
            var position = Result.MiniView.Transform.position;
            if (StationBlock != null) {
                if (StationBlock.IsPointInsideView(position)) return;
            }

            if (StationBlock == null) {
                if (Deps.SpaceStation.Get.TryFindBlockByPosition(position, out var block))
                    StationBlock = block;

                if (StationBlock == null) {
                    if (Deps.SpaceStation.Get.TryFindNearBlockByPosition(position, out var closestBlock,
                            new Vector2(0, 10)))
                        StationBlock = closestBlock;
                    else {
                        if (Deps.SpaceStation.Get.TryFindNearBlockByPosition(position, out closestBlock,
                                new Vector2(90, 0)))
                            StationBlock = closestBlock;
                    }
                }

                if (StationBlock == null) {
                    Debug.LogError("Cannot find station block for " + Uid + ", set root block.");
                    StationBlock = Deps.SpaceStation.Get.RootBlock;
                }
            } else {
                // find in block visitor is in
                StationBlock.EachApplyBlock(delegate(StationBlockInfo info, int _1, int _2) {
                    if (info.IsPointInsideView(position)) {
                        StationBlock = info;

                        return false;
                    }

                    return true;
                });
            }
        }

        /// <summary>
        /// Every queued thought ages one step per call, even without a view. When the mini view is
        /// idle, expired thoughts are dequeued and discarded until a live one is found and shown.
        /// </summary>
        void Thinking() {
            if (_thinks.Count > 0)
                _thinks.ForEach(it => it.PassedTime += 1);

            if (Result == null || !Result.MiniView) return;
            if (Result.MiniView.Thinking()) return;

            if (_thinks.Count <= 0) return;
            GamePersonaVisitThink think = null;
            do {
                // ReSharper disable once LoopVariableIsNeverChangedInsideLoop
            } while (_thinks.Count > 0 && _thinks.TryDequeue(out think) && think.PassedTime >= think.Lifetime);

            if (think != null) Result.MiniView.Think(think);
        }

        public void CycleInCabin(float timeLeft) {
            _visitScript.OnCabinCycle(this, universe.Get, timeLeft);
        }

        public GameResources GenerateNeeds() {
            return _visitScript.GenerateNeeds(this, universe.Get);
        }

        /// <summary>
        /// Runs at most once per nature: a nature that already exists is kept, and the script's
        /// goals are added only to a newly generated one.
        /// </summary>
        void GeneratePersonaNature() {
            if (Nature != null) return;
            Nature = _visitScript.GeneratePersonaNature(this);
            _visitScript.DetermineGoals(this).ForEach(it => Nature.AddGoal(it));
        }

        /// <summary>
        /// _documents is assigned before the script fills it, so script calls to Documents during
        /// generation get the same instance instead of recursing. Traits with ADD_DOCUMENT effects
        /// then add each missing document by name, without duplicating existing ones.
        /// </summary>
        GameVisitDocuments FetchDocuments() {
            if (_documents != null)
                return _documents;

            _documents = new GameVisitDocuments(this);
            _visitScript.GenerateDocuments(this, universe.Get);

            foreach (var trait in Nature.Traits) {
                foreach (var effect in trait.Effects) {
                    if (effect.EffectKind != PersonaTraitEffectKind.ADD_DOCUMENT) continue;
                    var have = Documents.Get(effect.EffectCode) != null;
                    if (!have) Documents.Add(new PersonaDocumentRequest { Name = effect.EffectCode });
                }
            }

            return _documents;
        }

        /// <summary>
        /// Check if visit is completed or out of time.
        /// Moved from GameMigration.
        /// </summary>
        /// <returns></returns>
        public bool IsVisitMustToOut() {
            if (IsOver) return true;

            if (Nature.IsAlwaysOnStation() ||
                State == GamePersonaVisitState.PENDING) return false;

            if (VisitDays <= -1) return true;

            return false;
        }

        /// <summary>
        /// A visit with zero days left is never done. Otherwise it is done when no need blocks it.
        /// A very-needed required resource always blocks, while an optional one blocks only when
        /// station objects provide that resource type.
        /// </summary>
        public bool IsVisitDone() {
            if (VisitDays == 0) return false;
            if (Nature.IsAlwaysOnStation() ||
                State == GamePersonaVisitState.PENDING) return false;

            var sum = Deps.SpaceStation.Apply(it => it.SumOfResourcesPerSessionInHour, new GameResources());

            // object exists
            return !Resources.Any(resource => {
                if (resource.Type.Unnecessary) return false;

                if (resource.Type.Required) {
                    if (resource.IsVeryNeed()) return true;
                    return false;
                }

                return resource.IsVeryNeed() && sum.Has(resource.Type);
            });
        }

        /// <summary>
        /// Sleeping means an active session on an object whose session spec resets needs.
        /// </summary>
        public bool IsSleeping() {
            return Session.Activated && Session.Object != null && Session.Object.Type.SessionSpec.ResetNeedEffect;
        }


        /// <summary>
        /// Builds a day's patience change. A contract's salary is always spent: when the
        /// protagonist can pay in full the change is +50, when only the 0.3 check passes it is -10,
        /// and otherwise -20. Unmet optional needs cost 3 when the station offers that resource and
        /// 1 otherwise; met ones add 1. Each unmet required need costs 20. Sleep or no-sleep trait
        /// effects follow, and the finally block logs the patience change on both paths.
        /// </summary>
        public bool TryGotoSleep() {
            GameResources salary;

            var haveContract = HasWorkContract;

            // change patience
            var changeLog = new GameValueChangeLog();
            var objectEffects = Deps.SpaceStation.Apply(it => it.SumOfResourcesPerSessionInHour, new GameResources());
            if (haveContract) {
                salary = WorkContract.Salary;
                Deps.Protagonist.OnExists(instance => {
                    if (!instance.Resources.Has(salary)) {
                        if (instance.Resources.Has(salary, 0.3F)) {
                            changeLog.Add(-10, "visit.not.enough.salary.half");
                        } else
                            changeLog.Add(-20, "visit.not.enough.salary");
                    } else
                        changeLog.Add(50, "visit.enough.salary");

                    instance.Spend(salary);
                });
            }

            int inspectRequired = 0;

            // apply needs changes
            foreach (var resource in Resources) {
                if (resource.Type.Unnecessary) continue;
                if (resource.IsAsLevel) continue;
                if (resource.Type.Required) {
                    if (resource.IsVeryNeed()) inspectRequired++;
                } else {
                    if (resource.IsVeryNeed()) {
                        var deltaBadChange = -1;
                        if (objectEffects.Has(resource.Type)) deltaBadChange = -3;

                        changeLog.Add(
                            deltaBadChange,
                            "visit.resource.not.enough." + resource.Type.Name.ToLowerInvariant()
                        );
                    } else {
                        changeLog.Add(
                            1,
                            "visit.resource.enough." + resource.Type.Name.ToLowerInvariant()
                        );
                    }

                    // worker if no inspected
                    if (!haveContract && !Inspected && resource.Type.Required &&
                        Common.GameRandom.Default.IsTrue(0.33f)) {
                        resource.Set(resource.Type.Min);
                    }
                }
            }

            // For example, two unmet required needs add -40.
            if (inspectRequired > 0) {
                changeLog.Add(-1 * (inspectRequired * 20), "visit.resource.inspection.is.not.done");
            }
            
            try {
                // The sleeping path returns from inside the try. The finally block still writes
                // the patience log, but the violator bonus and log pruning below are skipped.
                if (IsSleeping() || stationController.TryGotoSleep()) {
                    var effects = new GameResources();
                    Nature.ApplyEffects(effects, PersonaTraitEffectKind.SLEEP_EFFECT);
                    Resources.Inc(effects, true,
                        new GameResourceChangeLogRequest(ResourcesChangeLog, "sleep.effect"));

                    return true;
                } else {
                    var noSleepEffects = new GameResources();
                    Nature.ApplyEffects(noSleepEffects, PersonaTraitEffectKind.NO_SLEEP_EFFECT);
                    Resources.Inc(noSleepEffects, true,
                        new GameResourceChangeLogRequest(ResourcesChangeLog, "no.sleep.effect"));

                    universe.Get.Rating.SpawnByReasonAndAdd(this, "NoSleep");
                }
            } finally {

                var patience = Deps.Story.Apply(story => story.PatienceResource, null);

                // Logged only for a non-zero sum on a persona that holds the patience resource.
                // The log is linked to Resources only for this entry.
                if (changeLog.Sum != 0 && patience != null && Resources.Has(patience)) {
                    // add log
                    ResourcesChangeLog.Link(Resources);
                    ResourcesChangeLog.Add(patience, changeLog);
                    ResourcesChangeLog.Unlink();
                }
            }

            // increase patience of violators
            if (Nature.Traits.Any(it => it.Violator)) {
                var patienceResource = Deps.Story.Apply(story => story.PatienceResource, null);
                if (patienceResource) {
                    var vals = Common.GameRandom.Default.Range(40, 60);
                    Resources.Inc(patienceResource, vals);
                }
            }

            ResourcesChangeLog.RemoveOlderBeforeYesterday();

            return true;
        }

        /// <summary>
        /// Always-on-station and pending visits keep going without spending days. For example,
        /// VisitDays 1 becomes 0 and the visit stays. From 0 it becomes -1, IsVisitMustToOut
        /// reports true and the method returns false. The audit is cleared only on days the visit
        /// survives.
        /// </summary>
        public bool GotoNextDay() {
            if (IsOver) return false;
            if (Nature.IsAlwaysOnStation() ||
                State == GamePersonaVisitState.PENDING) return true;

            if (VisitDays <= -1) return true;
            VisitDays -= 1;

            InspectIgnored = true;

            if (IsVisitMustToOut()) {
                return false;
            }
            
            Audit.Clear();

            return true;
        }

        /// <summary>
        /// Keeps the side flagged invalid, or the right side when the left is not flagged. It
        /// returns true only the first time a field is reported.
        /// </summary>
        public bool TriggerFoundInvalidData(ComparableTarget left, ComparableTarget right) {
            var fieldHasInvalid = left.isInvalid ? left : right;
            if (!_foundInvalidData.ContainsKey(fieldHasInvalid.field)) {
                _foundInvalidData[fieldHasInvalid.field] = fieldHasInvalid;
                return true;
            }

            return false;
        }

        public void TriggerStartVisit() {
            if (_visitScript) _visitScript.OnStartVisit(this);
        }

        /// <summary>
        /// Without a script, visits, accepts and rejects are allowed by default.
        /// </summary>
        public bool TriggerVisit() {
            if (!_visitScript) return true;
            return _visitScript.OnVisit(this);
        }

        void TriggerFinishedVisit(bool accepted) {
            if (_visitScript) _visitScript.OnFinishedVisit(this, accepted);
        }

        public bool TriggerStartReject() {
            return !_visitScript || _visitScript.OnStartReject(this);
        }

        public bool TriggerStartAccept() {
            return !_visitScript || _visitScript.OnStartAccept(this);
        }

        void Spend(GameResources resources) {
            universe.OnExists(instance =>
                instance.Protagonist.Earn(resources)
            );
        }


        /// <summary>
        /// Throws on a null target or an already active session. An object-less target starts
        /// through its goal. An object target never starts while CHECKING. On success, lift
        /// requests are dropped, the session runs for the goal's time, the visit moves to the
        /// target block, triggers fire, and the view starts; a missing view throws when withView is
        /// set. On failure any object session left behind is removed.
        /// </summary>
        public void StartSession(GamePersonaTarget target, bool withView = true) {
            if (target == null) throw new ArgumentNullException(nameof(target));
            if (Session.Activated)
                throw new Exception($"Session already started for {Session.Object}, {this}");

            if (target != CurrentTarget) SetTarget(target);

            var started = target.Object == null
                ? target.Goal.StartSession(this, target)
                : State != GamePersonaVisitState.CHECKING && StartSessionForObject(target.Object, target.Goal);

            if (started) {
                // { remove lift requests }
                if (Dependency.TryGet(out GameSpaceStation station)) {
                    station.EachLift(lift => lift.RemoveRequest(this));
                }

                var timeInDay = target.Goal.GetSessionTimeFor(this, target);
                Session.Start(timeInDay, target);

                // go to any block
                if (target.Block != null) {
                    ToStation(target.Block);
                }
                
                // start notification..
                Deps.TriggerManager.OnExists(instance => instance.StartVisitSession(this, target));

                if (withView) {
                    if (!Result.MiniView) {
                        throw new Exception("Cannot start session with view without Persona Mini View");
                    }

                    if (target.Object != null && !target.Object.View) {
                        throw new Exception("Cannot start session with view without Object Mini View");
                    }

                    Result.MiniView.StartSession(CurrentTarget, false);
                }

                if (Result.MiniView) {
                    Result.MiniView.RefreshNavigationInWorld();
                }
            } else {
                target.Object?.RemoveSession(this);
            }
        }


        /// <summary>
        /// The block is set first so the visit stands at the object. The object is reserved unless
        /// the goal may share busy objects. If the goal refuses, the current target is marked
        /// completed. Fees go to the object, and temporary object effects are added here and
        /// subtracted again in EndSessionForObject. Exceptions are logged and count as failure.
        /// </summary>
        bool StartSessionForObject(StationObjectInfo objectInfo, AbstractStationGoal goal) {
            try {
                StationBlock = objectInfo.Block;

                if (!goal.CanUseBusyObjects) {
                    if (!objectInfo.AddSession(this))
                        return false;
                }

                var success = goal.StartSession(this, objectInfo);
                if (!success) {
                    CurrentTarget.MarkCompleted();
                    return false;
                }

                if (!goal.NoFee) {
                    var costs = goal.GetSessionCost(this, objectInfo);
                    if (costs.IsNotEmpty())
                        objectInfo.Earn(costs);
                }

                var tempEffs = CurrentTarget.Goal.GetTemporarySessionObjectEffects(this, objectInfo);
                if (tempEffs.IsNotEmpty())
                    objectInfo.Resources.Inc(tempEffs, false);

                return true;
            } catch (Exception e) {
                Debug.LogError("Failed to start session: " + e.Message);
                Debug.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// Nested try/finally blocks make sure the goal's End, the target's completion,
        /// Session.Finish and the view refresh run even when earlier steps throw. The partner
        /// visit's session is ended with withDependencies false, so the two visits do not keep
        /// ending each other.
        /// </summary>
        public void EndSession(bool withoutEffects = false, bool withDependencies = true) {
            if (!Session.Activated) return;

            var objectInfo = Session.Object;
            var goal = CurrentTarget?.Goal;

            try {
                // lets goal and object execute logic
                if (objectInfo != null) {
                    try {
                        goal?.EndSession(this, objectInfo);
                    } catch (Exception e) {
                        Common.Execution.LogException(e);
                    } finally {
                        EndSessionForObject(
                            objectInfo,
                            withView: true,
                            withoutEffects
                        );
                    }
                }

                // this session ended...
                // and dependent (goal) visit ended.
                if (Session.Visit != null) {
                    if (withDependencies
                        && Session.Visit.Session.Activated
                        && Session.Visit.Session.Visit == this) {
                        Session.Visit.EndSession(withoutEffects, false);
                    }
                }
            } finally {
                // end current goal session anyway..
                try {
                    goal?.End(this);
                } finally {
                    CurrentTarget?.MarkCompleted();

                    Session.Finish();

                    // next goal can be pointed by the object session spec
                    try {
                        // Session.Finish has already run, so StartSession does not throw on an
                        // active session. A chained goal starts only with effects enabled, a
                        // session goal on the object spec and a goal different from the current
                        // one.
                        if (!withoutEffects
                            && objectInfo != null
                            && goal != null
                            && !goal.NoSessionEffects
                            && objectInfo.Type.SessionSpec.Goal != string.Empty) {
                            var newGoal = Goals.FindGoal(objectInfo.Type.SessionSpec.Goal);
                            if (newGoal != null
                                && goal != newGoal) {
                                var newTarget = new GamePersonaTarget(objectInfo, newGoal);
                                SetTarget(newTarget);
                                StartSession(newTarget);
                            }
                        }
                    } finally {
                        if (Result.MiniView) {
                            Result.MiniView.RefreshNavigationInWorld();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each effect block runs through RunSafe, so a failure there still lets the object
        /// session, view and block be released. Temporary effects are undone first. Persona and
        /// object effects and the object's random trait changes apply only when effects are
        /// allowed. A trait is added only if it does not conflict with the nature, and each change
        /// shows a thought for 15 ticks.
        /// </summary>
        void EndSessionForObject(StationObjectInfo objectInfo,
            bool withView = true,
            bool withoutEffects = false) {
            if (CurrentTarget != null)
                RunSafe(() => {
                    var tempEffs = CurrentTarget.Goal.GetTemporarySessionObjectEffects(this, objectInfo);
                    if (tempEffs.IsNotEmpty()) objectInfo.Resources.Dec(tempEffs);
                });

            if (CurrentTarget != null && !CurrentTarget.Goal.NoSessionEffects && !withoutEffects)
                RunSafe(() => {
                    var personaSessionEffect =
                        CurrentTarget.Goal.GetSessionResourceEffects(this, objectInfo);

                    var objectSessionEffect = CurrentTarget.Goal.GetSessionObjectEffects(this, objectInfo);

                    // apply resources changes
                    PutResources(personaSessionEffect, "object.session.effect", objectInfo.Uid);
                    objectInfo.Resources.Inc(objectSessionEffect, true);

                    foreach (var trait in objectInfo.Type.SessionSpec.Traits) {
                        if (!Common.GameRandom.Default.IsTrue(trait.Chance)) continue;
                        switch (trait.Operation) {
                            case StoryStationObjectSessionTraitOperation.ADD:
                                if (Nature.HasConflictFor(trait.Trait)) continue;

                                Nature.AddTrait(trait.Trait, this, trait.LifeTime);
                                Think(new GamePersonaVisitThink(trait.Trait.Icon, trait.Trait.Title + " +", 15));
                                break;
                            case StoryStationObjectSessionTraitOperation.REMOVE:
                                Think(new GamePersonaVisitThink(trait.Trait.Icon, trait.Trait.Title + " -", 15));
                                Nature.RemoveTrait(trait.Trait, this);
                                break;
                        }
                    }
                });

            objectInfo.RemoveSession(this);

            if (withView
                && Result != null
                && Result.MiniView) {
                Result.MiniView.EndSession();
            }

            Session.Object = null;

            if (withView
                && objectInfo.View) {
                objectInfo.View.Refresh();
            }

            RefreshStationBlock();
        }

        /// <summary>
        /// Restarts the visit clock at the current time along with the new day count.
        /// </summary>
        public void DetermineVisitDays() {
            _startDate = universe.Get.Now;
            VisitDays = _visitScript.DetermineVisitDays(this);
        }

        /// <summary>
        /// The negated reward without the document modifier; for example, a resource worth 10
        /// becomes -10.
        /// </summary>
        public GameResources GetInspectPenaltyReward() {
            var bonusDocuments = GetInspectReward(false);
            bonusDocuments.Mul(-1);
            return bonusDocuments;
        }

        /// <summary>
        /// Called after visit has been summoned.
        /// The visit is in station or in spaceship.
        /// Before station integration stuff must calcaulte
        /// reward amount by own results. That means decrease or increase
        /// reward if inspector admire specimen too.
        /// </summary>
        public GameResources GetInspectReward(bool withDocuments = true) {
            // Empty unless a required need is pending. The faker's base reward gets the
            // protagonist's and then the persona's award effects, added as values before factors
            // are applied. The document modifier comes next, then the storyteller's change, and
            // finally only positive entries are kept.
            if (!Resources.HasRequiredNeedResource()) {
                return new GameResources();
            }

            var reward = faker.Get.GenerateInspectReward(this);
            Deps.Protagonist.OnExists(instance => {
                reward.Inc(instance.Visit.Nature.FindEffectValues(PersonaTraitEffectKind.AWARD_EFFECT), false);
                reward.ApplyEffectFactors(
                    instance.Visit.Nature.FindEffectFactors(PersonaTraitEffectKind.AWARD_EFFECT));
            });

            reward.Inc(Nature.FindEffectValues(PersonaTraitEffectKind.AWARD_EFFECT), false);
            reward.ApplyEffectFactors(Nature.FindEffectFactors(PersonaTraitEffectKind.AWARD_EFFECT));

            _ = Documents.FoundInvalidCount;

            if (withDocuments) {
                var documentsModifier = Documents.CalculateReward(this);
                reward.Inc(documentsModifier, false);
            }

            GameStoryteller.Get().ModifyInspectionReward(reward, this);

            return reward.Filtered(resource => resource.Value > 0);
        }

        public bool IsAbleToInspect() {
            return !IsFree;
        }

        public IInspectable GetInspectable() {
            return this;
        }

        public string GetInspectedTitle() {
            return FullName;
        }

        public string GetInspectedDescription() {
            return null;
        }

        public Sprite GetInspectedImage() {
            return Result.SelfPhoto.Get;
        }

        public object GetPositionForCameraTarget() {
            return Result?.MiniView;
        }


        /// <summary>
        /// The block is refreshed first so the saved block uid matches the view's position. Without
        /// a Result, resources are saved empty and the position and scale fall back to zero and
        /// one. Customization is stored only for characters with a result, and configuration only
        /// for configurable species.
        /// </summary>
        public GamePersonaVisitData ToData() {
            RefreshStationBlock();
            var instance = new GamePersonaVisitData {
                Uid = Uid,
                CustomName = CustomName,
                Flags = (int)Flags,
                IsOut = _out,
                State = State,
                Inspected = Inspected,
                Seed = (uint?)Result?.Seed ?? 0U,
                // static parameters but may be changed during visit
                Race = Race,
                Character = Character,
                VisitDays = VisitDays, // dynamic
                VisitScript = AbstractVisitScript.Expr(_visitScript),
                DefaultInvalidLevel = DefaultInvalidLevel,
                //
                Session = Session.ToData(),
                StationPlaceWhere = StationPlaceWhere,
                // dynamic but which can be recovered
                WorldPosition = Result == null || Result.MiniView == null
                    ? Vector2.zero
                    : (Vector2)Result.MiniView.Transform.position,
                WorldLocalScale = Result == null || Result.MiniView == null
                    ? new Vector2?(Vector2.one)
                    : new Vector2?(Result.MiniView.Transform.localScale),
                StationBlockUid = StationBlock?.Uid,

                Resources = Result == null
                    ? new GameResources()
                    : Resources,
                ResourcesChangeLog = ResourcesChangeLog,
                CurrentTarget = CurrentTarget?.ToData(),
                Nature = Nature.ToData(),
                Tags = _tags.ToList(),
                Data = new Dictionary<string, object>(_data),
                StartDate = _startDate,
                IsOver = IsOver,
                OverReason = OverReason,
                //
                WorldEntity = WorldEntity
            };

            instance.Customization = Character == null || Result == null ? null : new GamePersonaVisitDataCustomization {
                ResultParams = Result.Params
            };

            instance.Configuration = !Race.Species.Appearance.Configurability.IsConfigurable() ? null : new GamePersonVisitDataConfiguration {
                Skin = Result?.Params.skin ?? 0
            };

            return instance;
        }

        /// <summary>
        /// The state, over flags and start date are restored even without a Result; everything else
        /// needs one. The view is placed only for live ON_STATION visits and hidden otherwise. An
        /// object session is resumed only if the object is found and either allows busy use or
        /// accepts the queue and session. A visit session needs the partner visit uid. Without
        /// either, the target is re-applied through the controller.
        /// </summary>
        public void LoadData(GamePersonaVisitData data) {
            State = data.State;
            IsOver = data.IsOver;
            OverReason = data.OverReason;

            _startDate = data.StartDate;

            if (Result == null) return;
            var view = Result.MiniView;

            if (!_out
                && State == GamePersonaVisitState.ON_STATION) {
                view.Setup(data.WorldPosition, data.WorldLocalScale);
            } else {
                view.gameObject.SetActive(false);
            }

            if (universe.Get.SpaceStation.TryGetBlockByUid(data.StationBlockUid, out var block))
                StationBlock = block;

            if (!_out
                && State == GamePersonaVisitState.ON_STATION) {
                if (data.CurrentTarget is { Goal: { } }) {
                    CurrentTarget = new GamePersonaTarget(data.CurrentTarget);
                }

                var goal = CurrentTarget?.Goal;

                if (data.Session.Activated
                    && data.Session.ObjectUid != null
                    && CurrentTarget != null) {
                    // OBJECT SESSION
                    if (universe.Get.SpaceStation.TryGetObjectByUid(data.Session.ObjectUid,
                            out var objInfo)
                        && goal != null
                        && (goal.CanUseBusyObjects || objInfo.AddQueue(this) && objInfo.AddSession(this))) {
                        Session.Activated = true;
                        Session.Object = objInfo;

                        view.StartSession(CurrentTarget);
                    }
                } else if (data.Session.Activated
                           && data.Session.VisitUid != null
                           && CurrentTarget != null) {
                    // VISIT SESSION
                    if (universe.Get.Migration.TryGetVisitByUid(data.Session.VisitUid, out var anotherVisit)) {
                        Session.Activated = true;
                        Session.Visit = anotherVisit;

                        view.StartSession(CurrentTarget);
                    }
                } else {
                    ApplyTarget(CurrentTarget);
                }

                RefreshStationBlock();
            }
        }

        public override string ToString() {
            return "{"
                   + (Race ? " race=" + Race.Name + " " : "")
                   + (Character ? " character=" + Character.GetName() + " " : "")
                   + (Result != null ? $" seed={Result.Seed} " : "")
                   + "}";
        }

        /// <summary>
        /// Falls back to the cursor's world position when no mini view exists.
        /// </summary>
        public Vector2 GetHudPosition() {
            if (Result == null || !Result.MiniView) return Common.Input.UniInput.CursorWorldPosition;
            return Result.MiniView.HudPosition;
        }

        /// <summary>
        /// Documents are prepared with typos first, then any session ends without effects. The
        /// target is cleared and ToCheck also cancels an over state before the universe switches to
        /// checking mode.
        /// </summary>
        public void Inspect() {
            Documents?.Actualize();
            Documents?.MakeTypos();
            Deps.TriggerManager.OnExists(instance => instance.InspectVisit(this));

            EndSession(withoutEffects: true);

            CurrentTarget = null;

            // trigger phrase on start visit..
            ToCheck();

            Deps.Universe.OnExists(instance => {
                instance.ToMode(GameUniverseMode.CHECKING);
            });
        }

        /// <summary>
        /// Characters, non-visitors and personas with any trait that disables work contracts are
        /// excluded.
        /// </summary>
        public bool IsCanBeCoWorkerFor(WorkSpec spec) {
            if (IsCharacter) return false;

            if (!IsVisitor) return false;

            foreach (var trait in Nature.Traits) {
                if (trait.DisableWorkContracts) return false;
            }

            return true;
        }


        public bool IsKickedOut => Nature.HasGoal(Goals.KICK_OUT);

        /// <summary>
        /// Visitor personas that are not characters, co-workers, kicked out or over can be kicked.
        /// </summary>
        public bool IsCanBeKicked => !IsKickedOut && !IsOver && IsVisitor && !IsCoWorker && Character == null;

        public bool IsCanToTalk => Character == null && IsVisitor && !IsKickedOut;


        public bool IsViolator {
            get {
                return Nature.Traits.Any(it => it.Violator);
            }
        }

        /// <summary>
        /// Adding the KICK_OUT goal is what makes IsKickedOut true afterwards.
        /// </summary>
        public void KickOut() {
            Audit.Record("KickOut");
            EndSession(withoutEffects: true);
            Nature.AddGoal(Goals.KICK_OUT);
        }

        /// <summary>
        /// Returns int.MaxValue when either position is unknown. Otherwise the world distance is
        /// converted to pixels and rounded.
        /// </summary>
        public int DistanceTo(GamePersonaVisit visit) {
            if (WorldPosition == null || visit.WorldPosition == null) return int.MaxValue;
            return Mathf.RoundToInt(Vector2.Distance((Vector2)WorldPosition, (Vector2)visit.WorldPosition)
                                    * VectorExtension.PixelPerUnit);
        }


        /// <summary>
        /// Builds tooltip lines, and empty strings are filtered out at the end, while " " spacer
        /// lines remain. The needs and reward section appears only outside CHECKING for inspectable
        /// visits, and it computes the inspection reward each time.
        /// </summary>
        public string ToRichText() {
            var title = RichTexts.Icon(Race.Icon) + " " + RichTexts.Bolded(GetInspectedTitle());
            if (Character) title += " " + RichTexts.Colored(Character.Title, Color.yellow);

            var traitsList = RichTexts.Links(Nature.PublicTraits,
                delimiter: "  ", onlyFirst: false);

            var texts = new List<string> {
                title,
                traitsList == "" ? "" : "traits.what.label".T(traitsList)
            };

            if (Session.Activated) {
                if (CurrentTarget?.Goal != null) {
                    var objectTitle = Session.Title ?? StationBlock.GetInspectedTitle();
                    texts.Add("visit.now.what.label"
                        .T(RichTexts.Colored(CurrentTarget.Goal.Configuration.ActivatedTitle, Colors.LightGray),
                            RichTexts.Colored(objectTitle, Colors.LightGray)));
                }
            } else {
                if (CurrentTarget?.Goal != null) {
                    texts.Add(
                        "visit.goingto.what.label"
                            .T(RichTexts.Colored(CurrentTarget.Goal.Configuration.Title, Colors.LightGray)));
                }
            }

            if (WorkContract != null) {
                texts.Add(" ");
                texts.Add(RichTexts.Icon("exclamation-mark") + " " + "visit.job.contract.what.label"
                    .T(RichTexts.Icon(WorkContract.Spec.Icon) + " " + RichTexts.Bolded(WorkContract.Spec.Title)));
                texts.Add(
                    "visit.job.salary.every.day.label".T(RichTexts.Links(WorkContract.Salary, "  ", onlyFirst: false)));
            }

            if (State != GamePersonaVisitState.CHECKING) {
                if (Resources.HasRequiredNeedResource() && IsCanToInspect) {
                    texts.Add(" ");
                    var needList = RichTexts.Links(Resources.FindRequiredNeedResourceTypes(), "  ", onlyFirst: false,
                        converter: linkable => ((StoryResource)linkable).Title);
                    texts.Add(RichTexts.Icon("exclamation-mark") + " " + "visit.needs.for.label".T());
                    texts.Add("  " + needList);

                    texts.Add(
                        "visit.inspection.award.what.label"
                            .T(RichTexts.Links(GetInspectReward(true), "  ", onlyFirst: false))
                    );
                }
            }

            Deps.Story.OnExists(instance => {
                if (!IsCharacter
                    && instance.PatienceResource
                    && Resources.TryGet(instance.PatienceResource, out var patienceResource)) {
                    texts.Add(" ");

                    texts.Add(
                        RichTexts.Bolded(RichTexts.Link(patienceResource))
                        + " "
                        + patienceResource.Type.Title
                    );
                }
            });

            if (IsWorker) {
                var droneInitText = WorkerStationVisitController.GetDroneBehaviourRichText(this);
                texts.Add(" ");
                texts.Add(droneInitText);
            }

            return string.Join("\n", texts.Where(it => !string.IsNullOrEmpty(it)));
        }


        public bool SayPhrase(string phraseGroupName, Action onComplete = null) {
            return Speech.SayPhrase(phraseGroupName, this, onComplete);
        }


        /// <summary>
        /// Picks the first nearby object that is working, empty and tagged "isolator". It cancels
        /// any contract, ends the current session without effects, starts an isolation session
        /// there and arrests the persona. Returns null and changes nothing when no isolator is
        /// found. Needs StationBlock.
        /// </summary>
        public StationObjectInfo MoveToIsolator() {
            var isolator = StationBlock
                .FindNearObjects()
                .Where(it => it.IsAbleToWorking)
                .Where(it => it.IsEmpty)
                .FirstOrDefault(it => it.Type.HasTag("isolator"));

            if (isolator != null) {
                WorkContract?.Cancel();
                EndSession(withoutEffects: true);

                var target = new GamePersonaTarget(isolator, Goals.GO_TO_ISOLATION);
                StartSession(target);

                Arrest();

                return isolator;
            }

            return null;
        }

        /// <summary>
        /// Adds the Arrested trait when it is defined, which IsArrested then reports.
        /// </summary>
        public void Arrest() {
            var arrestTrait = PersonaTrait.ByName("Arrested");
            if (arrestTrait)
                Nature.AddTrait(arrestTrait, this, 0);
        }

        #endregion
    }
}
