/*
 * Renders one GameViolatorWanted list item: photo, trait, race, origin planet, names, date of
 * birth, description and tooltip. Render runs again when the localization version changes, which
 * l18NVersion polls in Update. The view owns one PersonaResult, disposing it before each render
 * and on destroy. The persona comes from the entry's race and seed through PersonaSpawner and the
 * faker. The name, planet and birth date fields are then looked up from that persona. Each field
 * shows the localized unknown label when the entry marks the fact unknown or the faker returns
 * nothing.
 */
using Common.Unity;
using App.Game.Violation;
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using Common.Unity.Attributes;
using Common.Unity.Views;
using Common.Types;
using Common.UX;
using App.BehaviourX;
using Common.DI;
using App.Systems;
using Common;
using DG.Tweening;
using Game;
using Common.Unity.Ext;
using App.DataTypes.Story;

namespace App.View.Violator
{
	[UseInjectionOnlyInEditor(WithoutEventBinding = true)]
	public class ViolatorWantedView : ListViewItemView
	{
		[Member("Photo"), SerializeField]
		Image? photo = null;

		[Member("Trait"), SerializeField]
		TMP_Text? trait = null;

		[Member("Race"), SerializeField]
		TMP_Text? race = null;

		[Member("From"), SerializeField]
		TMP_Text? from = null;

		[Member("FirstName"), SerializeField]
		TMP_Text? firstName = null;

		[Member("LastName"), SerializeField]
		TMP_Text? lastName = null;

		[Member("DOB"), SerializeField]
		TMP_Text? DOB = null;

		[Member("Description"), SerializeField]
		TMP_Text? description = null;

		[Autowired, SerializeField]
		Tooltip? tooltip = null;

		private ObservableValue<ulong>? l18NVersion = null;

		/// <summary>
		/// Persona for the current entry; this view disposes it when it is replaced or destroyed.
		/// </summary>
		private PersonaResult? personaResult = null;

		protected override void Awake()
		{
			base.Awake();

			// Re-rendering on a localization change refreshes titles and the unknown labels in the
			// new language.
			l18NVersion = L18N.VersionEffector(new ObservableOneValueChange<ulong>(value =>
			{
				Render();
			}));
		}

		private void Update() => l18NVersion?.Update();

		private void OnDestroy()
		{
			personaResult?.Dispose();
			personaResult = null;
		}

		public override void Render()
		{
			base.Render();

			// The previous persona is disposed before a new one is built, so a re-render leaves no
			// earlier one undisposed.
			personaResult?.Dispose();
			personaResult = null;

			if (Item?.Value is GameViolatorWanted wanted)
			{
				if (tooltip)
				{
					tooltip!.TextGetter = () => wanted.ToRichText();
				}

				if (description)
				{
					description!.text = wanted.ToRichText();
				}

				// Fallback persona carrying only seed and race; the field lookups below use it
				// when no PersonaSpawner is registered.
				personaResult = new PersonaResult()
				{
					Seed = wanted.Info.Seed,
					Race = wanted.Info.Race
				};

				if (Dependency.TryGet(out PersonaSpawner? personaSpawner))
				{
					var personaResultParams = personaSpawner.Randomize(wanted.Info.Race, customSeed: wanted.Info.Seed);

					// If no faker is registered this yields null, so the photo step below is
					// skipped and the faker lookups show unknown labels.
					personaResult = Deps.Faker.GetOrDefault?.Persona(GameFakerValueKind.SIMILAR_ORIGINAL, new PersonaResult() { Seed = wanted.Info.Seed, Race = wanted.Info.Race, Params = personaResultParams });

					// Keeps the faker's result so it can be disposed once Create replaces it.
					var oldPersonaResult = personaResult;

					if (personaResult != null)
					{
						Execution.RunSafe(() =>
						{
							// With randomize off, Create builds the persona from the given race,
							// params and seed rather than new random values.
							personaResult = personaSpawner.Create(randomize: false, customRace: personaResult.Race, customParams: personaResult.Params, customSeed: personaResult.Seed);
							oldPersonaResult?.Dispose();
							photo!.sprite = personaResult.SelfPhoto?.Get;
							photo.SetNativeSize();
						});
					}
				}

				Execution.RunSafe(() =>
				{
					if (trait)
					{
						trait!.text = wanted.Info.Trait.Title;
					}
				});

				Execution.RunSafe(() =>
				{
					if (race)
					{
						// The race title appears only when the entry marks the race as known.
						race!.text = wanted.Info.KnownRace ? wanted.Info.Race.Title : L18N.T("gm.unknown.label");
					}
				});

				Execution.RunSafe(() =>
				{
					if (from)
					{
						StoryPlanet? fromPlanet = Deps.Faker.GetOrDefault?.FromPlanet(GameFakerValueKind.ORIGINAL, personaResult);

						// Both the KnownFrom flag and a planet from the faker are needed;
						// otherwise the unknown label is shown.
						from!.text = wanted.Info.KnownFrom && fromPlanet ? fromPlanet.Title : L18N.T("gm.unknown.label");
					}
				});

				Execution.RunSafe(() =>
				{
					if (firstName)
					{
						GameFaker.FakeFirstLastName? name = Deps.Faker.GetOrDefault?.FirstLastName(GameFakerValueKind.ORIGINAL, personaResult);

						firstName!.text = wanted.Info.KnownFirstName && name != null ? name.Value.First : L18N.T("gm.unknown.label");
					}
				});

				Execution.RunSafe(() =>
				{
					if (lastName)
					{
						GameFaker.FakeFirstLastName? name = Deps.Faker.GetOrDefault?.FirstLastName(GameFakerValueKind.ORIGINAL, personaResult);

						lastName!.text = wanted.Info.KnownLastName && name != null ? name.Value.Last : L18N.T("gm.unknown.label");
					}
				});

				Execution.RunSafe(() =>
				{
					if (DOB)
					{
						var date = Deps.Faker.GetOrDefault?.DateOfBirth(GameFakerValueKind.ORIGINAL, personaResult);

						// A known date is written as year-month-day with zero-padded month and
						// day.
						DOB!.text = wanted.Info.KnownDateOfBirth && date != null ? date.Value.ToString("yyyy-MM-dd") : L18N.T("gm.unknown.label");
					}
				});
			}
		}
	}
}
