/*
 * Keeps the station's record of crimes and wanted violators, and moves each wanted record through
 * its states. RegisterCrime appends crimes. Wanted records are made either from scratch by
 * SpawnViolatorWanted or from a visitor already present, and the three Tell methods announce a
 * record by radio, mail or TV news. TryStartViolatorVisit turns an in-progress record into a live
 * visit, and the NewDay handler closes records whose visit is gone or over. Found and
 * MarkAsFoundViolator close records as found, every change bumps Version, and ToData and LoadData
 * carry the lists and creation date across saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Trait;
using App.DataTypes.Incident;
using App.DB.Support;
using App.Game;
using App.Game.Content;
using App.Game.Incident;
using App.Game.Radio;
using App.Game.Support;
using App.Game.Visit;
using App.Game.Visit.Goal;
using Common;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.UX;
using Common.Unity.Ext;
using DG.Tweening;
using Game;
using UnityEngine;
using Random = System.Random;

namespace App.Game.Violation
{
	public class GameViolatorManager : ILoadableData<GameViolatorManagerData>, IDestroiable
	{
		/// <summary>
		/// Crimes are only appended by RegisterCrime or replaced wholesale by LoadData.
		/// </summary>
		private readonly List<GameViolatorCrime> crimes = new();
		private readonly List<GameViolatorWanted> violatorWanteds = new();
		private GameDate createdAt;
		/// <summary>
		/// Incremented on each change to the lists, to a record's state or to the loaded data, so a
		/// reader can tell the contents changed by comparing it with a value seen earlier.
		/// </summary>
		public ulong Version { get; private set; }

		public IReadOnlyList<GameViolatorCrime> Crimes => crimes;

		/// <summary>
		/// Filters to IN_PROGRESS records and copies them into a new array on each read, so the
		/// result does not follow later changes. The full list, including FOUND and NOT_FOUND
		/// records, stays internal and is what ToData saves.
		/// </summary>
		public IReadOnlyList<GameViolatorWanted> ViolatorWanteds =>
			violatorWanteds
				.Where(it => it.State == GameViolatorWantedState.IN_PROGRESS)
				.ToArray();

		/// <summary>
		/// Latest StartDate among all records, whatever their state, or GameDate.Empty when there
		/// are none.
		/// </summary>
		public GameDate LastCreatedViolatorDate =>
			violatorWanteds
				.OrderByDescending(it => it.StartDate)
				.FirstOrDefault()?.StartDate ?? GameDate.Empty;

		/// <summary>
		/// Unsubscribes the same two handlers the constructor subscribed, so they stop being called
		/// on this instance.
		/// </summary>
		public void OnDestroyInstance()
		{
			GameUniverse.Triggers.Off("Tick", Tick);
			GameUniverse.Triggers.Off("NewDay", NewDay);
		}

		public GameViolatorManager()
		{
			GameUniverse.Triggers.On("Tick", Tick);
			GameUniverse.Triggers.On("NewDay", NewDay);
		}

		private void NewDay()
		{
			// Checks every record once a day. Those already FOUND or NOT_FOUND are skipped inside
			// the callback.
			foreach (var wanted in violatorWanteds)
				Execution.RunSafe(() =>
				{
					if (wanted.State != GameViolatorWantedState.IN_PROGRESS) return;

					var violatorVisit = FindWantedVisit(wanted);

					// A matching visit that is not over keeps the record open. A missing visit and
					// a finished one are treated alike and end the record as NOT_FOUND.
					if (violatorVisit is { IsOver: false }) return;

					wanted.State = GameViolatorWantedState.NOT_FOUND;
					wanted.EndDate = GameDate.Now;
					Version++;
				});
		}

		private void Tick()
		{
			// Only the first tick that finds the date empty sets it, so a date restored by
			// LoadData is kept.
			if (createdAt.IsEmpty()) createdAt = GameDate.Now;
		}

		public void LoadData(GameViolatorManagerData data)
		{
			// Each part of the data replaces current state only when present. A null section
			// leaves the existing list untouched, and each replaced part bumps Version separately.
			if (data?.ViolatorWanteds != null)
			{
				violatorWanteds.Clear();
				violatorWanteds.AddRange(data.ViolatorWanteds);
				Version++;
			}

			if (data?.Crimes != null)
			{
				crimes.Clear();
				crimes.AddRange(data.Crimes);
				Version++;
			}

			if (data != null)
			{
				createdAt = data.CreatedAt;
				Version++;
			}
		}

		/// <summary>
		/// Hands out the live lists rather than copies, so changes made after this call show
		/// through the returned object.
		/// </summary>
		public GameViolatorManagerData ToData() =>
			new()
			{
				CreatedAt = createdAt,
				Crimes = crimes,
				ViolatorWanteds = violatorWanteds
			};

		public void RegisterCrime(GamePersonaVisit visit, AbstractStationGoal goal)
		{
			// StationFloor falls back to -1 when the visit has no station block, and the block and
			// object fields stay null in that case.
			var crime = new GameViolatorCrime
			{
				Date = GameDate.Now,
				StationBlock = visit.StationBlock?.Type,
				StationBlockUid = visit.StationBlock?.Uid,
				StationObject = visit.Session?.Object?.Type,
				StationFloor = visit.StationBlock?.Floor ?? -1,
				ViolatorSeed = visit.Result.Seed,
				ViolatorVisitUid = visit.Uid,
				Goal = goal
			};

			// The trigger fires before the crime joins the list, so handlers that read Crimes do
			// not yet see it.
			GameUniverse.Triggers.Invoke("NewViolatorCrime", crime);

			crimes.Add(crime);
			Version++;
		}

		/// <summary>
		/// Returns the first crime with that uid, or null when none matches.
		/// </summary>
		public GameViolatorCrime GetByUid(string uid) => crimes.FirstOrDefault(it => it.Uid == uid);


		/// <summary>
		/// Pairs a record with a migration visit by seed, the same key FindWanted uses in the other
		/// direction. Visits without a Result never match.
		/// </summary>
		public GamePersonaVisit FindWantedVisit(GameViolatorWanted wanted) =>
			Deps.Universe.Apply<GamePersonaVisit>(env => env.Migration.Visits.FirstOrDefault(it =>
			{
				return it.Result?.Seed == wanted.Info.Seed;
			}));

		public GameViolatorWanted FindWanted(GamePersonaVisit visit) =>
			violatorWanteds.FirstOrDefault(it => it.Info.Seed == visit.Result.Seed);

		/// <summary>
		/// Unlike Found, this sets no EndDate. The trigger fires only on the first change from
		/// IN_PROGRESS.
		/// </summary>
		public void MarkAsFoundViolator(GameViolatorWanted wanted)
		{
			// Version is bumped before the trigger, so handlers already see the new value.
			if (wanted.State != GameViolatorWantedState.IN_PROGRESS) return;
			wanted.State = GameViolatorWantedState.FOUND;
			Version++;
			GameUniverse.Triggers.Invoke("FoundViolator", wanted);
		}


		public GamePersonaVisit TryStartViolatorVisit(AlienRace whatNeedRace = null)
		{
			// Shuffled so that no record is always tried first when several qualify.
			var wantedList = violatorWanteds.Randomized();

			foreach (var violatorWanted in wantedList)
			{
				if (violatorWanted.State != GameViolatorWantedState.IN_PROGRESS) continue;

				var now = GameDate.Now;

				// An empty EndDate or StartDate leaves that side of the window open. Records from
				// SpawnViolatorWantedByNowVisits set no EndDate, so only the start bound applies
				// to them.
				if (violatorWanted.EndDate.IsNotEmpty() && now.IsAfter(violatorWanted.EndDate)) continue;

				if (violatorWanted.StartDate.IsNotEmpty() && now.IsBefore(violatorWanted.StartDate)) continue;

				if (whatNeedRace != null && violatorWanted.Info.Race != whatNeedRace) continue;

				// Each record gets its own roll against its Chance. A failed roll moves on to the
				// next record rather than ending the search.
				if (!GameRandom.Default.IsTrue(violatorWanted.Chance)) continue;

				var visit = StartViolatorVisit(violatorWanted);

				// A visit that fails to start also moves on, so the method returns the first
				// record that both passes every check and starts, or null.
				if (visit == null)
				{
					continue;
				}

				EditorDebug.Log("Start visit of violator - " + visit.FullName);

				return visit;
			}

			return null;
		}

		private GamePersonaVisit StartViolatorVisit(GameViolatorWanted wanted)
		{
			if (wanted == null) return null;

			return Deps.Universe.Apply<GamePersonaVisit>(universe =>
			{
				wanted.State = GameViolatorWantedState.IN_PROGRESS;
				// The record's seed is passed to the new visit; FindWantedVisit and FindWanted
				// pair visits and records by that seed.
				var visit = universe.Migration.NewVisit(wanted.Info.Race, (GameRandom.Default.IsTrue(0.2f)),
					wanted.Info.Seed);

				// The stored trait, when set, is added to the new visit's nature before the visit
				// is started.
				if (wanted.Info.Trait != null) visit.Nature.AddTrait(wanted.Info.Trait, visit);

				universe.Migration.StartAcceptedVisit(visit);
				return visit;
			});
		}

		public GameViolatorWanted SpawnViolatorWantedByNowVisits(PersonaTrait violatorTrait)
		{
			// Throws for a non-violator trait instead of returning null, unlike the other early
			// exits in this class.
			if (!violatorTrait.Violator) throw new Exception("Trait " + violatorTrait.name + " is not violator");

			return Deps.Universe.Apply<GameViolatorWanted>(universe =>
			{
				// Candidates are visits still running that are visitors, not characters, and not
				// already tied to a wanted record. One is taken at random, and null is returned
				// when none qualify.
				var foundVisit = universe.Migration.Visits
					.Where(it => !it.IsOver)
					.Where(it => !it.IsCharacter)
					.Where(it => it.IsVisitor)
					.Where(it => FindWanted(it) == null)
					.Randomized()
					.FirstOrDefault();

				if (foundVisit == null) return null;

				var patience = universe.Story.PatienceResource;

				// Patience rises by a random amount from Range(40, 60), but only when the story
				// defines that resource and the visit holds it. After that the visit is marked
				// uninspected and its required resources are reset to their minimum.
				if (patience != null && foundVisit.Resources.Has(patience))
					foundVisit.Resources.Inc(patience, GameRandom.Default.Range(40, 60));

				foundVisit.Inspected = false;

				foreach (var res in foundVisit.Resources)
					if (res.Type.Required) res.Set(res.Type.Min);

				// Chance is 1 and there is no EndDate, because the record is built around a
				// visitor who is already on the station.
				var wanted = new GameViolatorWanted
				{
					Chance = 1,
					State = GameViolatorWantedState.IN_PROGRESS,
					StartDate = GameDate.Now,
					Info = new()
					{
						Race = foundVisit.Race,
						Seed = foundVisit.Result.Seed,
						Trait = violatorTrait,
					}
				};

				// Rolls one of the facet values 2, 3 or 4 and hands it to RandomizeKnown.
				var material = new GameDice<int>()
					.Facet(2, 6)
					.Facet(3, 3)
					.Facet(4, 1)
					.Roll();

				wanted.Info.RandomizeKnown(material);

				foundVisit.Nature.AddTrait(wanted.Info.Trait, foundVisit);

				// As with crimes, the trigger fires before the record is added to the list.
				GameUniverse.Triggers.Invoke("NewViolatorWanted", wanted);
				violatorWanteds.Add(wanted);
				Version++;

				return wanted;
			});
		}

		public GameViolatorWanted SpawnViolatorWantedByNowVisits()
		{
			// Picks a random violator trait from the story, returning null when the story defines
			// none.
			var violatorTrait = Deps.StoryUniverse.Get.Traits.Where(it => it.Violator).Randomized()
				.FirstOrDefault();

			if (violatorTrait == null) return null;

			return SpawnViolatorWantedByNowVisits(violatorTrait);
		}

		public GameViolatorWanted SpawnViolatorWanted()
		{
			var wanted = new GameViolatorWanted();

			// Info, chance, state and dates are filled only inside this callback. The record is
			// still added and Version bumped after it, whether or not the callback ran.
			Deps.Universe.OnExists(universe =>
			{
				wanted.Info.Race = universe.VisitRaces.Randomized().FirstOrDefault();
				wanted.Info.Seed = Deps.Faker.Get.NextSeed();
				// Chance is rolled from the facets 0.1 to 1.0 in steps of 0.1.
				// TryStartViolatorVisit tests it on each attempt.
				wanted.Chance = new GameDice<float>()
					.Facet(0.1f, 1)
					.Facet(0.2f, 2)
					.Facet(0.3f, 3)
					.Facet(0.4f, 4)
					.Facet(0.5f, 5)
					.Facet(0.6f, 4)
					.Facet(0.7f, 3)
					.Facet(0.8f, 2)
					.Facet(0.9f, 1)
					.Facet(1f, 1)
					.Roll();

				wanted.State = GameViolatorWantedState.IN_PROGRESS;
				wanted.StartDate = GameDate.Now;
				// EndDate is StartDate plus a rolled value of 3 to 9 from the facets, then plus a
				// random extra time from the two Range calls.
				wanted.EndDate = wanted.StartDate
					.Add(new GameDice<int>()
						.Facet(3, 1)
						.Facet(4, 2)
						.Facet(5, 3)
						.Facet(6, 4)
						.Facet(7, 3)
						.Facet(8, 2)
						.Facet(9, 1)
						.Roll())
					.AddTime(GameRandom.Default.Range(0, 3), GameRandom.Default.Range(0, 60));

				// Trait stays null when the story has no violator traits.
				wanted.Info.Trait = Deps.StoryUniverse.Get.Traits.Where(it => it.Violator).Randomized()
					.FirstOrDefault();

				GameUniverse.Triggers.Invoke("NewViolatorWanted", wanted);
			});

			Version++;
			violatorWanteds.Add(wanted);

			return wanted;
		}


		public void TellRadioSignalAboutViolator(GameViolatorWanted wanted)
		{
			// Messages go out in this order: greeting, bold trait title with description, award,
			// each known fact, then a goodbye.
			var messages = new List<string>
			{
				L18N.T_RandomOfSerial("gm.violator.radio.hello.text"),
				RichTexts.Bolded(wanted.Info.Trait.Title) + ". " + wanted.Info.Trait.Description,
				L18N.T_RandomOfSerial("gm.violator.radio.award",
					args: RichTexts.Links(GameCosts.AwardOf(wanted)))
			};

			if (wanted.Info.KnownRace)
				messages.Add(L18N.T_RandomOfSerial("gm.violator.radio.known.race",
					args: RichTexts.Bolded(wanted.Info.Race.Title)));

			if (wanted.Info.KnownFrom)
			{
				// Each known fact is rebuilt from the record's seed and race with the ORIGINAL
				// kind. If the faker service is absent or returns nothing, that fact is left out.
				// The mail and news methods build their facts the same way.
				var planet = Deps.Faker.GetOrDefault?.FromPlanet(GameFakerValueKind.ORIGINAL, new PersonaResult
				{
					Seed = wanted.Info.Seed,
					Race = wanted.Info.Race
				});

				if (planet != null)
					messages.Add(L18N.T_RandomOfSerial("gm.violator.radio.known.from",
						args: RichTexts.Bolded(planet.Title)));
			}

			if (wanted.Info.KnownFirstName)
			{
				var name = Deps.Faker.GetOrDefault?.FirstLastName(GameFakerValueKind.ORIGINAL,
					new PersonaResult { Seed = wanted.Info.Seed, Race = wanted.Info.Race });

				if (name != null)
					messages.Add(L18N.T_RandomOfSerial("gm.violator.radio.known.first.name",
						args: RichTexts.Bolded(name.Value.First)));
			}

			if (wanted.Info.KnownLastName)
			{
				var name = Deps.Faker.GetOrDefault?.FirstLastName(GameFakerValueKind.ORIGINAL,
					new PersonaResult { Seed = wanted.Info.Seed, Race = wanted.Info.Race });

				if (name != null)
					messages.Add(L18N.T_RandomOfSerial("gm.violator.radio.known.last.name",
						args: RichTexts.Bolded(name.Value.Last)));
			}

			if (wanted.Info.KnownDateOfBirth)
			{
				// The date of birth is formatted as year-month-day.
				var dateOfBirth = Deps.Faker.GetOrDefault?.DateOfBirth(GameFakerValueKind.ORIGINAL, new PersonaResult
				{
					Seed = wanted.Info.Seed,
					Race = wanted.Info.Race
				});

				if (dateOfBirth != null)
					messages.Add(L18N.T_RandomOfSerial("gm.violator.radio.known.dob",
						args: RichTexts.Bolded(dateOfBirth.Value.ToString("yyyy-MM-dd"))));
			}

			messages.Add(L18N.T_RandomOfSerial("gm.violator.radio.goodbye.text"));

			var radioSignal = new GameRadioSignal
			{
				Visit = Deps.Universe.GetOrDefault?.GetOrCreateCharacterVisit("Inspector", null),
				AutoAnswer = true,
				SendMailRecord = true,
				Script = new GameRadioSignalScript
				{
					Messages = messages.ToArray()
				}
			};

			Deps.Radio.GetOrDefault?.SendSignal(radioSignal);
		}

		public void TellMailAboutViolator(GameViolatorWanted wanted, bool important = false)
		{
			if (wanted == null) return;

			// The body opens with the text, a blank spacer, a bold title and the trait
			// description. Known facts follow, indented by two spaces, then a spacer and the award
			// line.
			var content = new GameContent
			{
				Elements = new List<GameContentElement>
				{
					new GameContentElement { Text = L18N.T_RandomOfSerial("gm.violator.mail.text") },
					new GameContentElement { Text = " " },
					new GameContentElement { Flags = "bold", Text = L18N.T("gm.violator.mail.text.info.title") },
					new GameContentElement { Text = wanted.Info.Trait.Description },
					new GameContentElement { Text = " " }
				}
			};


			if (wanted.Info.KnownRace)
				content.Elements.Add(new GameContentElement
				{
					Text = "  " + L18N.T_RandomOfSerial("gm.violator.email.known.race",
						args: RichTexts.Bolded(wanted.Info.Race.Title))
				});

			if (wanted.Info.KnownFrom)
			{
				var planet = Deps.Faker.GetOrDefault?.FromPlanet(GameFakerValueKind.ORIGINAL, new PersonaResult
				{
					Seed = wanted.Info.Seed,
					Race = wanted.Info.Race
				});

				if (planet != null)
					content.Elements.Add(new GameContentElement
					{
						Text = "  " + L18N.T_RandomOfSerial("gm.violator.email.known.from",
							args: RichTexts.Bolded(planet.Title))
					});
			}

			if (wanted.Info.KnownFirstName)
			{
				var name = Deps.Faker.GetOrDefault?.FirstLastName(GameFakerValueKind.ORIGINAL,
					new PersonaResult { Seed = wanted.Info.Seed, Race = wanted.Info.Race });

				if (name != null)
					content.Elements.Add(new GameContentElement
					{
						Text = "  " + L18N.T_RandomOfSerial("gm.violator.email.known.first.name",
							args: RichTexts.Bolded(name.Value.First))
					});
			}

			if (wanted.Info.KnownLastName)
			{
				var name = Deps.Faker.GetOrDefault?.FirstLastName(GameFakerValueKind.ORIGINAL,
					new PersonaResult { Seed = wanted.Info.Seed, Race = wanted.Info.Race });

				if (name != null)
					content.Elements.Add(new GameContentElement
					{
						Text = "  " + L18N.T_RandomOfSerial("gm.violator.email.known.last.name",
							args: RichTexts.Bolded(name.Value.Last))
					});
			}

			if (wanted.Info.KnownDateOfBirth)
			{
				var dateOfBirth = Deps.Faker.GetOrDefault?.DateOfBirth(GameFakerValueKind.ORIGINAL, new PersonaResult
				{
					Seed = wanted.Info.Seed,
					Race = wanted.Info.Race
				});

				if (dateOfBirth != null)
					content.Elements.Add(new GameContentElement
					{
						Text = "  " + L18N.T_RandomOfSerial("gm.violator.email.known.dob",
							args: RichTexts.Bolded(dateOfBirth.Value.ToString("yyyy-MM-dd")))
					});
			}

			content.Elements.Add(new GameContentElement
			{
				Text = " "
			});

			content.Elements.Add(new GameContentElement
			{
				Text = L18N.T("gm.violator.mail.text.award", RichTexts.Links(GameCosts.AwardOf(wanted)))
			});


			// The important flag is passed straight through to the email.
			var email = new GameEmail
			{
				Important = important,
				CreatedAt = GameDate.Now,
				From = "police@galactic.gov",
				Subject = L18N.T_RandomOfSerial("gm.violator.mail.title", args: RichTexts.Bolded(wanted.Info.Trait.Title)),
				Message = content
			};

			Deps.Universe.GetOrDefault?.Emailbox?.Receive(email);
		}

		public void TellNewsAboutViolator(GameViolatorWanted wanted)
		{
			if (wanted == null) return;

			// A fresh spec is created at runtime for each announcement rather than loaded from an
			// asset.
			var incidentSpec = ScriptableObject.CreateInstance<IncidentSpawnerSpec>();

			incidentSpec.ShownType = GameIncidentShowType.TV_NEWS;

			// Known facts are appended after these fixed lines, following the blank spacer
			// entries.
			var messages = new List<string>
			{
				L18N.T_RandomOfSerial("gm.violator.news.about"),
				"  ",
				L18N.T_RandomOfSerial("gm.violator.news.about.trait"),
				RichTexts.Bolded(wanted.Info.Trait.Description),
				"  ",
				L18N.T_RandomOfSerial("gm.violator.news.about.award"),
				"   ",
				L18N.T_RandomOfSerial("gm.violator.news.about.end"),
				"    "
			};

			if (wanted.Info.KnownRace)
				messages.Add(L18N.T_RandomOfSerial("gm.violator.news.known.race",
					args: RichTexts.Bolded(wanted.Info.Race.Title)));

			if (wanted.Info.KnownFrom)
			{
				var planet = Deps.Faker.GetOrDefault?.FromPlanet(GameFakerValueKind.ORIGINAL, new PersonaResult
				{
					Seed = wanted.Info.Seed,
					Race = wanted.Info.Race
				});

				if (planet != null)
					messages.Add(L18N.T_RandomOfSerial("gm.violator.news.known.from",
						args: RichTexts.Bolded(planet.Title)));
			}

			if (wanted.Info.KnownFirstName)
			{
				var name = Deps.Faker.GetOrDefault?.FirstLastName(GameFakerValueKind.ORIGINAL,
					new PersonaResult { Seed = wanted.Info.Seed, Race = wanted.Info.Race });

				if (name != null)
					messages.Add(L18N.T_RandomOfSerial("gm.violator.news.known.first.name",
						args: RichTexts.Bolded(name.Value.First)));
			}

			if (wanted.Info.KnownLastName)
			{
				var name = Deps.Faker.GetOrDefault?.FirstLastName(GameFakerValueKind.ORIGINAL,
					new PersonaResult { Seed = wanted.Info.Seed, Race = wanted.Info.Race });

				if (name != null)
					messages.Add(L18N.T_RandomOfSerial("gm.violator.news.known.last.name",
						args: RichTexts.Bolded(name.Value.Last)));
			}

			if (wanted.Info.KnownDateOfBirth)
			{
				var dateOfBirth = Deps.Faker.GetOrDefault?.DateOfBirth(GameFakerValueKind.ORIGINAL, new PersonaResult
				{
					Seed = wanted.Info.Seed,
					Race = wanted.Info.Race
				});

				if (dateOfBirth != null)
					messages.Add(L18N.T_RandomOfSerial("gm.violator.news.known.dob",
						args: RichTexts.Bolded(dateOfBirth.Value.ToString("yyyy-MM-dd"))));
			}

			incidentSpec.Title = new[]
			{
				L18N.T("gm.violator.news.title"),
			};

			incidentSpec.Description = new[] { wanted.Info.Trait.Title };

			// The cover image depends on the trait asset's name. The mimic check runs second, so a
			// name containing both words gets the mimic cover, and any other trait keeps the
			// spec's default image.
			if (wanted.Info.Trait.name.Contains("pyro", StringComparison.OrdinalIgnoreCase))
				incidentSpec.Image = new[] { "tv@cover-fire-station" };

			if (wanted.Info.Trait.name.Contains("mimic", StringComparison.OrdinalIgnoreCase))
				incidentSpec.Image = new[] { "tv@cover-lab-breakout" };

			incidentSpec.NewsText = messages.ToArray();

			incidentSpec.ShownTypeOption = new string[0];

			Deps.Storyteller.GetOrDefault?.SpawnIncident(incidentSpec, false);
		}

		/// <summary>
		/// Unlike MarkAsFoundViolator, this closes the record whatever its state, sets EndDate and
		/// fires no trigger. A visit with no wanted record is ignored.
		/// </summary>
		public void Found(GamePersonaVisit visit)
		{
			var wanted = FindWanted(visit);

			if (wanted == null) return;

			wanted.State = GameViolatorWantedState.FOUND;
			wanted.EndDate = GameDate.Now;
			Version++;
		}
	}
}
