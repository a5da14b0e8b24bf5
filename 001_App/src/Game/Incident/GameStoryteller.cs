/*
 * Keeps the game's incident state and decides when new incidents are created, started, ended and
 * saved. Spawner specs from the content store are filtered by disable lists, per-spawner counters,
 * recent-spawn dates, context checks and probability rolls, then turned into GameIncident objects
 * that start in either the active list or the prototype list. Tick and TellForNewDay drive the
 * scheduled telling; when nothing was spawned they fall back to weighted incident makers kept
 * within a negative-score band. Started incidents get day, tick and cost-modifier callbacks
 * through their Impl. LoadData and ToData round-trip most of this state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Incident;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Trait;
using App.DB;
using App.DB.Data;
using App.DB.Support;
using App.Game.Incident.Maker;
using App.Game.Radio;
using App.Game.Support;
using App.Game.Violation;
using App.Systems;
using Common;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.Unity.Ext;
using Common.UX;
using UnityEngine;
using AbstractIncidentFactory = App.Game.Incident.Maker.AbstractIncidentFactory;
using Dependency = Common.DI.Dependency;

namespace App.Game.Incident {
	/// <summary>
	///     To generate (tell) and store incidents.
	/// </summary>
	public class GameStoryteller : ILoadableData<GameStorytellerData> {
		/// <summary>
		/// Running balance of maker results, added to by TellViaMaker and TellAboutOther;
		/// TellAboutOther skips makers whose average would push it outside the range -2 to 2.
		/// </summary>
		private float negativeScore;
		/// <summary>
		/// Active incidents in insertion order, in any state; entries leave only through
		/// EndIncident, which needs STARTED, or through NewDay's expiry check.
		/// </summary>
		private readonly List<GameIncident> incidents = new List<GameIncident>();
		/// <summary>
		/// Inactive incidents made with prototype = true; they are not counted per spawner until
		/// BeginIncident moves them over through AddToIncidents.
		/// </summary>
		private readonly List<GameIncident> prototypes = new List<GameIncident>();
		private readonly ISet<string> disabledIncidents = new HashSet<string>();
		/// <summary>
		/// Name prefixes, stored with the trailing '*' stripped by DisableIncidents; any spawner
		/// whose name starts with one of them is skipped.
		/// </summary>
		private readonly ISet<string> disabledIncidentsWithStarts = new HashSet<string>();
		/// <summary>
		/// Lower-cased owner names; while any entry is present, Tick does nothing.
		/// </summary>
		private readonly HashSet<string> locks = new HashSet<string>();
		/// <summary>
		/// Number of incidents each spawner name has put into the active list, used by the Amount
		/// limit in CanUseSpawner.
		/// </summary>
		private readonly IDictionary<string, int> incidentCounters = new Dictionary<string, int>();
		private readonly IDictionary<string, GameDate> lastIncidentSpawnDates = new Dictionary<string, GameDate>();
		/// <summary>
		/// Successful maker runs, appended in call order; IsIncidentMakerCalled scans them from
		/// newest to oldest and NewDay prunes old ones.
		/// </summary>
		private readonly List<GameStorytellerMakerCall> makerCalls = new List<GameStorytellerMakerCall>();
		/// <summary>
		/// Time the last incident began; the hourly fallback in TellForNewDay compares against it,
		/// and the empty value marks the first hourly pass.
		/// </summary>
		private GameDate lastIncidentDate = GameDate.Empty;
		/// <summary>
		/// Time of the last successful TellAboutOther; the hourly path waits at least 5 hours after
		/// it.
		/// </summary>
		private GameDate lastHourlyTellAboutOtherDate = GameDate.Empty;

		public static GameStoryteller Get() {
			return Deps.Storyteller.Get;
		}

		public IReadOnlyList<GameIncident> Incidents => incidents;

		/// <summary>
		/// Lazy query over the live list, so impl callbacks run from these loops must not add to or
		/// remove from incidents, or the List enumeration throws.
		/// </summary>
		private IEnumerable<GameIncident> startedIncidents {
			get { return incidents.Where(incident => incident.State == GameIncidentState.STARTED); }
		}


		/// <summary>
		/// Clears every collection first, so a null data argument leaves a fresh, empty
		/// storyteller. Dictionary.Add throws on a duplicate key, so counter and date keys in data
		/// must be unique.
		/// </summary>
		public void LoadData(GameStorytellerData data) {
			negativeScore = 0;
			locks.Clear();
			disabledIncidents.Clear();
			disabledIncidentsWithStarts.Clear();
			prototypes.Clear();
			incidents.Clear();
			makerCalls.Clear();
			incidentCounters.Clear();
			lastIncidentSpawnDates.Clear();

			if (data != null) {
				negativeScore = data.NegativeScore;
				data.Locks?.ForEach(it => locks.Add(it));
				data.DisableIncidents?.ForEach(it => disabledIncidents.Add(it));
				data.DisableIncidentsWithStars?.ForEach(it => disabledIncidentsWithStarts.Add(it));
				data.Incidents?.ForEach(it => incidents.Add(new GameIncident(it)));
				data.Prototypes?.ForEach(it => prototypes.Add(new GameIncident(it)));
				incidentCounters.Clear();
				data.IncidentCounters?.ForEach(it => incidentCounters.Add(it.Key, it.Value));
				lastIncidentSpawnDates.Clear();
				data.LastIncidentSpawnDates?.ForEach(it => lastIncidentSpawnDates.Add(it.Key, it.Value));
				data.MakerCalls?.ForEach(it => makerCalls.Add(it));
			}
		}

		public GameIncident NextNewIncident() {
			// First NEW incident in insertion order, or null when none is waiting.
			return incidents.FirstOrDefault(incident => incident.State == GameIncidentState.NEW);
		}

		public bool TryFindByUid(string uid, out GameIncident incident) {
			// Active incidents are searched before prototypes, so the active one wins if both
			// lists hold the same uid.
			incident = Incidents.Concat(prototypes).FirstOrDefault(it => it.Uid == uid);
			return incident != null;
		}

		/// <summary>
		/// The incident must still be NEW. Prototypes are stored without touching the spawner
		/// counters, while normal incidents are counted at once; Impl.Prepare runs after the
		/// incident is stored in either list.
		/// </summary>
		public void NewIncident(GameIncident incident, bool prototype = false) {
			if (incident.State != GameIncidentState.NEW) {
				throw new ArgumentException("incident must be NEW", nameof(incident));
			}
			incident.SelectedAnswer = -1;
			if (prototype) {
				prototypes.Add(incident);
			} else {
				AddToIncidents(incident);
			}
			incident.Impl?.Prepare();
			EditorDebug.Log($"INCIDENT New {incident}");
		}

		private void AddToIncidents(GameIncident incident) {
			// Removing from prototypes first keeps an incident from sitting in both lists when a
			// prototype is promoted.
			prototypes.Remove(incident);
			string spawnerName = incident.Spawner != null ? incident.Spawner.GetName() : null;
			// Incidents without a spawner are stored but not counted. For a spawner's first
			// incident the counter goes from 0 to 1 and its last spawn date becomes now.
			if (spawnerName != null) {
				if (!incidentCounters.ContainsKey(spawnerName)) {
					incidentCounters[spawnerName] = 0;
				}
				incidentCounters[spawnerName]++;
				lastIncidentSpawnDates[spawnerName] = GameDate.Now;
			}
			incidents.Add(incident);
		}

		/// <summary>
		///     Starts an incident spawner with a specified name.
		/// </summary>
		public GameIncident SpawnIncident(string spawner) {
			// The spec is looked up by name through the content store; when none is found, a
			// warning is logged and null is returned.
			var spec = Dependency.Apply<IncidentSpawnerSpec, ContentStore>(instance => instance.Find<IncidentSpawnerSpec>(spawner, true));
			if (spec != null) {
				return SpawnIncident(spec);
			}
			Debug.LogWarning("Incident spawner '" + spawner + "' not found");
			return null;
		}

		/// <summary>Starts an incident spawner with a specified one.</summary>
		/// <param name="source">
		///     De facto it could be <see cref="GamePersonaVisit" /> or
		///     <see cref="GameSpaceStation.StationObjectInfo" /> or <see cref="GameSpaceStation.StationBlockInfo" /> or
		///     <c>null</c>.
		/// </param>
		public GameIncident SpawnIncident(IncidentSpawnerSpec spawner, bool prototype = false, object source = null) {
			// Creates the incident from the spec and then registers it as NEW, as a prototype or
			// as an active incident.
			var incident = CreateIncident(spawner, source);
			if (incident != null) {
				NewIncident(incident, prototype);
				return incident;
			}
			return null;
		}

		/// <summary>Gets an amount of incidents of a specified spawner by its name.</summary>
		public int GetIncidentAmount(string spawnerName) {
			// Spawners that never produced an active incident report 0.
			return incidentCounters.TryGetValue(spawnerName, out int amount) ? amount : 0;
		}

		/// <summary>Gets an amount of incidents of a specified spawner.</summary>
		public int GetIncidentAmount(IncidentSpawnerSpec spawner) {
			if (spawner == null) {
				return 0;
			}
			return GetIncidentAmount(spawner.GetName());
		}

		/// <summary>Gets a date of last incident of a specified spawner by its name.</summary>
		public GameDate? GetLastIncidentSpawnDate(string spawnerName) {
			// Null means the spawner has never put an incident into the active list.
			return lastIncidentSpawnDates.TryGetValue(spawnerName, out GameDate data) ? data : null;
		}

		/// <summary>Gets a date of last incident of a specified spawner.</summary>
		public GameDate? GetLastIncidentSpawnDate(IncidentSpawnerSpec spawner) {
			if (spawner == null) {
				return null;
			}
			return GetLastIncidentSpawnDate(spawner.GetName());
		}

		/// <summary>Checks if a specified spawner can start an incident.</summary>
		public bool CanSpawnIncident(IncidentSpawnerSpec spawner) {
			// Checks are ordered from cheap to costly: frequency and amount limits, then the
			// spec's context, then the implementation's own veto. With no implementation created,
			// the spawner is allowed.
			if (!CanUseSpawner(spawner)) {
				return false;
			}
			if (spawner.Context != null && !spawner.Context.IsTrue(null)) {
				return false;
			}
			return IncidentImpls.Create(spawner.Impl, null)?.CanSpawn(spawner) ?? true;
		}

		public bool CanUseSpawner(IncidentSpawnerSpec spawner) {
			// With OncePerDays = 7, a spawner last used 7 days ago is still blocked, because
			// HasAnyIncidentAtLastDays only clears when the difference is greater than the limit.
			if (spawner.OncePerDays > 0 && HasAnyIncidentAtLastDays(spawner, spawner.OncePerDays)) {
				return false;
			}
			// Amount 0 or less means no limit; with Amount 3 and three counted incidents, the
			// spawner is refused.
			if (spawner.Amount > 0) {
				int amount = spawner.Amount;
				if (GetIncidentAmount(spawner) >= amount) {
					return false;
				}
			}
			return true;
		}

		private GameIncident CreateIncident(IncidentSpawnerSpec spawner, object source = null) {
			// Each list-valued field of the spec gets a random pick. An empty or null Delay gives
			// 0, Duration gives 1, and Description gives an empty string.
			var incident = new GameIncident {
				Spawner = spawner
				, ShowType = spawner.ShownType
				, ShowTypeOption = GameRandom.Default.OneOfOrDefault(spawner.ShownTypeOption)
				, EndAfterShow = spawner.EndAfterShow
				, ShowTime = spawner.ShowTime
				, Delay = (spawner.Delay?.Length ?? 0) == 0 ? 0 : GameRandom.Default.OneOf(spawner.Delay)
				, Duration = (spawner.Duration?.Length ?? 0) == 0 ? 1 : GameRandom.Default.OneOf(spawner.Duration)
				, Title = GameRandom.Default.OneOfOrDefault(spawner.Title)
				, SubTitle = GameRandom.Default.OneOfOrDefault(spawner.SubTitle)
				, Icon = spawner.Icon
				, Description = (spawner.Description?.Length ?? 0) == 0 ? "" : GameRandom.Default.OneOf(spawner.Description)
				, Image = GameRandom.Default.OneOfOrDefault(spawner.Image)
				, NewsText = spawner.NewsText
				, SelectedAnswer = -1
				, DifficultLevel = spawner.DufficultLevel
				, WowEffectLevel = spawner.WowEffectLevel
				, BeginAction = spawner.BeginAction
				, EndAction = spawner.EndAction
				, Context = spawner.Context
				, EndContext = spawner.EndContext
			};
			// source itself
			switch (source) {
				// Only these three source kinds are recorded, as their Uid plus a type tag; any
				// other non-null source throws.
				case GamePersonaVisit visit:
					incident.Source = visit.Uid;
					incident.SourceType = "Visit";
					break;
				case GameSpaceStation.StationObjectInfo stationObjectInfo:
					incident.Source = stationObjectInfo.Uid;
					incident.SourceType = "StationObject";
					break;
				case GameSpaceStation.StationBlockInfo stationBlockInfo:
					incident.Source = stationBlockInfo.Uid;
					incident.SourceType = "StationBlock";
					break;
				default: {
					if (source != null) {
						throw new ArgumentException("Not supported source type", nameof(source));
					}
					break;
				}
			}
			// initiator params
			if (spawner.Initiator != null) {
				incident.Initiator = new GameIncidentInitiator {
					Character = GameRandom.Default.OneOfOrDefault(spawner.Initiator.Character)
					, IncomingName = GameRandom.Default.OneOfOrDefault(spawner.Initiator.IncomeName)
					, Race = GameRandom.Default.OneOfOrDefault(spawner.Initiator.Race)
				};
			}
			// answers
			if (spawner.Answers != null) {
				// An answer whose Probability is below 0.001 is always kept; otherwise it survives
				// a random roll. It must also pass its context check.
				incident.Answers = spawner.Answers.Where(spec => spec.Probability < 0.001f || GameRandom.Default.IsTrue(spec.Probability))
					.Where(spec => spec.Context == null || spec.Context.IsTrue(null))
					.Select(spec => new GameIncidentAnswer {
							Title = GameRandom.Default.OneOf(spec.Title)
							, ResultText = spec.ResultText
							, Cost = spec.Cost == null ? new GameResources() : spec.Cost.GetRandom()
							, Cancel = spec.Cancel
							, Actions = spec.Actions
						}
					)
					.ToArray();
				var answers = incident.Answers;
				for (int i = 0; i < answers.Length; i++) {
					var answer = answers[i];
					// if such incident have a cancel answer by default what decrease its dufficult level
					// but if we can afford answer's cost then we decrease it one time more
					if (answer.Cancel) {
						incident.DifficultLevel -= 0.025f;
						if (Deps.Protagonist.Apply(instance => instance.Resources.Has(answer.Cost), false)) {
							incident.DifficultLevel -= 0.05f;
						}
					}
				}
			}
			// arguments
			if (spawner.Arguments != null) {
				foreach (IncidentSpawnerArgumentSpec argument in spawner.Arguments) {
					if (argument.Context == null || argument.Context.IsTrue(null)) {
						// Picks one value per argument by its kind. Unknown kinds give null and
						// are left out of Arguments, like arguments whose context is false.
						object value = argument.Kind switch {
							IncidentSpawnerArgumentKind.INT => (object)GameRandom.Default.OneOf(argument.ValueInt)
							, IncidentSpawnerArgumentKind.FLOAT => GameRandom.Default.OneOf(argument.ValueFloat)
							, IncidentSpawnerArgumentKind.BOOL => GameRandom.Default.OneOf(argument.ValueBool)
							, IncidentSpawnerArgumentKind.STRING => GameRandom.Default.OneOf(argument.ValueString)
							, IncidentSpawnerArgumentKind.STRINGS => GameRandom.Default.OneOf(argument.ValueStrings)
							, IncidentSpawnerArgumentKind.RESOURCES => argument.ValueResources.GetRandom()
							, _ => null
						};
						if (value != null) {
							incident.Arguments.Add(argument.Name, value);
						}
					}
				}
			}
			// day
			Dependency.OnExists(new DependencyExistsHandle<GameUniverse>(instance => {
					incident.CreatedDay = instance.DayLeft;
					incident.BeginDay = incident.CreatedDay;
				}
				)
			);
			// impl
			incident.Impl = IncidentImpls.Create(spawner.Impl, incident);
			return incident;
		}

		/// <summary>
		/// Only a STARTED incident can break. It stays in the incidents list as BREAKED until
		/// NewDay's expiry check removes it.
		/// </summary>
		public void BreakIncident(GameIncident incident) {
			if (incident.State != GameIncidentState.STARTED) {
				throw new Exception($"Cannot break not started incident, incident state = {incident.State}");
			}
			incident.State = GameIncidentState.BREAKED;
			incident.Impl?.Break();
			EditorDebug.Log($"INCIDENT Break {incident}");
		}

		/// <summary>
		/// A cancel answer ends the incident as CANCELED without starting it; any other answer,
		/// null included, starts it through BeginIncident, which needs the incident to be NEW. In
		/// both cases the impl callback and the answer's actions run afterwards.
		/// </summary>
		public void ChooseIncidentAnswer(GameIncident incident, GameIncidentAnswer answer) {
			// cancel the incidents choose
			if (answer != null && answer.Cancel) {
				incident.State = GameIncidentState.CANCELED;
				// The answer must be one of the incident's own answer objects; if it is not,
				// IndexOf gives -1 and this throws.
				incident.SelectedAnswer = Array.IndexOf(incident.Answers, answer);
				if (incident.SelectedAnswer < 0) {
					throw new Exception("Unknown answer, this incident hasn't this answer in answers");
				}
				incident.Impl?.Cancel(answer);
				EditorDebug.Log($"INCIDENT Cancel {incident}");
			}
			// usual choose
			else {
				BeginIncident(incident, answer);
			}
			// impl callback
			incident.Impl?.ChooseAnswer(incident, answer);
			// all actions
			if (answer?.Actions != null) {
				foreach (string action in answer.Actions) {
					DoAction(incident, action);
				}
			}
			// deprecated single action
			answer?.Action?.DoAction(null);
		}

		private void DoAction(GameIncident incident, string action) {
			// The only action name handled here; any other string throws, and the message names
			// the incident's spawner.
			if (action == "Flights.SkipAllToday") {
				Deps.Universe.OnExists(new DependencyExistsHandle<GameUniverse>(instance => instance.FlightBoard.SkipAllToday()));
				return;
			}
			throw new Exception("Unknown action - " + action + " in incident '" + incident.Spawner.GetName() + "'");
		}

		/// <summary>Removes a specified not NEW incident.</summary>
		public void RemovePrototype(GameIncident incident) {
			// Drops the incident from the prototype list only; counters and the active list are
			// not touched.
			prototypes.Remove(incident);
		}

		/// <summary>Sets a specified NEW incident to become started.</summary>
		public void BeginIncident(GameIncident incident, GameIncidentAnswer answer = null) {
			if (incident.State != GameIncidentState.NEW) {
				throw new Exception($"Cannot begin incident, it's not NEW, it's {incident.State}");
			}
			// A prototype is promoted here and counted against its spawner only at this point.
			if (prototypes.Contains(incident)) {
				AddToIncidents(incident);
			}
			incident.State = GameIncidentState.STARTED;
			// Without a GameUniverse, the BeginDay set at creation is kept.
			incident.BeginDay = Deps.Universe.Apply(
				it => it.DayLeft, incident.BeginDay
			);
			incident.SelectedAnswer = answer == null ? -1 : Array.IndexOf(incident.Answers, answer);
			incident.Impl?.Begin(answer);
			incident.BeginAction?.DoAction(null);
			// Recording this time makes the hourly fallback in TellForNewDay wait more than 4
			// hours after the latest start.
			lastIncidentDate = GameDate.Now;
			EditorDebug.Log($"INCIDENT Begin {incident}");
		}

		public void ModifyTaxOfDay(GameResources resources) {
			// Every started incident's impl may change the same resources object in turn, so the
			// effects stack in list order.
			foreach (GameIncident incident in startedIncidents) {
				incident.Impl?.ModifyTaxOfDay(resources);
			}
		}

		public void ModifyCostOf(GameResources cost, StoryStationObject contextObject) {
			foreach (GameIncident incident in startedIncidents) {
				incident.Impl?.ModifyCostOf(cost, contextObject);
			}
		}

		public void ModifyCostOf(GameResources cost, StoryStationBlock block, StoryStationBlockVariant blockVariant) {
			foreach (GameIncident incident in startedIncidents) {
				incident.Impl?.ModifyCostOf(cost, block, blockVariant);
			}
		}

		public void ModifyCostOfSession(
			GameResources cost, GameSpaceStation.StationObjectInfo objectInfo, GamePersonaVisit contextVisit
		) {
			foreach (GameIncident incident in startedIncidents) {
				incident.Impl?.ModifyCostOfSession(cost, objectInfo, contextVisit);
			}
		}

		public void ModifyInspectionReward(GameResources resources, GamePersonaVisit contextVisit) {
			foreach (GameIncident incident in startedIncidents) {
				incident.Impl?.ModifyInpectionReward(resources, contextVisit);
			}
		}

		public void ModifyUnlockedElements(ConcurrentHashSet<StoryElement> elements) {
			foreach (GameIncident incident in startedIncidents) {
				incident.Impl?.ModifyUnlockedElements(elements);
			}
		}

		public void Tick() {
			// While any lock is held, neither incident ticks nor hourly telling happen.
			if (IsLocked) {
				return;
			}
			foreach (GameIncident incident in startedIncidents) {
				incident.Impl?.Tick();
			}
			Deps.Universe.OnExists(
				new DependencyExistsHandle<GameUniverse>(
					instance => {
						// Because && binds tighter than ||, there are two cases. Minute 0 of an
						// hour that is neither the work start nor the finish hour, or minute 1 of
						// the start hour. With start 8 and finish 20, telling fires at 08:01,
						// 09:00 … 19:00, but not at 20:00.
						GameDate now = instance.Now;
						// tell incidents for a new hour
						if (
							now.Minute == 0 && instance.Story.WorkDayStartHour != now.Hour
							&& instance.Story.WorkDayFinishHour != now.Hour
							|| now.Minute == 1 && instance.Story.WorkDayStartHour == now.Hour
							&& instance.Story.WorkDayFinishHour != now.Hour
						) {
							Execution.RunSafe(
								() => {
									// in this screen names we'll show hourly incidents
									string[] screenNames = { "space_station" };
									// The array is never empty, so this branch depends only on
									// whether a Navigator exists. A busy navigator or another
									// screen skips this hour; without a navigator the hour is
									// always told.
									if (screenNames.Length > 0 && Navigator.Exists) {
										if (Navigator.Current.IsBusy) {
											return;
										}
										var screen = Navigator.Current.CurrentScreen;
										if (screenNames.Contains(screen.Name)) {
											TellForHour();
										}
									} else {
										TellForHour();
									}
								}
							);
						}

						// Evening incidents are told two hours before the finish hour, for example
						// at 18:00 when the day ends at 20. That hour also gets the hourly tell
						// above.
						if (now.Hour == instance.Story.WorkDayFinishHour - 2 && now.Minute == 0) {
							TellForNewDay(GameIncidentShowTime.EVENING);
						}
					}
				)
			);
		}

		public bool HasIncidentSpawnedBy(string spawner) {
			// True once at least one incident of this spawner has entered the active list.
			return incidentCounters.TryGetValue(spawner, out int count) && count > 0;
		}

		public bool IsAfterDaysOfIncident(string spawner, int days) {
			// Never-spawned spawners give false; otherwise the date difference must reach at least
			// days.
			GameDate? lastSpawnDate = GetLastIncidentSpawnDate(spawner);
			if (lastSpawnDate == null) {
				return false;
			}
			return GameDate.Now.Diff(lastSpawnDate.Value) >= days;
		}

		/// <summary>
		/// Checks if a specified spawner has spawned any incident at last days.
		/// </summary>
		public bool HasAnyIncidentAtLastDays(IncidentSpawnerSpec spawnerSpec, int days) {
			GameDate? lastSpawnDate = GetLastIncidentSpawnDate(spawnerSpec);
			if (lastSpawnDate == null) {
				return false;
			}
			// A difference equal to days still counts as recent; only a larger gap returns false.
			if (GameDate.Now.Diff(lastSpawnDate.Value) > days) {
				return false;
			}
			return true;
		}

		/// <summary>Starts incidents for a new hour.</summary>
		public void TellForHour() {
			TellForNewDay(GameIncidentShowTime.EVERY_HOUR);
		}

		/// <summary>Creates an incident via factories and starts it.</summary>
		public List<GameIncident> TellByFactories(AbstractIncidentFactory.Category category, int count = 1, bool prototype = false) {
			// Each factory of the category gets a weight of its AmountPer100, capped at 100.
			GameDice<AbstractIncidentFactory> dice = new GameDice<AbstractIncidentFactory>();
			GameIncidentMakers.Factories
				.Where(factory => factory.Categories.Contains(category))
				.ForEach(factory => dice.Facet(factory, Mathf.Min(100, factory.AmountPer100)));
			// quick checking
			if (dice.IsEmpty()) {
				return new List<GameIncident>();
			}
			// do produce per 100 loops
			var incidents = new List<GameIncident>();
			// avoid infinity loop
			int loopsLeft = 100;
			// A successful factory is removed from the dice, so each one makes at most one
			// incident per call, while failed factories stay and can be rolled again. With count 2
			// and factories A and B, A succeeds and is removed, then B succeeds and the loop
			// stops. At most 100 rolls are made.
			do {
				AbstractIncidentFactory factory = dice.Roll();
				IncidentProductionResult result = factory.Produce();
				// check the result
				if (result.IsMade) {
					NewIncident(result.Incident, prototype);
					incidents.Add(result.Incident);
					// remove the checked factory from dice if already enough made this iteration
					dice.RemoveFacet(factory);
					// if already enough made this loop then exit from this tell
					if (incidents.Count >= count || dice.IsEmpty()) {
						break;
					}
				}
				--loopsLeft;
			} while (loopsLeft > 0);
			return incidents;
		}

		/// <summary>
		///     Tells about incidents of a selected folder
		/// </summary>
		/// <param name="subFolder"></param>
		/// <param name="maxIncidents">
		///     Amount of maximal incidents to spawn. If the value is <c>0</c> then the spawner decides how
		///     many incidents will be made depending of spawners and their probability.
		/// </param>
		/// <param name="prototype">A marker for making a non-active incident.</param>
		/// <param name="showTime">
		///     <c>null</c> is for any show time, else only incidents of this show time are told.
		/// </param>
		/// <param name="source">Incidents initiator object. Could be <c>null</c>.</param>
		public List<GameIncident> TellBySubFolder(
			string subFolder, int maxIncidents = 0, bool prototype = false
			, GameIncidentShowTime? showTime = null, object source = null
		) {
			var newIncidents = new List<GameIncident>();
			Deps.ContentStore.OnExists(
				new DependencyExistsHandle<ContentStore>(
					contentStore => {
						// those incidents which already started as currently, they may conflict with new ones
						var nearIncidents = incidents
							.Where(it => it.Spawner != null)
							.Select(incident => incident.Spawner)
							.ToHashSet();
						// All filters, including the probability roll, are lazy. The
						// OrderByDescending below reads the whole sequence before the first spawn,
						// so every check sees the state as it was before this call. Probability
						// below 0.01 means always.
						IEnumerable<IncidentSpawnerSpec> spawners = contentStore
							.FindAll<IncidentSpawnerSpec>(subFolder)
							.Where(spec => !spec.Disabled)
							.Where(spec => !showTime.HasValue || spec.ShowTime == showTime.Value)
							.Where(spec => !disabledIncidents.Contains(spec.GetName()))
							.Where(spec => !disabledIncidentsWithStarts.Any(s => spec.GetName().StartsWith(s)))
							.Where(spec => !nearIncidents.Contains(spec))
							.Where(CanSpawnIncident)
							.Where(spec => spec.Probability < 0.01f || GameRandom.Default.IsTrue(spec.Probability));
						// Selection is random here; Weight only orders the chosen spawners. With
						// maxIncidents 2 and five eligible specs, two random specs are spawned,
						// heavier first.
						if (maxIncidents > 0) {
							// few incidents in random order
							spawners = spawners.Randomized().Take(maxIncidents);
						}
						// weight ordered incidents
						foreach (IncidentSpawnerSpec spec in spawners.OrderByDescending(spec => spec.Weight)) {
							GameIncident incident = SpawnIncident(spec, prototype, source);
							if (incident != null) {
								newIncidents.Add(incident);
							}
						}
					}
				)
			);
			// Stays empty when no ContentStore exists.
			return newIncidents;
		}

		/// <summary>
		///     Tells about new day incidents
		/// </summary>
		/// <param name="showTime">
		///     Show time of incidents to tell, <see cref="GameIncidentShowTime.MORNING" /> by default.
		/// </param>
		public void TellForNewDay(GameIncidentShowTime showTime = GameIncidentShowTime.MORNING) {
			var newIncidents = new List<GameIncident>();
			Deps.ContentStore.OnExists(
				new DependencyExistsHandle<ContentStore>(
					contentStore => {
						// Same exclusion as in TellBySubFolder, but this pass looks at every spec
						// in the store and filters on spec.name.
						var nearIncidents = incidents
							.Where(it => it.Spawner != null)
							.Select(incident => incident.Spawner)
							.ToHashSet();
						foreach (IncidentSpawnerSpec spec in contentStore.FindAll<IncidentSpawnerSpec>()
							.Where(spec => spec != null)
							.Where(spec => !spec.Disabled)
							.Where(spec => spec.ShowTime == showTime)
							.Where(spec => !disabledIncidents.Contains(spec.name))
							.Where(spec => !disabledIncidentsWithStarts.Any(s => spec.name.StartsWith(s)))
							.Where(spec => !nearIncidents.Contains(spec))
							.Where(CanSpawnIncident)
							.Where(spec => spec.Probability < 0.01f || GameRandom.Default.IsTrue(spec.Probability))
							.OrderByDescending(spec => spec.Weight)
						) {
							string spawnerName = spec.name;
							// Names starting with '_' are never spawned here. A name like
							// "Stories.Alpha.Intro" spawns only if the current story lists "Alpha"
							// in IncidentStories; other names pass freely.
							if (!spawnerName.StartsWith("_")) {
								if (
									!spawnerName.StartsWith("Stories.") || Deps.Story.Get.IncidentStories.Any(s => spawnerName
										.StartsWith("Stories." + s + "."))
								) {
									GameIncident incident = SpawnIncident(spec);
									if (incident != null) {
										newIncidents.Add(incident);
									}
								}
							}
						}
						// After the main pass, at most one incident of the same show time is added
						// from the "_Daily" sub folder.
						List<GameIncident> something = TellBySubFolder("_Daily", 1, showTime: showTime);
						newIncidents.AddRange(something);
					}
				)
			);

			// Morning and evening fall back to a maker incident only when nothing was spawned and
			// the radio is idle.
			if (showTime == GameIncidentShowTime.EVENING || showTime == GameIncidentShowTime.MORNING) {
				int itemCount = newIncidents.Count;
				bool radioIsBusy = Deps.Radio.GetOrDefault?.IsBusy ?? false;
				if (itemCount == 0 && !radioIsBusy) {
					TellAboutOther(showTime);
				}
			} else if (showTime == GameIncidentShowTime.EVERY_HOUR) {
				int itemCount = newIncidents.Count;
				bool radioIsBusy = Deps.Radio.GetOrDefault?.IsBusy ?? false;
				// The first hourly pass only starts the clocks. Later passes fall back to makers
				// when nothing was spawned, the radio is idle, and more than 4 hours have passed
				// since an incident began.
				if (lastIncidentDate.IsEmpty()) {
					lastIncidentDate = GameDate.Now;
					if (lastHourlyTellAboutOtherDate.IsEmpty()) {
						lastHourlyTellAboutOtherDate = GameDate.Now;
					}
				} else if (itemCount == 0 && !radioIsBusy) {
					if (GameDate.Now.DiffInHours(lastIncidentDate) > 4) {
						TellAboutOther(showTime);
					}
				}
			}
			// The arrest report comes only with the morning tell, after the incidents and any
			// fallback.
			if (showTime == GameIncidentShowTime.MORNING) {
				TellAboutArrestedViolators();
			}
		}

		private void TellAboutArrestedViolators() {
			var arrestedViolators = new List<GamePersonaVisit>();
			var arrestedNormalVisitors = new List<GamePersonaVisit>();
			Deps.Universe.OnExists(
				instance => {
					instance.Migration.Visits.ForEach(
						visit => {
							// Only visits that are arrested, not free and not over are reported,
							// split into violators and everyone else.
							if (!visit.IsArrested) {
								return;
							}
							if (visit.IsFree) {
								return;
							}
							if (visit.IsOver) {
								return;
							}
							if (visit.IsViolator) {
								arrestedViolators.Add(visit);
								return;
							}
							arrestedNormalVisitors.Add(visit);
						}
					);
				}
			);
			GameRadioSignalScript arrestedNormal = null;
			GameRadioSignalScript arrestedViolator = null;
			if (arrestedNormalVisitors.Count > 0) {
				// Each wrongly arrested visitor costs 500 money, so three give 1500. The amount is
				// charged only when the player confirms the option below.
				var penalty = GameResources.Of(StoryResource.Money, arrestedNormalVisitors.Count * 500);
				Deps.Economy.GetOrDefault?.ApplyChangesToCost(GameEconomy.Category.VIOLATOR_PENALTY, penalty);
				// Weights 1, 2, 3, 2 and 1 over nine make 0.5 the most likely value. The message
				// shows it multiplied by 100 and rounded, so 0.5 reads as 50.
				float patienceChange = new GameDice<float>().Facet(0.2f, 1).Facet(0.3f, 2).Facet(0.5f, 3).Facet(0.7f, 2)
					.Facet(1f, 1)
					.Roll();
				arrestedNormal = new GameRadioSignalScript {
					Messages = new[] {
						L18N.T_RandomOfSerial(
							"gm.incident.arrested.normal.visitors.what", 1, arrestedNormalVisitors.Select(
								it => it.FullName.Bolded() + " (" + RichTexts.Link(it.Race) + ")"
							)
							.JoinToString(", ")
						),
						L18N.T_RandomOfSerial("gm.incident.arrested.normal.visitors.penalty", 1, penalty.Links(), RichTexts.Bolded(Mathf.RoundToInt(patienceChange * 100f)))
					}
					, Options = new[] {
						GameRadioOptions.OkayAndDisconnect(
							context => {
								// Runs when the player confirms: each visit gets a MistakenArrest
								// rating and is disposed, then the penalty is spent.
								arrestedNormalVisitors.ForEach(
									visit => {
										Deps.Universe.OnExists(
											instance => instance.Rating.SpawnByReasonAndAdd(visit, "MistakenArrest", false)
										);
										visit.Dispose();
									}
								);
								Deps.Protagonist.GetOrDefault?.Spend(penalty);
							}
						)
					}
				};
				Deps.Economy.GetOrDefault?.AddCostChange(GameEconomy.Category.VIOLATOR_PENALTY, patienceChange, default(GameDate));
			}
			if (arrestedViolators.Count > 0) {
				GameResources award = new GameResources();
				// Matched wanted records are marked FOUND now, before any dialogue, and each one's
				// award is added to a single total.
				arrestedViolators.ForEach(visit  => {
					GameViolatorWanted wanted = Deps.ViolatorManager.GetOrDefault?.FindWanted(visit);
					if (wanted != null) {
						wanted.State = GameViolatorWantedState.FOUND;
						award.Inc(GameCosts.AwardOf(wanted));
					}
				});
				arrestedViolator = new GameRadioSignalScript {
					Messages = new[] {
						L18N.T_RandomOfSerial(
							"gm.incident.arrested.violators.what", 1, arrestedViolators.Select(
								it => {
									var wanted = it.Nature.Traits.FirstOrDefault(trait => trait.Violator);
									return it
										.FullName.Bolded() + " (" + RichTexts.Link(wanted) + ")";
								}
							)
							.JoinToString(", ")
						),
						L18N.T_RandomOfSerial("gm.incident.arrested.normal.visitors.award", 1, award.Links())
					}
					, Options = new[] {
						new GameRadioSignalScriptOption {
							Text = L18N.T("gm.incident.arrested.violators.option.release")
							, CustomAction = context => {
								arrestedViolators.ForEach(
									visit => {
										Deps.ViolatorManager.GetOrDefault?.Found(visit);
										visit.KickOut();
										visit.Dispose();
									}
								);
								Deps.Protagonist.GetOrDefault?.Earn(award);
								context.Disconnect();
							}
						}
						, new GameRadioSignalScriptOption {
							Text = L18N.T("gm.incident.arrested.violators.option.reject")
							, Script = new GameRadioSignalScript {
								Messages = new[] {
									L18N.T_RandomOfSerial("gm.incident.arrested.violators.reject", 1)
								}
								, Options = new[] {
									GameRadioOptions.OkayAndDisconnect(
										context => {
											arrestedViolators.ForEach(
												visit => {
													Deps.ViolatorManager.GetOrDefault?.Found(visit);
													visit.KickOut();
													visit.Dispose();
												}
											);
										}
									)
								}
							}
						}
					}
				};
				// the talk about normal visitors goes on with the talk about violators
				var nextOption = arrestedNormal?.Options.FirstOrDefault();
				if (nextOption != null) {
					nextOption.Script = arrestedViolator;
				}
			}
			if (arrestedViolator != null || arrestedNormal != null) {
				// The Inspector's greeting opens the normal-visitor dialogue when there is one,
				// otherwise the violator dialogue. Nothing is sent when no radio exists.
				var signal = new GameRadioSignal {
					Visit = Deps.Universe.GetOrDefault?.GetOrCreateCharacterVisit("Inspector")
					, AutoAnswer = true
					, SendMailRecord = true
					, Script = new GameRadioSignalScript {
						Messages = new[] { L18N.T_RandomOfSerial("gm.incident.arrested.visitors.hello", 1) }
						, Options = new[] { GameRadioOptions.OkayAndDisconnect(null, arrestedNormal ?? arrestedViolator) }
					}
				};
				Deps.Radio.GetOrDefault?.SendSignal(signal);
			}
		}

		public bool IsIncidentMakerCalled(AbstractIncidentMaker maker, GameDate afterDate, int minCalls = 1) {
			// Matches the maker's full type name with this namespace prefix removed, compared
			// against the recorded call names.
			string typeName = maker.GetType().FullName?.Replace("App.Game.Incident.Maker.", "");
			for (int i = makerCalls.Count - 1; i >= 0; i--) {
				GameStorytellerMakerCall makerCall = makerCalls[i];
				// The scan stops at the first call older than afterDate, which relies on
				// makerCalls being appended in date order. With minCalls 2, two matching calls
				// since afterDate give true.
				if (makerCall.Date.IsBefore(afterDate)) {
					break;
				}
				if (makerCall.Name == typeName) {
					minCalls--;
					if (minCalls <= 0) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Unknown maker names throw. Only a successful make changes the negative score and is
		/// recorded as a call.
		/// </summary>
		public bool TellViaMaker(string name) {
			AbstractIncidentMaker maker = GameIncidentMakers.ByName(name);
			if (maker == null) {
				throw new Exception("Incident Maker not found: " + name);
			}
			var result = maker.Make();
			if (result.IsMade) {
				negativeScore += result.NegativeScore;
				makerCalls.Add(new GameStorytellerMakerCall(maker));
			}
			return result.IsMade;
		}

		public bool TellAboutOther(GameIncidentShowTime showTime) {
			var makers = GameIncidentMakers.All;
			// Checked across all makers, disabled ones included, before any filtering.
			makers.ForEach(
				it => {
					if (it.AmountPer100Days > 100) {
						throw new Exception("AmountPer100Days > 100 for " + it.GetType().Name + ", it must be <= 100");
					}
				}
			);
			GameDice<AbstractIncidentMaker> dice = new GameDice<AbstractIncidentMaker>();
			// By default, makers called twice within the window from GameDate.Now.Add(0, 0, -2)
			// are left out.
			var actualMinDate = GameDate.Now.Add(0, 0, -2);
			// Hourly telling needs the space station screen, an idle navigator, at least 5 hours
			// since the last success and no current task. The very first hourly call only records
			// the time. The window shrinks to the last five hours of time.
			if (showTime == GameIncidentShowTime.EVERY_HOUR) {
				if (Navigator.Current.CurrentScreen?.Name != "space_station") {
					return false;
				}
				if (Navigator.Current.IsBusy) {
					return false;
				}
				if (lastHourlyTellAboutOtherDate.IsEmpty()) {
					lastHourlyTellAboutOtherDate = GameDate.Now;
					return false;
				}
				if (GameDate.Now.DiffInHours(lastHourlyTellAboutOtherDate) < 5) {
					return false;
				}
				if (Deps.TaskManager.GetOrDefault?.CurrentTask != null) {
					return false;
				}
				actualMinDate = GameDate.Now.AddTime(-5, 0);
			}
			makers.Where(it => !it.Disabled)
				.Where(it => it.ShowTimes.Contains(showTime))
				.Where(it => !IsIncidentMakerCalled(it, actualMinDate, 2))
				.ForEach(it => dice.Facet(it, Mathf.Min(100,it.AmountPer100Days)));
			// quick checking
			if (dice.IsEmpty()) {
				return false;
			}
			// avoid infinity loop
			int loopsLeft = 100;
			do {
				// randomized factory
				AbstractIncidentMaker maker = dice.Roll();
				// no data, cannot do anything
				if (maker == null) {
					// Inside do-while, continue still goes through the loopsLeft check, so null
					// rolls cannot loop forever.
					continue;
				}
				// discard making if we are beyond the balance
				var negScore = maker.PossibleNegativeScore;
				const float balanceMax = 4f;
				const float valanceHalfForPositive = 0.5f;
				const float valanceHalfForNegative = 1f - valanceHalfForPositive;
				// Both bounds are 2: with negativeScore 1.5, a maker averaging 0.8 gives 2.3 and
				// is skipped, and one averaging -0.6 from -1.6 gives -2.2 and is skipped too.
				if (negativeScore + negScore.avg > balanceMax * valanceHalfForPositive) {
					continue;
				}
				if (negativeScore + negScore.avg < -balanceMax * valanceHalfForNegative) {
					continue;
				}
				// make it
				IncidentMakerResult result = maker.Make();
				// check the result
				if (result.IsMade) {
					makerCalls.Add(new GameStorytellerMakerCall(maker));
					negativeScore += result.NegativeScore;
					// This time is set on success for every show time, so morning and evening
					// successes also delay the next hourly one.
					lastHourlyTellAboutOtherDate = GameDate.Now;
					return true;
				}
			} while (loopsLeft-- > 0);
			// makers don't work, shift the balance
			negativeScore -= 0.5f;
			return false;
		}

		public bool EndIncident(GameIncident incident) {
			// Only STARTED incidents end here; the EndAction runs before Impl.End. Other states
			// return false and stay in the list.
			if (incident.State == GameIncidentState.STARTED) {
				incidents.Remove(incident);
				incident.EndAction?.DoAction(null);
				incident.Impl?.End();
				return true;
			}
			return false;
		}

		/// <summary>
		///     Actualizes values according of a new day (time is 00:00:00).<br />
		///     The list of incidents updates automatically.
		/// </summary>
		public void NewDay(int diffInMinutes) {
			// day module
			if (Dependency.TryGet(out GameUniverse instance)) {
				int dayLeft = instance.DayLeft;
				// NEW incidents are kept. Others go when Duration is 0 or less or BeginDay + Delay
				// + Duration is at most DayLeft: with 10 + 1 + 2, removal happens once DayLeft
				// reaches 13. Removed ones get Impl.End but not their EndAction.
				incidents.RemoveAll(
					incident => {
						// check
						if (incident.State == GameIncidentState.NEW) {
							return false;
						}
						if (incident.Duration <= 0 || incident.BeginDay + incident.Delay + incident.Duration <= dayLeft) {
							incident.Impl?.End();
							return true;
						}
						return false;
					}
				);
			}
			// incident module
			foreach (GameIncident incident in startedIncidents) {
				incident.Impl?.NewDay(diffInMinutes);
			}
			var haveToBeAfterDate = GameDate.Now.Add(0, 0, -5);
			// remove very old incident makers
			makerCalls.RemoveAll(call => call.Date.IsBefore(haveToBeAfterDate));
		}

		public void DisableIncidents(params string[] what) {
			foreach (string s in what) {
				// "Stories.Alpha*" blocks every spawner whose name starts with "Stories.Alpha";
				// other strings block one exact name. Incidents already spawned are not affected.
				if (s.EndsWith("*")) {
					disabledIncidentsWithStarts.Add(s.Substring(0, s.Length - 1));
				} else {
					disabledIncidents.Add(s);
				}
			}
		}

		public bool IsLocked => locks.Count > 0;

		public void Lock(string who) {
			// Names are lower-cased and kept in a set, so Lock("A") twice followed by one
			// Unlock("a") fully releases that owner.
			locks.Add(who.ToLower());
		}

		public void Unlock(string who) {
			locks.Remove(who.ToLower());
		}

		public GameStorytellerData ToData() {
			// Sets and dictionaries are copied, but MakerCalls hands over the live list, so later
			// calls appear in the returned data.
			return new GameStorytellerData {
				NegativeScore = negativeScore
				, Locks = locks.ToList()
				, DisableIncidents = disabledIncidents.ToList()
				, DisableIncidentsWithStars = disabledIncidentsWithStarts.ToList()
				, Incidents = incidents.Select(it => it.ToData()).ToList()
				, Prototypes = prototypes.Select(it => it.ToData()).ToList()
				, IncidentCounters = new Dictionary<string, int>(incidentCounters)
				, LastIncidentSpawnDates = new Dictionary<string, GameDate>(lastIncidentSpawnDates)
				, MakerCalls = makerCalls
			};
		}

		/// <summary>
		/// Unlike BeginIncident, this moves the incident without counting it for its spawner,
		/// updating its spawn date or changing its state.
		/// </summary>
		public void Unprototype(GameIncident incident) {
			if(prototypes.Contains(incident)) {
				prototypes.Remove(incident);
				incidents.Add(incident);
			}
		}
	}
}
