/*
 * Runs the galactic radar as numbered cycles that move from SEARCHING (or PAUSED) to SEARCHED and
 * then to DONE. On each "Tick", while the universe is launched and the "Galactic Radar" element is
 * opened and not broken, it keeps an unfinished cycle in place. It finishes any searching cycle
 * once the story judges the protagonist's iteration resource to be enough. At minute zero it first
 * grants the hourly base amount. Finishing a cycle picks its signal incidents and spends the
 * resource. Done keeps the chosen incident, drops the other prototypes, pays the fallback award if
 * nothing was chosen, and starts the next cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Flight;
using App.DataTypes.Incident;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Tech;
using App.DB.Support;
using App.Game.Incident;
using App.Game.Incident.Maker;
using Common;
using Common.DI;
using Common.Ext;
using Common.UX;
using UnityEngine;

namespace App.Game.Radar
{
	public class GameRadar : IDestroiable, ILoadableData<GameRadarData>
	{
		public StoryResource IterationResource => Deps.Story.Apply(delegate(Story it)
		{
			return it.Initial.Radar.IterationResource;
		});

		/// <summary>
		/// The protagonist's current stock of the story's iteration resource; AfterSearched deducts
		/// exactly this value.
		/// </summary>
		public int IterationAmount => Deps.Protagonist.Apply(delegate(GameProtagonist instance)
		{
			return instance.Resources.Get(IterationResource).Value;
		});

		private ISet<AlienRace> foundRaces;

		private ISet<FlightSpawnerSpec>? foundFlights;

		private ISet<StoryStationObject>? foundStationObjects;

		public GameResources SpendEveryIterationResources { get; } = new GameResources();

		/// <summary>
		/// Kept in creation order, so a cycle's Number equals its 1-based position; a new cycle
		/// starts only after the last one is DONE.
		/// </summary>
		private readonly List<GameRadarCycle> cycles = new List<GameRadarCycle>();

		public IReadOnlyList<GameRadarCycle> Cycles => cycles;

		public IEnumerable<GameRadarCycle> SearchingCycles => Cycles.Where(delegate(GameRadarCycle it)
		{
			return it.Status == GameRadarCycleStatus.SEARCHING;
		});
		
		public IEnumerable<GameRadarCycle> SearchedCycles => Cycles.Where(delegate(GameRadarCycle it)
		{
			return it.Status == GameRadarCycleStatus.SEARCHED;
		});

		public IEnumerable<GameRadarCycle> DoneCycles => Cycles.Where(delegate(GameRadarCycle it)
		{
			return it.Status == GameRadarCycleStatus.DONE;
		});

		public bool IsAvailable
		{
			get
			{
				if (!Deps.Universe.Apply((GameUniverse it) => it.IsLaunched))
				{
					return false;
				}

				if (Deps.Universe.Apply((GameUniverse it) => !it.IsOpenedElement("Galactic Radar")))
				{
					return false;
				}

				return !Deps.Universe.Apply((GameUniverse it) => it.IsBrokenElement("Galactic Radar"));
			}
		}

		/// <summary>
		/// Scans from the newest cycle back and returns the first one that is not DONE, whether it
		/// is searching, searched or paused; returns null if the list is empty or every cycle is
		/// done.
		/// </summary>
		public GameRadarCycle? CurrentCycle
		{
			get
			{
				GameRadarCycle? result = null;

				for (int i = cycles.Count - 1; i >= 0; i--)
				{
					if (cycles[i].Status != GameRadarCycleStatus.DONE)
					{
						result = cycles[i];
						break;
					}
				}

				return result;
			}
		}

		private GamePersonaVisit chiefScientistVisit
		{
			get
			{
				return Deps.Universe.Apply(delegate(GameUniverse instance)
				{
					return instance.GetOrCreateCharacterVisit("Chief Scientist");
				});
			}
		}

		public GameRadar()
		{
			GameUniverse.Triggers.On("Tick", Tick);
		}

		public void LoadData(GameRadarData data)
		{
			// Cycles are cleared even when data is null, but the spend resources are reset only
			// for non-null data; AddRange adds the saved cycle objects themselves.
			cycles.Clear();

			if (data != null)
			{
				if (data.Cycles != null)
				{
					cycles.AddRange(data.Cycles);
				}

				SpendEveryIterationResources.Clear();
				SpendEveryIterationResources.Inc(data.SpendEveryIterationResources);
			}
		}

		public void OnDestroyInstance()
		{
			GameUniverse.Triggers.Off("Tick", Tick);
		}

		/// <summary>
		/// The story's base hourly amount plus the station's hourly production of the iteration
		/// resource.
		/// </summary>
		public int GetHourIterationAmount()
		{
			return Deps.Story.Apply((Story it) => it.Initial.Radar).BaseHourIterationAmount + Deps.SpaceStation.Apply(delegate(GameSpaceStation station)
			{
				return station.GetResourceValueOfProductionInHour(IterationResource);
			});
		}

		private void Tick()
		{
			if (!IsAvailable)
			{
				return;
			}

			// If no unfinished cycle exists, a new searching one is opened before the completion
			// checks, so the radar always has a cycle to advance.
			if (CurrentCycle == null)
			{
				StartNewCycle();
			}

			// Off the hour, searching cycles are only checked for completion; the hourly resource
			// gain happens only at minute zero.
			if (Deps.Universe.Get.Now.Minute != 0)
			{
				foreach (GameRadarCycle cycle in cycles)
				{
					bool searched = Deps.Story.Apply(
						(Story story) => story.Initial.Radar.IsSearched(cycle.Number, IterationAmount))
						;

					if (cycle.Status == GameRadarCycleStatus.SEARCHING && searched)
					{
						// The fallback award is fixed when the search completes, before any signal
						// has been chosen.
						cycle.AwardWithoutChoose = Deps.Story.Apply((Story story)
							=> story.Initial.Radar.GetCycleAwardWithoutChoose(cycle.Number));

						FinishCycle(cycle);
					}
				}
				
				return;
			}

			// The grant happens only when a protagonist exists; adding the base amount before the
			// checks lets a cycle complete in the same tick that the stock crosses its threshold.
			Deps.Protagonist.OnExists(delegate(GameProtagonist protagonist)
			{
				protagonist.Resources.Inc(IterationResource, Deps.Story.Apply((Story it) => it.Initial.Radar.BaseHourIterationAmount));

				foreach (GameRadarCycle cycle in cycles)
				{
					bool searched = Deps.Story.Apply((Story story) => story.Initial.Radar.IsSearched(cycle.Number, IterationAmount));
					
					if (cycle.Status == GameRadarCycleStatus.SEARCHING && searched)
					{
						cycle.AwardWithoutChoose = Deps.Story.Apply((Story story)
							=> story.Initial.Radar.GetCycleAwardWithoutChoose(cycle.Number));
						
						FinishCycle(cycle);
					}
				}
			});
		}

		/// <summary>
		/// Only a searching or paused cycle is finished: its signals are picked and the iteration
		/// resource is spent once.
		/// </summary>
		public void FinishCycle(GameRadarCycle? cycle)
		{
			if (cycle != null && cycle.Status != GameRadarCycleStatus.DONE && cycle.Status != GameRadarCycleStatus.SEARCHED)
			{

				cycle.Status = GameRadarCycleStatus.SEARCHED;

				// Signals are picked before AfterSearched spends the resource and asks the
				// storyteller to tell for the hour.
				SpecifySignalsFor(cycle);

				AfterSearched(cycle);
			}
		}

		public void FinishCurrentCycle()
		{
			FinishCycle(CurrentCycle);
		}

		/// <summary>
		/// Returns null, without creating anything, when the radar is unavailable or the last cycle
		/// is not DONE; with two cycles present, the new one gets Number 3.
		/// </summary>
		public GameRadarCycle? StartNewCycle()
		{
			if (!IsAvailable)
			{
				return null;
			}

			if (cycles.Count > 0)
			{
				if (cycles[cycles.Count - 1].Status != GameRadarCycleStatus.DONE)
				{
					Debug.LogError("Failed to start new radar cycle, only one can be started at the same time");
					return null;
				}
			}

			GameRadarCycle cycle = new GameRadarCycle
			{
				Number = cycles.Count + 1,
				Status = GameRadarCycleStatus.SEARCHING,
				StartedAt = Deps.Universe.Apply(delegate(GameUniverse it)
				{
					return it.Now;
				})
			};

			cycles.Add(cycle);

			return cycle;
		}

		/// <summary>
		/// Changes the status only; unlike GameRadarCycle.Pause, it does not record PausedAt.
		/// </summary>
		public void PauseCycles()
		{
			for (int i = cycles.Count - 1; i >= 0; i--)
			{
				if (cycles[i].Status == GameRadarCycleStatus.SEARCHING)
				{
					cycles[i].Status = GameRadarCycleStatus.PAUSED;
				}
			}
		}

		public void ResumeCycles()
		{
			for (int i = cycles.Count - 1; i >= 0; i--)
			{
				if (cycles[i].Status == GameRadarCycleStatus.PAUSED)
				{
					cycles[i].Status = GameRadarCycleStatus.SEARCHING;
				}
			}
		}

		/// <summary>
		/// An incident uid that is null or not found leaves DoneAt and ChosenSignal unset, so the
		/// fallback award is paid. In every case the prototypes of all other signals are removed,
		/// the cycle becomes DONE and a successor is requested.
		/// </summary>
		public void Done(GameRadarCycle cycle, string incidentUid)
		{
			GameStoryteller archive = GameStoryteller.Get();
			GameIncident repeat;
			if (incidentUid != null && archive.TryFindByUid(incidentUid, out repeat))
			{
				cycle.DoneAt = Deps.Universe.Apply((GameUniverse it) => it.Now);

				cycle.ChosenSignal = incidentUid;

				archive.Unprototype(repeat);
			}

			foreach (string signalUid in cycle.Signals)
			{
				GameIncident signal;
				if (signalUid != incidentUid && archive.TryFindByUid(signalUid, out signal))
				{
					archive.RemovePrototype(signal);
				}
			}

			if (cycle.ChosenSignal == null)
			{
				Deps.Protagonist.OnExists(delegate(GameProtagonist instance)
				{
					instance.Earn(cycle.AwardWithoutChoose);
				});
			}

			cycle.Status = GameRadarCycleStatus.DONE;

			StartNewCycle();
		}

		private void AfterSearched(GameRadarCycle cycle)
		{
			Deps.Protagonist.OnExists(delegate(GameProtagonist instance)
			{
				// Lowers the stock by its own current value, so the stock drops to zero: for
				// example, 120 becomes 0.
				instance.Resources.Inc(IterationResource, -IterationAmount);
			});

			cycle.SearchedAt = Deps.Universe.Apply((GameUniverse it) => it.Now);

			GameStoryteller.Get().TellForHour();
		}

		private void SpecifySignalsFor(GameRadarCycle cycle, int maxCount = 3)
		{
			// With probability 0.33 the folder is asked for one fewer signal (2 instead of 3). The
			// top-up compares the result with maxCount rather than the target, so 2 folder signals
			// plus 1 generated one still give 3.
			int targetCount = Common.GameRandom.Default.IsTrue(0.33f) ? maxCount - 1 : maxCount;
			
			GameStoryteller archive = GameStoryteller.Get();
			List<GameIncident> incidents = archive.TellBySubFolder("_RadarSignal", targetCount, true);
			if (incidents.Count < maxCount)
			{
				int delta = maxCount - incidents.Count;
				List<GameIncident> generatedIncidents = archive.TellByFactories(AbstractIncidentFactory.Category.Radar, delta, true);
				incidents.AddRange(generatedIncidents);
			}

			cycle.Signals = incidents.Select(it => it.Uid).ToArray();
		}

		private float GetAllSearchedDonePercentage()
		{
			int maxCount = Deps.ContentStore.Apply((ContentStore it) => it.FindAll<IncidentSpawnerSpec>("_RadarSignal").Count((IncidentSpawnerSpec spec) => !spec.Disabled));

			// The share of DONE cycles among the enabled "_RadarSignal" specs, snapped to 1 above
			// 0.99; for example, 5 done out of 10 gives 0.5.
			float result = (float) cycles.Count(cycle => cycle.Status == GameRadarCycleStatus.DONE) / maxCount;

			if (result > 0.99f)
			{
				result = 1f;
			}

			return result;
		}

		public GameRadarData ToData()
		{
			// Hands out the live cycle list and resources object, so later changes also show in
			// the returned data.
			return new GameRadarData
			{
				Cycles = cycles,
				SpendEveryIterationResources = SpendEveryIterationResources
			};
		}
	}
}
