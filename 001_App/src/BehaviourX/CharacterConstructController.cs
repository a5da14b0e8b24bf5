/*
 * Builds a character-creation screen where each appearance part is a UI control whose Name, Next
 * and Prev children step an integer index through a range that wraps at both ends. InitController
 * links those buttons to local Next and Prev closures that read and write the index through the
 * supplied getter and setter. After each step the closures refresh the label, can rebuild the
 * persona, and increment the version counter. Each control's label refresher is kept in
 * controllers so UpdateUI can redraw every label at once. The built persona stays in personaResult
 * until ExtractPersona hands it out and clears it.
 */
#nullable enable
using System;
using System.Collections.Generic;
using App.DataTypes;
using App.Systems;
using App.View;
using App.View.Support;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.UX;
using Common.Unity.Ext;
using Game;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.Rendering.Universal;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace App.BehaviourX
{
	public partial class CharacterConstructController : MonoBehaviour
	{
		/// <summary>
		/// Starts at 1, above savedVersion's initial 0, and is incremented after every Next or Prev
		/// step on any control.
		/// </summary>
		private uint version = 1;
		private PersonaResult? personaResult = null;
		/// <summary>
		/// Maps each initialized control to its label refresher; calling InitController again on
		/// the same control replaces the entry.
		/// </summary>
		private readonly Dictionary<Transform, Action> controllers = new Dictionary<Transform, Action>();
		/// <summary>
		/// Caches each control's label text as first read, so a later InitController call reuses it
		/// even after UpdateText has changed the visible text.
		/// </summary>
		private readonly Dictionary<Transform, string> names = new Dictionary<Transform, string>();

		[SerializeField] private Transform shape = default!;
		
		[SerializeField] private Transform hair = default!;
		[SerializeField] private Transform hairStyle = default!;
		[SerializeField] private Transform hairFacial = default!;
		[SerializeField] private Transform hairColor = default!;
		
		[SerializeField] private Transform eye = default!;
		[SerializeField] private Transform eyeType = default!;
		[SerializeField] private Transform eyeDistance = default!;
		
		[SerializeField] private Transform brow = default!;
		
		[SerializeField] private Transform ear = default!;
		[SerializeField] private Transform earHeight = default!;
		
		[SerializeField] private Transform nose = default!;
		[SerializeField] private Transform mouth = default!;
		
		[SerializeField] private Transform costumeType = default!;
		[SerializeField] private Transform costumeSkin = default!;
		
		[SerializeField] private Transform skin = default!;
		
		[SerializeField] private Transform neck = default!;
		[SerializeField] private Transform neckHeight = default!;
		
		[SerializeField] private TMP_Dropdown race = default!;
		[SerializeField] private TMP_InputField name = default!;
		
		[SerializeField] private UIQuotePopup uiQuotePopup = default!;
		[SerializeField] private TextMeshProUGUI uiQuoteText = default!;

		[SerializeField] private TMP_InputField uiInputArea = default!;

		[SerializeField] private RectTransform uiQuoteSize = default!;
		[SerializeField] private RectTransform uiQuoteColor = default!;
		[SerializeField] private RectTransform uiQuotePosition = default!;
		[SerializeField] private RectTransform uiQuoteFont = default!;

		[SerializeField] private TMP_FontAsset[] quoteFonts = default!;

		private int quoteSize = 0;
		private int quoteColor = 0;
		private int quoteFont = 0;
		private int quotePosition = 0;

		private Action<string>? quoteSet;
		private Action<int>? quoteSizeSet;
		private Action<int>? quoteColorSet;
		private Action<int>? quoteFontSet;
		private Action<int>? quotePositionSet;

		[SerializeField] private UnityEngine.UI.Button randomButton = default!;
		[SerializeField] private UnityEngine.UI.Button saveButton = default!;

		private readonly Inject<GameFaker> faker = default!;
		private readonly Inject<App.Game.GameUniverse> universe = default!;

		[SerializeField] protected AlienRace[] availableRaces = default!;

		[SerializeField] private DocumentRenderer galaxyPassRenderer = default!;
		[SerializeField] private Transform personaSpawnPoint = default!;
		private readonly Inject<PersonaSpawner> personaSpawner = default!;

		uint savedVersion = 0;

		private void Start()
		{
			// Randomize is attached only when the button is assigned, but StartStandalone runs
			// either way.
			if (randomButton)
			{
				randomButton.onClick.AddListener(Randomize);
			}

			StartStandalone();
		}

		private void UpdateUI()
		{
			if (galaxyPassRenderer)
			{
				personaResult.Controller.Idle(true);
			}

			// Redraws every label registered through InitController.
			foreach (var updateAction in controllers.Values)
			{
				updateAction();
			}
		}

		public string? GetServerId()
		{
			string? serverId = null;

			switch (Application.platform)
			{
				case RuntimePlatform.WindowsPlayer:
					break;
				default:
					break;
			}

			// Null comes back both when no id was set and when the id is empty.
			return serverId != string.Empty
				? serverId
				: null;
		}

		public string GetEndpoint(string api = "")
		{
			string? endpoint = null;

			switch (Application.platform)
			{
				case RuntimePlatform.WindowsPlayer:
					break;
			}

			// The fallback base ends in a slash, so api is appended directly: an api of "personas"
			// yields that base followed by personas.
			endpoint ??= "http://localhost:8080/";

			return endpoint + api;
		}

		public PersonaResult ExtractPersona()
		{
			// Hands the persona over and clears the field, so a second call returns null until a
			// new persona is stored.
			var result = personaResult;
			personaResult = null;
			return result!;
		}

		private void InitController(Transform controller, int max, Func<int> onGet, Action<int>? onSet)
		{
			// Wraps the fixed option count in a function and always rebuilds the persona on
			// change.
			InitController(controller, () => max, onGet, onSet, true);
		}

		private void InitController(Transform controller, Func<int> max, Func<int> onGet, Action<int>? onSet, bool updatePersona = true)
		{
			// Controls that are unassigned, or that lack a Name child with a TextMeshProUGUI, are
			// skipped and get no entry in controllers.
			if (!controller)
			{
				return;
			}

			var nameTransform = controller.FindDeepChild("Name");
			if (!nameTransform || !nameTransform.TryGetComponent<TextMeshProUGUI>(out var nameText))
			{
				return;
			}

			if (!names.TryGetValue(controller, out var initText))
			{
				initText = nameText.text;
				names[controller] = initText;
			}

			var next = controller.FindDeepChild("Next");
			var prev = controller.FindDeepChild("Prev");

			Utils.GetComponentOrCreate<UICursorChanger>(nameTransform.gameObject).CursorKind = Common.Unity.Components.CursorKind.Pointer;
			Utils.GetComponentOrCreate<UICursorChanger>(next.gameObject).CursorKind = Common.Unity.Components.CursorKind.Pointer;
			Utils.GetComponentOrCreate<UICursorChanger>(prev.gameObject).CursorKind = Common.Unity.Components.CursorKind.Pointer;

			var nameButton = Utils.GetComponentOrCreate<UnityEngine.UI.Button>(nameTransform.gameObject);
			// Listeners are removed before adding so that repeated InitController calls on the
			// same control do not stack handlers; clicking the label itself also advances.
			nameButton.onClick.RemoveAllListeners();
			nameButton.onClick.AddListener(Next);

			if (next && next.TryGetComponent<UnityEngine.UI.Button>(out var nextButton))
			{
				nextButton.onClick.RemoveAllListeners();
				nextButton.onClick.AddListener(Next);
			}

			if (prev && prev.TryGetComponent<UnityEngine.UI.Button>(out var prevButton))
			{
				prevButton.onClick.RemoveAllListeners();
				prevButton.onClick.AddListener(Prev);
			}

			controllers[controller] = UpdateText;

			// With an L18NComponent, the 1-based position is passed as the format argument, so
			// index 2 displays 3; otherwise the cached original text is localized.
			void UpdateText()
			{
				if (nameText.TryGetComponent<L18NComponent>(out var localized))
				{
					localized.Objects = new object[] { onGet() + 1 };
					return;
				}

				nameText.text = L18N.T(initText);
			}

			void Next()
			{
				// A part with no options has nothing to cycle through.
				if (max() <= 0) return;
				var current = onGet();
				// The count is read again on each click, so it may change between clicks; with
				// max() = 5, index 4 wraps to 0.
				if (current + 1 >= max())
				{
					onSet?.Invoke(0);
					EditorDebug.Log("Next " + controller.name + ": 0");
				}
				else
				{
					onSet?.Invoke(current + 1);
					EditorDebug.Log($"Next {controller.name}: {current + 1}");
				}

				// Refreshes the label first, then rebuilds the persona when requested, then marks
				// the change in version.
				UpdateText();
				if (updatePersona)
				{
					UpdatePersona();
				}

				version++;
			}

			void Prev()
			{
				if (max() <= 0) return;
				var current = onGet();
				// Wraps to the last index. With max() = 5 and current = 0, the value becomes 4.
				if (current - 1 < 0)
				{
					onSet?.Invoke(max() - 1);
					EditorDebug.Log($"Prev {controller.name}: {max() - 1}");
				}
				else
				{
					onSet?.Invoke(current - 1);
					EditorDebug.Log($"Prev {controller.name}: {current - 1}");
				}

				UpdateText();
				if (updatePersona)
				{
					UpdatePersona();
				}

				version++;
			}
		}
	}
}
