#nullable enable
using System;
using App.DataTypes;
using App.DataTypes.Alien;
using App.DataTypes.Story;
using App.DB.Support;
using App.Systems;
using App.View;
using Common;
using Common.DI;
using TMPro;
using UnityEngine;

namespace App.BehaviourX
{
	public partial class CharacterConstructController
	{
		private AlienRace? currentRace;
		private StoryCharacter? currentCharacter;
		private PersonaResultParams @params;

		/// <summary>
		/// What the persona's sprites are drawn with where no game binds it: the Menu's character creator.
		/// </summary>
		[SerializeField] private GameViewConfiguration? viewConfiguration;

		/// <summary>
		/// The Menu's character creator: no constructor screen hands a look in, so a random look of the first race
		/// is edited.
		/// </summary>
		private void StartStandalone()
		{
			if (GetComponentInParent<GameInConstructorController>() || availableRaces.Length == 0 || !personaSpawner.Try(out var spawner)) return;

			// What GameController binds for a game: the view configuration and the races' species.
			if (viewConfiguration && !Deps.ViewConfiguration.Exists)
				Scope.Scene.Bind<GameViewConfiguration>().FromInstance(viewConfiguration!);
			if (!Deps.ContentStore.Exists)
			{
				var content = new ContentStore();
				content.LoadContents<AlienSpeciesSpec>();
				Scope.Scene.Bind<ContentStore>().FromInstance(content);
			}
			Change(availableRaces[0], null, spawner.Randomize(availableRaces[0], null, (uint) GameRandom.Default.Range(1, int.MaxValue)));
		}

		/// <summary>
		/// Starts editing the given look: the race is chosen in the race list, every part cycler is
		/// set up for the race's parts and the persona is built. The look counts as saved.
		/// </summary>
		public void Change(AlienRace race, StoryCharacter? character, PersonaResultParams @params)
		{
			currentRace = race;
			currentCharacter = character;
			this.@params = @params;

			if (this.race)
			{
				this.race.onValueChanged.RemoveListener(ChangeRace);
				this.race.ClearOptions();
				foreach (var availableRace in availableRaces)
					this.race.options.Add(new TMP_Dropdown.OptionData(availableRace.Title));
				this.race.value = Math.Max(0, Array.IndexOf(availableRaces, race));
				this.race.RefreshShownValue();
				this.race.onValueChanged.AddListener(ChangeRace);
			}

			InitControllers();
			UpdatePersona();
			savedVersion = version;
		}

		/// <summary>
		/// A new random look of the current race and character.
		/// </summary>
		private void Randomize()
		{
			if (!currentRace || !personaSpawner.Try(out var spawner)) return;

			@params = spawner.Randomize(currentRace, currentCharacter, (uint) GameRandom.Default.Range(1, int.MaxValue));
			UpdatePersona();
			version++;
		}

		/// <summary>
		/// Another race from the list starts with a random look of its own, without the character.
		/// </summary>
		private void ChangeRace(int index)
		{
			if (index < 0 || index >= availableRaces.Length || availableRaces[index] == currentRace) return;

			currentRace = availableRaces[index];
			currentCharacter = null;
			InitControllers();
			Randomize();
		}

		/// <summary>
		/// Rebuilds the shown persona from the edited look at the spawn point, in place of the old
		/// one, and refreshes the cyclers' labels.
		/// </summary>
		private void UpdatePersona()
		{
			if (!currentRace || !personaSpawner.Try(out var spawner)) return;

			personaResult?.Dispose();
			personaResult = spawner.Create(personaSpawnPoint, false, currentRace, currentCharacter, @params);
			personaResult.ShowAt(personaSpawnPoint.position);
			UpdateUI();
		}

		/// <summary>
		/// One cycler per part, counting the current race's options for it.
		/// </summary>
		private void InitControllers()
		{
			var constructor = currentRace!.Constructor;
			var body = constructor?.Body;

			InitController(shape, () => constructor?.Faces ? constructor.Faces.Count : 0, () => @params.head, value => @params.head = value);
			InitController(hair, () => constructor?.Hairs ? constructor.Hairs.Count : 0, () => @params.hair, value => @params.hair = value);
			InitController(hairStyle, () => constructor?.Faces && @params.head < constructor.Faces.Count ? constructor.Faces.Variants[@params.head].Variants.Count + 1 : 1,
				() => @params.headStyle, value => @params.headStyle = value);
			InitController(hairFacial, () => constructor?.HairFacials ? constructor.HairFacials.Count : 0, () => @params.hairFacial, value => @params.hairFacial = value);
			InitController(hairColor, () => body ? body.HairColors.Count : 0, () => @params.hairColor, value => @params.hairColor = value);
			InitController(eye, () => constructor?.Eyes ? constructor.Eyes.Count : 0, () => @params.eye, value => @params.eye = value);
			InitController(eyeType, () => constructor?.Conf?.EyePatterns.Length ?? 0, () => @params.eyePattern, value => @params.eyePattern = value);
			InitController(eyeDistance, () => constructor?.Eyes ? constructor.Eyes.MaxDistance : 0, () => @params.eyeDistance, value => @params.eyeDistance = value);
			InitController(brow, () => constructor?.Brows ? constructor.Brows.Count : 0, () => @params.brow, value => @params.brow = value);
			InitController(ear, () => constructor?.Ears ? constructor.Ears.Count : 0, () => @params.ear, value => @params.ear = value);
			InitController(earHeight, () => constructor?.Ears ? constructor.Ears.GetIntOption("MaxDistance", 6) + 1 : 0, () => @params.earDistance, value => @params.earDistance = value);
			InitController(nose, () => constructor?.Noses ? constructor.Noses.Count : 0, () => @params.nose, value => @params.nose = value);
			InitController(mouth, () => constructor?.Mouths ? constructor.Mouths.Count : 0, () => @params.mouth, value => @params.mouth = value);
			InitController(costumeType, () => body ? body.Costumes.Count : 0, () => @params.costume, value =>
			{
				@params.costume = value;
				@params.costumeSkin = 0;
			});
			InitController(costumeSkin, () => body && @params.costume < body.Costumes.Count ? body.Costumes[@params.costume].ColorVariants.Count + 1 : 1,
				() => @params.costumeSkin, value => @params.costumeSkin = value);
			InitController(skin, () => body ? body.Skins.Count : 0, () => @params.skin, value => @params.skin = value);
			InitController(neck, () => body ? body.Necks.Count : 0, () => @params.neck, value => @params.neck = value);
			InitController(neckHeight, () => body ? body.MaxNeckHeight - body.MinNeckHeight + 1 : 0,
				() => body ? @params.neckHeight - body.MinNeckHeight : 0, value => @params.neckHeight = (body ? body.MinNeckHeight : 0) + value);
		}
	}
}
