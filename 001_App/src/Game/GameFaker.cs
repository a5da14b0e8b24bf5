/*
 * Builds the values shown on a persona's documents, each in one of several kinds: the original, a
 * slightly varied original, or fakes that drift further from it. Most generators seed a fresh
 * Unity.Mathematics.Random from the persona seed, sometimes plus a salt or name hashes, so a
 * persona yields the same original every time and a fake differs from it in a repeatable way.
 * GenerateDocument fills every field through GenerateDocumentField, which uses FetchFieldValue for
 * originals or GenerateFieldInvalidValue for fakes; both reach the per-method generators through
 * Any. Two kinds of state are shared: the injected random field, which advances on each NextInt,
 * NextBool or NextSeed call, and visit.Result.Data, which caches values that are not unique per
 * document.
 */
namespace Game {
	using App.BehaviourX;
	using App.DataTypes;
	using App.DataTypes.Alien;
	using App.DataTypes.Story;
	using App.Game;
	using App.Systems;
	using Common;
	using Common.DI;
	using Common.Ext;
	using Common.Types;
	using Common.Unity.Ext;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using Unity.Mathematics;
	using UnityEngine;
	using Random = Unity.Mathematics.Random;

	public partial class GameFaker {

		/// <summary>
		/// Plain first and last name pair; the operators compare both strings field by field.
		/// </summary>
		public struct FakeFirstLastName {

			public string First;
			public string Last;

			public override string ToString() => $"{First} {Last}";

			public static bool operator ==(FakeFirstLastName o1, FakeFirstLastName o2) => o1.First == o2.First && o1.Last == o2.Last;
			public static bool operator !=(FakeFirstLastName o1, FakeFirstLastName o2) => o1.First != o2.First || o1.Last != o2.Last;

		}

		/// <summary>
		/// Ship name shown as the story name, then suffix and number joined by a dash, for example
		/// a Suffix of X with Number 12 gives "… X-12".
		/// </summary>
		public struct FakeSpaceshipName {

			public StoryName Name;
			public string Suffix;
			public int Number;

			public override string ToString() => $"{Name.GetName()} {Suffix}-{Number}";

			public static bool operator ==(FakeSpaceshipName o1, FakeSpaceshipName o2) => o1.Number == o2.Number && o1.Name == o2.Name && o1.Suffix == o2.Suffix;
			public static bool operator !=(FakeSpaceshipName o1, FakeSpaceshipName o2) => o1.Number != o2.Number || o1.Name != o2.Name || o1.Suffix != o2.Suffix;

		}

		/// <summary>
		/// A story spaceship paired with the generated name it is shown under; the operators
		/// compare both parts.
		/// </summary>
		public struct FakeSpaceship {

			public StorySpaceship Spaceship;
			public FakeSpaceshipName Name;

			public override string ToString() => Name.ToString();

			public static bool operator ==(FakeSpaceship o1, FakeSpaceship o2) => o1.Spaceship == o2.Spaceship && o1.Name == o2.Name;
			public static bool operator !=(FakeSpaceship o1, FakeSpaceship o2) => o1.Spaceship != o2.Spaceship || o1.Name != o2.Name;

		}

		private Inject<StoryUniverse> storyUniverse;
		private Inject<GameUniverse> universe;
		private Inject<PersonaSpawner> personaSpawner;
		/// <summary>
		/// Shared generator that is not tied to any persona, so the order of calls into it changes
		/// every later draw it makes.
		/// </summary>
		private Random random = Dependency.Get<Random>();

		/// <summary>
		/// Each access consumes one draw from the shared generator to seed an independent Random.
		/// </summary>
		public Random NewRandom => new Random(NextSeed());

		public uint NextSeed() => this.random.NextUInt();

		public bool NextBool() => this.random.NextBool();

		public int NextInt(int max) => this.random.NextInt(max);
		public int NextInt(int min, int max) => this.random.NextInt(min, max);

		/// <summary>
		/// Draws from [min, max) until the value falls outside [except - range, except + range].
		/// For min 20, max 61, except 30 and range 7, only values below 23 or above 37 are
		/// accepted. After 100 misses, one last unrestricted draw is returned.
		/// </summary>
		public int NextInt(int min, int max, int except, int range = 0) {
			var tries = 100;
			while (tries-- > 0) {
				var value = this.random.NextInt(min, max);
				if (value > (except + range) || value < (except - range)) {
					return value;
				}
			}

			return this.random.NextInt(min, max);
		}

		/// <summary>
		/// Dispatches a field method to its generator, passing the persona result of the visit; the
		/// document and field are needed only by the UID, EXPIRED_AT, SERIAL_ID and RACE_ATTR
		/// methods. PROFESSION and unmatched methods yield null, and VISIT_PURPOSE gives the same
		/// localized text for every kind.
		/// </summary>
		public object Any(GameFakerValueKind valueKind, GameFakerMethod method, GamePersonaVisit visit, StoryDocumentField fieldContext = null, StoryDocument context = null) {
			var personaResult = visit.Result;
			switch (method) {
				case GameFakerMethod.EMPTY: return null;

				case GameFakerMethod.AGE:
					return Age(valueKind, personaResult);
				case GameFakerMethod.DOB:
					return DateOfBirth(valueKind, personaResult);
				case GameFakerMethod.GALAXY_PASS_UID:
					return GalaxyPassUid(valueKind, personaResult);
				case GameFakerMethod.GALAXY_PASS_EXPIRED_AT:
					return GalaxyPassExpiredAt(valueKind, personaResult);
				case GameFakerMethod.GALAXY_PASS_ISSUED_AT:
					return GalaxyPassIssuedAt(valueKind, personaResult);
				case GameFakerMethod.NAME:
					return FirstLastName(valueKind, personaResult);
				case GameFakerMethod.SPACESHIP:
					return Spaceship(valueKind, personaResult);
				case GameFakerMethod.SPACESHIP_CLASS:
					return SpaceshipClass(valueKind, personaResult);
				case GameFakerMethod.SEX:
					return Sex(valueKind, personaResult);
				case GameFakerMethod.HEIGHT:
					return Height(valueKind, personaResult);
				case GameFakerMethod.NOW_DATE:
					return Now(valueKind, personaResult);
				case GameFakerMethod.UID:
					// With no field, the UID length falls back to 8; otherwise the field's Max is
					// used as the length.
					return UID(valueKind, personaResult, context, fieldContext == null ? 8 : fieldContext.Max);
				case GameFakerMethod.EXPIRED_AT:
					return ExpiredAt(valueKind, personaResult, context, fieldContext);
				case GameFakerMethod.MONEY:
					return Money(valueKind, personaResult);
				case GameFakerMethod.DNA:
					return DNA(valueKind, personaResult);
				case GameFakerMethod.FROM_PLANET:
					return FromPlanet(valueKind, personaResult);
				case GameFakerMethod.PROFESSION:
					return null;
				case GameFakerMethod.RACE:
					return Race(valueKind, personaResult);
				case GameFakerMethod.PERSONA:
					return personaResult;
				case GameFakerMethod.PERSONA_VARIANT:
					return Persona(valueKind, personaResult);
				case GameFakerMethod.VISIT_PURPOSE:
					return L18N.T("game.person.visit.purpose.private");
				case GameFakerMethod.SERIAL_ID:
					return SerialId(valueKind, personaResult, context, fieldContext);
				case GameFakerMethod.LOGO:
					return Logo(valueKind, personaResult);
				case GameFakerMethod.WEIGHT:
					return Weight(valueKind, personaResult);
				case GameFakerMethod.RACE_ATTR:
					return RaceAttr(valueKind, personaResult, context, fieldContext);
			}

			return null;
		}

		/// <summary>
		/// The seed depends only on the visit, so repeated calls with the same bounds return the
		/// same number.
		/// </summary>
		public float NextFloat(GamePersonaVisit visit, float min, float max) {
			var random = new Random(visit.Result.Seed);
			return random.NextFloat(min, max);
		}

		/// <summary>
		/// The salt lets callers get separate but still repeatable streams for the same persona.
		/// </summary>
		public Random NewRandomOf(GamePersonaVisit visit, uint salt = 0) {
			return new Random(visit.Result.Seed + salt);
		}

		public object Any(GameFakerValueKind valueKind, StoryDocumentField field, GamePersonaVisit visit, StoryDocument context = null) {
			return Any(valueKind, field.Method, visit, field, context);
		}

		/// <summary>
		/// Picks a value for a species attribute whose Code matches the field name, compared
		/// without regard to case. If the attribute is not found, an error is logged and an empty
		/// string is returned.
		/// </summary>
		private string RaceAttr(GameFakerValueKind valueKind, PersonaResult personaResult, StoryDocument context, StoryDocumentField fieldContext) {
			var code = fieldContext.GetName();
			var attr = personaResult.Race.Species.Data.Attributes.FirstOrDefault(attribute => string.Equals(attribute.Code, code, StringComparison.InvariantCultureIgnoreCase));
			if (attr == null) {
				Debug.LogError($"Cannot find race attr with code = '{code}' for document = {context.GetName()}, race = {personaResult.Race}");
				return "";
			}

			// A null or empty Options array is rejected here and a single option could never yield a
			// different fake, so both return an empty string.
			if (attr.Options == null || attr.Options.Length == 0) {
				Debug.LogError($"Race attr with code = '{code}' doesn't have options to generate");
				return "";
			}

			if (attr.Options != null && attr.Options.Length == 1) {
				Debug.LogError($"Race attr with code = '{code}' doesn't have multiple options to generate fakes");
				return "";
			}

			// The +111 salt keeps this stream apart from the unsalted persona stream that the
			// other generators use.
			var randomPersona = new Random(personaResult.Seed + 111);
			var optionIndex = randomPersona.NextInt(attr.Options.Length);
			var option = attr.Options[optionIndex];
			var fake = option;

			// Similar fakes move one step to a neighbouring option, wrapping at both ends. With 4
			// options, index 0 stepping down becomes 3, and index 3 stepping up becomes 0.
			if (valueKind == GameFakerValueKind.SIMILAR_FAKE || valueKind == GameFakerValueKind.VERY_SIMILAR_FAKE) {
				if (randomPersona.NextBool()) {
					optionIndex++;
				} else {
					optionIndex--;
				}

				if (optionIndex < 0) {
					optionIndex = attr.Options.Length - 1;
				}

				if (optionIndex >= attr.Options.Length) {
					optionIndex = 0;
				}

				fake = attr.Options[optionIndex];
			} else if (valueKind == GameFakerValueKind.FAKE) {
				var tries = 100;
				while (tries-- > 0) {
					var index = randomPersona.NextInt(attr.Options.Length);
					fake = attr.Options[index];
					if (fake != option) {
						break;
					}
				}
			}

			return fake;
		}

		/// <summary>
		/// Stored height is offset by 150. The kind sets the size of a signed shift, and NextInt's
		/// upper bound is exclusive: SIMILAR_ORIGINAL shifts by 1–2, VERY_SIMILAR_FAKE by 3–6,
		/// SIMILAR_FAKE by 7–11 and FAKE by 12–34. A stored 20 under FAKE can therefore come out
		/// anywhere from 136 to 204.
		/// </summary>
		public int Height(GameFakerValueKind valueKind, PersonaResult personaResult) {
			var random = new Random(personaResult.Seed);
			var height = personaResult.Height + 150;

			switch (valueKind) {
				case GameFakerValueKind.SIMILAR_ORIGINAL: {
						height += (random.NextBool() ? 1 : -1) * random.NextInt(1, 3);
						break;
					}
				case GameFakerValueKind.VERY_SIMILAR_FAKE: {
						height += (random.NextBool() ? 1 : -1) * random.NextInt(3, 7);
						break;
					}
				case GameFakerValueKind.SIMILAR_FAKE: {
						height += (random.NextBool() ? 1 : -1) * random.NextInt(7, 12);
						break;
					}
				case GameFakerValueKind.FAKE: {
						height += (random.NextBool() ? 1 : -1) * random.NextInt(12, 35);
						break;
					}
			}

			return height;
		}

		/// <summary>
		/// Picks a base weight in the species range, inclusive at both ends, then builds the band
		/// that the deviation allows around it. For weight 70 with deviation (-2, 3), the band is
		/// 68 to 74; VERY_SIMILAR_FAKE then lands on 75–76 or 66–67, just outside the band.
		/// </summary>
		private int Weight(GameFakerValueKind valueKind, PersonaResult personaResult) {
			var random = new Random(personaResult.Seed);
			var data = personaResult.Race.Species.Data;
			var weight = random.NextInt(data.Weight.min, data.Weight.max + 1);
			var minWeight = weight + data.WeightDeviation.min;
			var maxWeight = weight + data.WeightDeviation.max + 1;
			// With zero deviation the band collapses to the base weight itself, and
			// SIMILAR_ORIGINAL keeps that exact value.
			if (data.WeightDeviation.IsZero()) {
				maxWeight = weight;
				minWeight = weight;
			}

			var result = weight;

			switch (valueKind) {
				case GameFakerValueKind.SIMILAR_ORIGINAL: {
						if (!data.WeightDeviation.IsZero()) {
							result = weight + random.NextInt(data.WeightDeviation.min, data.WeightDeviation.max + 1);
						}
						break;
					}
				case GameFakerValueKind.VERY_SIMILAR_FAKE: {
						result = random.NextBool() ? maxWeight + random.NextInt(1, 3) : minWeight - random.NextInt(1, 3);
						break;
					}
				case GameFakerValueKind.SIMILAR_FAKE: {
						result = random.NextBool() ? maxWeight + random.NextInt(3, 5) : minWeight - random.NextInt(3, 5);
						break;
					}
				case GameFakerValueKind.FAKE: {
						result = random.NextBool() ? maxWeight + random.NextInt(6, 20) : minWeight - random.NextInt(6, 20);
						break;
					}
			}

			// Fakes below the band can reach zero or less, so the result is clamped to at least 1.
			if (result <= 0) {
				result = 1;
			}

			return result;
		}

		/// <summary>
		/// Walks the species sexes in ascending MinFemale order. It keeps the first one, then
		/// replaces it with each later sex whose MinFemale is below the persona's Female value, so
		/// the last threshold passed wins. All three fake kinds go to SexInvalid instead.
		/// </summary>
		public AlienSpeciesSex Sex(GameFakerValueKind valueKind, PersonaResult personaResult) {
			if (valueKind == GameFakerValueKind.VERY_SIMILAR_FAKE || valueKind == GameFakerValueKind.SIMILAR_FAKE || valueKind == GameFakerValueKind.FAKE) {
				return SexInvalid(personaResult);
			}

			var realSortedSexes = personaResult.Race.Species.Data.Sexes.OrderBy(sex => sex.MinFemale);

			AlienSpeciesSex firstValidSex = null;
			foreach (var sex in realSortedSexes) {
				if (firstValidSex == null || personaResult.Female > sex.MinFemale) {
					firstValidSex = sex;
				}
			}

			return firstValidSex;
		}

		/// <summary>
		/// Shuffles the sexes until the first one differs by reference from the original, for up to
		/// 99 tries. The shuffle order comes from GameRandom.Default rather than the persona seed,
		/// so this result is not tied to the seed. With one sex or none, the original is returned.
		/// </summary>
		private AlienSpeciesSex SexInvalid(PersonaResult personaResult) {
			if (personaResult.Race.Species.Data.Sexes.Length > 1) {
				var orgSex = Sex(GameFakerValueKind.ORIGINAL, personaResult);
				var invalidSex = orgSex;
				var tries = 100;
				while ((object) orgSex == invalidSex && --tries > 0) {
					invalidSex = personaResult.Race.Species.Data.Sexes.OrderBy(sex => GameRandom.Default.Range(0, int.MaxValue)).First();
				};

				return invalidSex;
			}

			return Sex(GameFakerValueKind.ORIGINAL, personaResult);
		}

		/// <summary>
		/// Draws the age from the species range, inclusive at both ends. NextInt(1, 2) always gives
		/// 1 and NextInt(-2, -1) always gives -2, so VERY_SIMILAR_FAKE is age+1 or age-2, while
		/// SIMILAR_FAKE adds 3–6 or subtracts 3–7.
		/// </summary>
		public int Age(GameFakerValueKind valueKind, PersonaResult personaResult) {
			var random = new Random(personaResult.Seed);
			var data = personaResult.Race.Species.Data;
			var age = random.NextInt(data.Age.min, data.Age.max + 1);

			switch (valueKind) {
				case GameFakerValueKind.VERY_SIMILAR_FAKE: {
						return age + (random.NextBool() ? random.NextInt(1, 2) : random.NextInt(-2, -1));
					}
				case GameFakerValueKind.SIMILAR_FAKE: {
						return age + (random.NextBool() ? random.NextInt(3, 7) : random.NextInt(-7, -2));
					}
				case GameFakerValueKind.FAKE: {
						// FAKE uses the shared generator rather than the persona seed, and keeps
						// at least 8 years away from the original age, within the species range
						// when the 100 tries allow it.
						return NextInt(data.Age.min, data.Age.max + 1, age, 7);
					}
			}

			return age;
		}

		/// <summary>
		/// Age is computed with the same kind, so a faked age already moves the date. The fixed
		/// reference date is moved by -age in its first component and by seeded offsets in the
		/// other two, then fake kinds add further shifts of growing size.
		/// </summary>
		public GameDate DateOfBirth(GameFakerValueKind valueKind, PersonaResult personaResult) {
			var random = new Random(personaResult.Seed);
			var age = Age(valueKind, personaResult); ;
			var date = new GameDate(9, 3, 3020).Add(-age, random.NextInt(-6, 6), random.NextInt(-15, 15));
			switch (valueKind) {
				case GameFakerValueKind.VERY_SIMILAR_FAKE: {
						date = date.Add(0, 0, (random.NextBool() ? 1 : -1) * random.NextInt(1, 4));
						break;
					}
				case GameFakerValueKind.SIMILAR_FAKE: {
						date = date.Add(0, 0, (random.NextBool() ? 1 : -1) * random.NextInt(4, 15));
						break;
					}
				case GameFakerValueKind.FAKE: {
						date = date.Add(
							(random.NextBool() ? 1 : -1) * random.NextInt(0, 2),
							(random.NextBool() ? 1 : -1) * random.NextInt(0, 12),
							(random.NextBool() ? 1 : -1) * random.NextInt(4, 15));
						break;
					}
			}

			return date;
		}

		/// <summary>
		/// Builds a binary string of the field's Max length, seeded by the persona and the document
		/// name hash, so each document type gets its own serial. Fakes flip one char, two to three
		/// chars, or the whole string.
		/// </summary>
		public string SerialId(GameFakerValueKind valueKind, PersonaResult personaResult, StoryDocument context, StoryDocumentField fieldContext) {
			var random = new Random(personaResult.Seed + (uint) context.GetName().GetHashCode());
			var allowedChars = "01";

			var originalSerialId = RandomString(fieldContext.Max, allowedChars, random);

			switch (valueKind) {
				case GameFakerValueKind.VERY_SIMILAR_FAKE:
					return ReplaceRandomChars(originalSerialId, 1, allowedChars, random);
				case GameFakerValueKind.SIMILAR_FAKE:
					return ReplaceRandomChars(originalSerialId, random.NextInt(2, 4), allowedChars, random);
				case GameFakerValueKind.FAKE:
					return ReplaceRandomChars(originalSerialId, originalSerialId.Length, allowedChars, random);
			}

			return originalSerialId;
		}

		/// <summary>
		/// Fake kinds show the logo of whatever race Race returns for that kind, while the other
		/// kinds use the persona's own race logo.
		/// </summary>
		public Sprite Logo(GameFakerValueKind valueKind, PersonaResult personaResult) {
			if (valueKind == GameFakerValueKind.VERY_SIMILAR_FAKE || valueKind == GameFakerValueKind.SIMILAR_FAKE || valueKind == GameFakerValueKind.FAKE) {
				return Race(valueKind, personaResult).Logo;
			}

			return personaResult.Race.Logo;
		}

		/// <summary>
		/// Lowercase letter id, seeded by the persona plus the document name hash; fakes follow the
		/// same one, two-to-three or whole-string replacement pattern as SerialId.
		/// </summary>
		public string UID(GameFakerValueKind valueKind, PersonaResult personaResult, StoryDocument document, int length = 8) {
			var random = new Random(personaResult.Seed + (uint) (document.GetName().GetHashCode()));
			var allowedChars = "qwertyuiopasdfghjklzxcvbnm";

			var originalUid = RandomString(length, allowedChars, random);

			switch (valueKind) {
				case GameFakerValueKind.VERY_SIMILAR_FAKE:
					return ReplaceRandomChars(originalUid, 1, allowedChars, random);
				case GameFakerValueKind.SIMILAR_FAKE:
					return ReplaceRandomChars(originalUid, random.NextInt(2, 4), allowedChars, random);
				case GameFakerValueKind.FAKE:
					return ReplaceRandomChars(originalUid, originalUid.Length, allowedChars, random);
			}

			return originalUid;
		}

		/// <summary>
		/// Builds a string from the species DNA length and symbol set, with the same replacement
		/// tiers as UID.
		/// </summary>
		public string DNA(GameFakerValueKind valueKind, PersonaResult personaResult) {
			var random = new Random(personaResult.Seed);
			var dna = personaResult.Race.Species.Data.Dna;
			var originalDna = RandomString(dna.Length, dna.Symbols, random);
			switch (valueKind) {
				case GameFakerValueKind.VERY_SIMILAR_FAKE:
					return ReplaceRandomChars(originalDna, 1, dna.Symbols, random);
				case GameFakerValueKind.SIMILAR_FAKE:
					return ReplaceRandomChars(originalDna, random.NextInt(2, 4), dna.Symbols, random);
				case GameFakerValueKind.FAKE:
					return ReplaceRandomChars(originalDna, originalDna.Length, dna.Symbols, random);
			}

			return originalDna;
		}

		/// <summary>
		/// The version sets both the salt and the length: 2 gives 7 chars, 3 gives 8, and any other
		/// version gives 6. A nonzero seed replaces the persona-derived one entirely.
		/// </summary>
		public string GalaxyPassUid(GameFakerValueKind valueKind, PersonaResult personaResult, int version = 1, uint seed = 0) {
			Random random;
			if (seed == 0) {
				random = new Random(personaResult.Seed + (uint) version);
			} else {
				random = new Random(seed);
			}

			var length = 6;
			switch (version) {
				case 2:
					length = 7;
					break;
				case 3:
					length = 8;
					break;
			}

			var allowedChars = "qwertyuiopasdfghjklzxcvbnm";
			var uid = RandomString(length, allowedChars, random);

			switch (valueKind) {
				case GameFakerValueKind.VERY_SIMILAR_FAKE:
					uid = ReplaceRandomChars(uid, 1, allowedChars, random);
					break;
				case GameFakerValueKind.SIMILAR_FAKE:
					uid = ReplaceRandomChars(uid, random.NextInt(2, 4), allowedChars, random);
					break;
				case GameFakerValueKind.FAKE:
					uid = ReplaceRandomChars(uid, uid.Length, allowedChars, random);
					break;
			}

			return uid;
		}

		public GameDate GalaxyPassExpiredAt(GameFakerValueKind valueKind, PersonaResult personaResult) {
			var random = new Random(personaResult.Seed);
			return ExpiredAt(valueKind, personaResult.Race.Species.Data.GalaxyPassValidityPeriodMaximum, random);
		}

		/// <summary>
		/// Mixing in the document and field name hashes gives each expiry field of each document
		/// its own date for the same persona.
		/// </summary>
		public GameDate ExpiredAt(GameFakerValueKind valueKind, PersonaResult personaResult, StoryDocument document, StoryDocumentField field) {
			var random = new Random(personaResult.Seed + (uint) (document.GetName().GetHashCode()) + (uint) (field.GetName().GetHashCode()));
			return ExpiredAt(valueKind, personaResult.Race.Species.Data.GalaxyPassValidityPeriodMaximum, random);
		}

		public GameDate GalaxyPassIssuedAt(GameFakerValueKind valueKind, PersonaResult personaResult) {
			var random = new Random(personaResult.Seed);
			return IssueAt(valueKind, personaResult.Race.Species.Data.GalaxyPassValidityPeriodMaximum, random);
		}

		/// <summary>
		/// Name pools are limited to entries marked 'X' or matching the persona's original sex
		/// code. VERY_SIMILAR_FAKE changes only the last name, SIMILAR_FAKE only the first, and
		/// FAKE both; each retries up to 100 times in total for a differing value.
		/// </summary>
		public FakeFirstLastName FirstLastName(GameFakerValueKind valueKind, PersonaResult personaResult, uint seed = 0) {
			var sex = Sex(GameFakerValueKind.ORIGINAL, personaResult);
			var random = new Random(seed == 0 ? personaResult.Seed : seed);
			var firstNameOptions = personaResult.Race.Species.Data.Names
				.Where(name => name.Sex == 'X' || name.Sex == sex.Code).Select(name => name.FirstOptions).SelectMany(name => name).ToArray();
			var lastNameOptions = personaResult.Race.Species.Data.Names
				.Where(name => name.Sex == 'X' || name.Sex == sex.Code).Select(name => name.LastOptions).SelectMany(name => name).ToArray();
			var name = new FakeFirstLastName() {
				First = firstNameOptions[random.NextInt(firstNameOptions.Length)],
				Last = lastNameOptions[random.NextInt(lastNameOptions.Length)]
			};

			var last = name.Last;
			var first = name.First;
			var tries = 100;
			if (valueKind == GameFakerValueKind.VERY_SIMILAR_FAKE) {
				while (tries-- > 0) {
					last = lastNameOptions[random.NextInt(lastNameOptions.Length)];
					if (last != name.Last) {
						break;
					}
				}
			} else if (valueKind == GameFakerValueKind.SIMILAR_FAKE) {
				while (tries-- > 0) {
					first = firstNameOptions[random.NextInt(firstNameOptions.Length)];
					if (first != name.First) {
						break;
					}
				}
			} else if (valueKind == GameFakerValueKind.FAKE) {
				while (tries-- > 0) {
					first = firstNameOptions[random.NextInt(firstNameOptions.Length)];
					last = lastNameOptions[random.NextInt(lastNameOptions.Length)];
					if (last != name.Last && first != name.First) {
						break;
					}
				}
			}

			// Custom names on the character override the chosen parts, faked ones included.
			if (personaResult.Character) {
				if (personaResult.Character.CustomFirstName != string.Empty) {
					first = personaResult.Character.CustomFirstName;
				}

				if (personaResult.Character.CustomLastName != string.Empty) {
					last = personaResult.Character.CustomLastName;
				}
			}

			name.Last = last;
			name.First = first;

			return name;
		}

		/// <summary>
		/// Base amount is 10000–10999. Fake kinds apply a signed shift of 100–199, 200–899 or
		/// 900–1999, so a VERY_SIMILAR_FAKE of 10500 ends in 10301–10699 minus the base gap.
		/// </summary>
		public int Money(GameFakerValueKind valueKind, PersonaResult result) {
			var random = new Random(result.Seed);
			var money = 10000 + random.NextInt(0, 1000);
			switch (valueKind) {
				case GameFakerValueKind.VERY_SIMILAR_FAKE: {
						money -= (random.NextBool() ? 1 : -1) * random.NextInt(100, 200);
						break;
					}
				case GameFakerValueKind.SIMILAR_FAKE: {
						money -= (random.NextBool() ? 1 : -1) * random.NextInt(200, 900);
						break;
					}
				case GameFakerValueKind.FAKE: {
						money -= (random.NextBool() ? 1 : -1) * random.NextInt(900, 2000);
						break;
					}
			}

			return money;
		}

		public StoryPlanet FromPlanet(GameFakerValueKind valueKind, PersonaResult result) {
			if (valueKind == GameFakerValueKind.VERY_SIMILAR_FAKE || valueKind == GameFakerValueKind.SIMILAR_FAKE || valueKind == GameFakerValueKind.FAKE) {
				return FromPlanetInvalid(result);
			}

			// The original planet is an index drawn from the persona seed into the species planet
			// list.
			var planets = result.Race.Species.Data.Planets;
			var random = new Random(result.Seed);
			return planets[random.NextInt(planets.Count)];
		}

		/// <summary>
		/// The +8 salt separates the voice draw from the other persona streams; the value spans the
		/// full NextInt range.
		/// </summary>
		public int Voice(PersonaResult result) {
			var random = new Random(result.Seed + 8);
			return random.NextInt();
		}

		/// <summary>
		/// The class comes from the spaceship generated for the same kind, so a faked ship class
		/// follows the faked ship.
		/// </summary>
		public string SpaceshipClass(GameFakerValueKind valueKind, PersonaResult personaResult) {
			return Spaceship(valueKind, personaResult).Spaceship.ShipClass;
		}

		private FakeSpaceshipName SpaceshipName(Random rnd, StorySpaceship spaceship) {
			return SpaceshipName(rnd, spaceship.ShipClass);
		}

		/// <summary>
		/// Chooses one of the given kinds using the shared generator; an empty or null list means
		/// ORIGINAL, which writes the shared or cached original value. Any other kind reads the
		/// current value first, so the field must already be set. It writes and returns true only
		/// when the new value differs, except that SIMILAR_ORIGINAL counts as done even when
		/// nothing changed.
		/// </summary>
		public bool GenerateDocumentField(PersonaDocument doc, GamePersonaVisit visit, StoryDocumentField field, params GameFakerValueKind[] valueKinds) {
			var valueKind = valueKinds == null || valueKinds.Length == 0 ? GameFakerValueKind.ORIGINAL : valueKinds[NextInt(0, valueKinds.Length)];
			if (valueKind == GameFakerValueKind.ORIGINAL) {
				doc.SetValue(field.GetName(), FetchFieldValue(field, visit, doc.Type));
				return true;
			}

			var value = GenerateFieldInvalidValue(field, visit, doc.Type, valueKind);
			if (doc.GetValue(field.GetName()).Value != value.Value) {
				doc.SetValue(field.GetName(), value);
				return true;
			}

			return valueKind == GameFakerValueKind.SIMILAR_ORIGINAL;
		}

		/// <summary>
		/// First pass sets every field to an original or slightly varied original. Second pass
		/// shuffles the fields that are not always valid for the race and fakes up to
		/// invalidFieldCounts of them. An ArgumentNullException during that pass leaves the
		/// document as the first pass and any completed fakes left it.
		/// </summary>
		public PersonaDocument GenerateDocument(StoryDocument document, GamePersonaVisit visit, int invalidFieldCounts = 0) {
			var doc = new PersonaDocument(document, visit.Result);

			foreach (var field in document.Fields) {
				GenerateDocumentField(doc, visit, field, new GameFakerValueKind[] { GameFakerValueKind.ORIGINAL, GameFakerValueKind.SIMILAR_ORIGINAL });
			}

			var toGenerate = invalidFieldCounts;

			try {
				var validFields = document.Fields.Where(field => !document.IsAlwaysValid(field, visit.Race)).Randomized();
				var fields = validFields.Take(Mathf.Min(toGenerate, document.Fields.Length));

				foreach (var field in fields) {
					GenerateDocumentField(doc, visit, field, new GameFakerValueKind[] { GameFakerValueKind.SIMILAR_FAKE, GameFakerValueKind.VERY_SIMILAR_FAKE, GameFakerValueKind.FAKE });
				}
			} catch (ArgumentNullException) {
			}

			return doc;
		}

		/// <summary>
		/// Sums the base reward of each document type in the visit, then scales the total by a
		/// seeded factor in 0.75 to 1.25, so the same visit always earns the same amount.
		/// </summary>
		public GameResources GenerateInspectReward(GamePersonaVisit visit) {
			var resources = new GameResources();
			var random = new Random(visit.Result.Seed);
			foreach (var document in visit.Documents) {
				resources.Inc(document.Type.BaseReward);
			}

			var offset = random.NextFloat(-0.25f, 0.25f);
			resources.Mul(1 + offset);
			return resources;
		}

		/// <summary>
		/// Fields that are not unique per document are cached in the visit data by field name, so
		/// every document of the visit shows the same value. A new value is ORIGINAL or
		/// SIMILAR_ORIGINAL with even odds from the shared generator.
		/// </summary>
		public PersonaDocumentValue FetchFieldValue(StoryDocumentField field, GamePersonaVisit visit, StoryDocument context) {
			if (!field.UniquePerDocument && visit.Result.Data.TryGetValue(field.GetName(), out var data)) {
				return data;
			}

			var kind = (GameFakerValueKind) (NextInt(0, 2) == 0 ? GameFakerValueKind.ORIGINAL : GameFakerValueKind.SIMILAR_ORIGINAL);
			var value = new PersonaDocumentValue(Any(kind, field.Method, visit, field, context), kind);

			if (!field.UniquePerDocument) {
				visit.Result.Data[field.GetName()] = value;
			}

			return value;
		}

		/// <summary>
		/// Without an explicit kind, one of the three fake kinds is chosen with the shared
		/// generator.
		/// </summary>
		private PersonaDocumentValue GenerateFieldInvalidValue(StoryDocumentField field, GamePersonaVisit visit, StoryDocument context, GameFakerValueKind? valueKind = null) {
			var kinds = new GameFakerValueKind[] { GameFakerValueKind.VERY_SIMILAR_FAKE, GameFakerValueKind.SIMILAR_FAKE, GameFakerValueKind.FAKE };
			var kind = valueKind ?? kinds[NextInt(0, kinds.Length)];
			return new PersonaDocumentValue(Any(kind, field.Method, visit, field, context), kind);
		}

		/// <summary>
		/// Each position takes a char drawn uniformly from allowedChars; a length of 0 gives an
		/// empty string.
		/// </summary>
		public static string RandomString(int length, string allowedChars, Random rnd) {
			var stringChars = new char[length];
			for (int i = 0; i < length; i++) {
				stringChars[i] = allowedChars[rnd.NextInt(allowedChars.Length)];
			}

			return new string(stringChars);
		}

		/// <summary>
		/// When count reaches the full length, it regenerates the whole string up to 100 times to
		/// get one that differs, then falls back to the per-char path. Otherwise it picks count
		/// distinct positions, up to 100 tries each, and redraws each chosen char until it differs
		/// from the one it replaces. For "abc" with count 1, exactly one position changes.
		/// </summary>
		public string ReplaceRandomChars(string source, int count, string allowedChars, Random rnd) {
			if (count >= source.Length) {
				var tries = 100;
				while (tries-- > 0) {
					var result = RandomString(source.Length, allowedChars, rnd);
					if (result != source) {
						return result;
					}
				}
			}

			var builder = new StringBuilder(source);
			var replacedIndices = new HashSet<int>();

			for (int i = 0; i < count; i++) {
				int randomIndex = 0;
				var tries = 100;
				while (tries-- > 0) {
					randomIndex = rnd.NextInt(source.Length);
					if (!replacedIndices.Contains(randomIndex)) {
						break;
					}
				}

				replacedIndices.Add(randomIndex);

				var originalChar = builder[randomIndex];
				tries = 100;
				while (tries-- > 0) {
					builder[randomIndex] = allowedChars[rnd.NextInt(allowedChars.Length)];
					if (builder[randomIndex] != originalChar) {
						break;
					}
				}
			}

			return builder.ToString();
		}

	}

}
