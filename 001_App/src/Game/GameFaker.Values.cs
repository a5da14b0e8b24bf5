namespace Game {
	using App.BehaviourX;
	using App.DataTypes;
	using App.DataTypes.Story;
	using App.Game;
	using System;
	using System.Linq;
	using Random = Unity.Mathematics.Random;

	public partial class GameFaker {

		/// <summary>
		/// The visitor's ship and its registered name. Fakes keep nothing of the ship but its
		/// name: VERY_SIMILAR_FAKE changes the number, SIMILAR_FAKE the suffix, FAKE the whole name.
		/// </summary>
		public FakeSpaceship Spaceship(GameFakerValueKind valueKind, PersonaResult personaResult) {
			var random = new Random(personaResult.Seed + 31);
			var ships = storyUniverse.Get?.Spaceships ?? Array.Empty<StorySpaceship>();
			var ship = ships.Length == 0 ? null : ships[random.NextInt(ships.Length)];
			var name = SpaceshipName(random, ship ? ship.ShipClass : "");
			if (!valueKind.IsFake()) {
				return new FakeSpaceship { Spaceship = ship, Name = name };
			}

			// A fake ship is another one wherever there is another one, so its class differs too.
			var others = ships.Where(one => one != ship).ToArray();
			var fakeShip = others.Length == 0 ? ship : others[random.NextInt(others.Length)];
			var fakeName = name;
			var suffixes = storyUniverse.Get?.SpaceshipNameSuffixes ?? Array.Empty<string>();
			var otherSuffixes = suffixes.Where(one => one != name.Suffix).ToArray();
			if (valueKind == GameFakerValueKind.VERY_SIMILAR_FAKE || (valueKind == GameFakerValueKind.SIMILAR_FAKE && otherSuffixes.Length == 0)) {
				fakeName.Number = name.Number > 9 ? name.Number - random.NextInt(1, 10) : name.Number + random.NextInt(1, 10);
			} else if (valueKind == GameFakerValueKind.SIMILAR_FAKE) {
				fakeName.Suffix = otherSuffixes[random.NextInt(otherSuffixes.Length)];
			} else {
				var tries = 100;
				while (fakeName == name && tries-- > 0) {
					fakeName = SpaceshipName(random, fakeShip ? fakeShip.ShipClass : "");
				}
			}

			return new FakeSpaceship { Spaceship = fakeShip, Name = fakeName };
		}

		/// <summary>
		/// A name from the story's spaceship names; without suffixes in the story the ship class
		/// serves as the suffix.
		/// </summary>
		private FakeSpaceshipName SpaceshipName(Random rnd, string shipClass) {
			var names = storyUniverse.Get?.SpaceshipNames ?? Array.Empty<StoryName>();
			var suffixes = storyUniverse.Get?.SpaceshipNameSuffixes ?? Array.Empty<string>();
			return new FakeSpaceshipName {
				Name = names.Length == 0 ? null : names[rnd.NextInt(names.Length)],
				Suffix = suffixes.Length == 0 ? shipClass : suffixes[rnd.NextInt(suffixes.Length)],
				Number = rnd.NextInt(1, 1000)
			};
		}

		/// <summary>
		/// Fakes draw from the race's very similar races, its similar races, or any other race in
		/// the story, falling back to the wider group when the narrower one is empty.
		/// </summary>
		public AlienRace Race(GameFakerValueKind valueKind, PersonaResult personaResult) {
			var race = personaResult.Race;
			if (!valueKind.IsFake()) {
				return race;
			}

			AlienRace[] Others(AlienRace[] races) => (races ?? Array.Empty<AlienRace>()).Where(one => one && one != race).ToArray();
			var options = valueKind == GameFakerValueKind.VERY_SIMILAR_FAKE ? Others(race.VerySimilarRaces) : Array.Empty<AlienRace>();
			if (options.Length == 0 && valueKind != GameFakerValueKind.FAKE) {
				options = Others(race.SimilarRaces);
			}

			if (options.Length == 0) {
				options = Others(storyUniverse.Get?.Races);
			}

			var random = new Random(personaResult.Seed + 17);
			return options.Length == 0 ? race : options[random.NextInt(options.Length)];
		}

		/// <summary>
		/// The visitor's photo in another look: SIMILAR_ORIGINAL re-rolls the features the species
		/// lets vary, fakes re-roll the others (one feature, two, or all of them), so they show
		/// someone else.
		/// </summary>
		public PersonaResult Persona(GameFakerValueKind valueKind, PersonaResult personaResult) {
			if (!personaSpawner.Try(out var spawner)) {
				return personaResult;
			}

			var @params = personaResult.Params;
			if (valueKind != GameFakerValueKind.ORIGINAL) {
				var maxVariant = valueKind == GameFakerValueKind.VERY_SIMILAR_FAKE ? 1 : valueKind == GameFakerValueKind.SIMILAR_FAKE ? 2 : int.MaxValue;
				@params = spawner.RandomizeVariant(valueKind.IsFake(), maxVariant, personaResult.Race, personaResult.Character, personaResult.Params, personaResult.Seed + 23);
			}

			return spawner.Create(randomize: false, customRace: personaResult.Race, customCharacter: personaResult.Character,
				customParams: @params, customSeed: personaResult.Seed, miniViewCreate: false);
		}

		/// <summary>
		/// Today's date; fakes are a few days off (1–3, 4–14, 15–120 days), either way.
		/// </summary>
		public GameDate Now(GameFakerValueKind valueKind, PersonaResult personaResult) {
			var random = new Random(personaResult.Seed + 3);
			var now = universe.Get?.Now ?? GameDate.Now;
			var sign = random.NextBool() ? 1 : -1;
			switch (valueKind) {
				case GameFakerValueKind.VERY_SIMILAR_FAKE: return now.Add(day: sign * random.NextInt(1, 4));
				case GameFakerValueKind.SIMILAR_FAKE: return now.Add(day: sign * random.NextInt(4, 15));
				case GameFakerValueKind.FAKE: return now.Add(day: sign * random.NextInt(15, 121));
			}

			return now;
		}

		/// <summary>
		/// A valid pass was issued up to maxYears ago and runs maxYears from its issue, so it
		/// expires after today; a fake one expired 1–3 days, 4–30 days or up to maxYears ago. It
		/// draws the same first number as IssueAt, so one random state gives a matching pair.
		/// </summary>
		private GameDate ExpiredAt(GameFakerValueKind valueKind, int maxYears, Random random) {
			maxYears = Math.Max(1, maxYears);
			var passedDays = random.NextInt(1, maxYears * 365);
			var now = universe.Get?.Now ?? GameDate.Now;
			switch (valueKind) {
				case GameFakerValueKind.VERY_SIMILAR_FAKE: return now.Add(day: -random.NextInt(1, 4));
				case GameFakerValueKind.SIMILAR_FAKE: return now.Add(day: -random.NextInt(4, 31));
				case GameFakerValueKind.FAKE: return now.Add(day: -random.NextInt(31, maxYears * 365 + 31));
			}

			return now.Add(year: maxYears, day: -passedDays);
		}

		/// <summary>
		/// A valid pass was issued 1 day to maxYears ago; a fake one is dated after today (1–3 days,
		/// 4–30 days, or up to maxYears ahead).
		/// </summary>
		private GameDate IssueAt(GameFakerValueKind valueKind, int maxYears, Random random) {
			maxYears = Math.Max(1, maxYears);
			var passedDays = random.NextInt(1, maxYears * 365);
			var now = universe.Get?.Now ?? GameDate.Now;
			switch (valueKind) {
				case GameFakerValueKind.VERY_SIMILAR_FAKE: return now.Add(day: random.NextInt(1, 4));
				case GameFakerValueKind.SIMILAR_FAKE: return now.Add(day: random.NextInt(4, 31));
				case GameFakerValueKind.FAKE: return now.Add(day: random.NextInt(31, maxYears * 365 + 31));
			}

			return now.Add(day: -passedDays);
		}

		/// <summary>
		/// A planet of another species that the visitor's species does not come from; the visitor's
		/// own when the story has no such planet.
		/// </summary>
		private StoryPlanet FromPlanetInvalid(PersonaResult result) {
			var own = result.Race.Species.Data.Planets;
			var others = (storyUniverse.Get?.Races ?? Array.Empty<AlienRace>())
				.Where(race => race)
				.SelectMany(race => race.Species.Data.Planets)
				.Where(planet => planet && !own.Contains(planet))
				.Distinct()
				.ToArray();
			if (others.Length == 0) {
				return FromPlanet(GameFakerValueKind.ORIGINAL, result);
			}

			var random = new Random(result.Seed + 5);
			return others[random.NextInt(others.Length)];
		}

	}

}
