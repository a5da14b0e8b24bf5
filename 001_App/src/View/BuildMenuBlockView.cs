/*
 * Shows one build-menu entry, either a station block or a station object, and keeps its visuals in
 * step with game state. Awake wires two observed values that Update polls every frame: one tracks
 * availability and re-renders, the other tracks the item's inventory count and writes the counter
 * text. Start renders once and subscribes Tick to the universe "Tick" trigger, and OnDestroy
 * removes that subscription. Tick recomputes the opened and can-build flags and re-renders only
 * when they differ from the _opened/_canBuild values cached by the last render. Render sends
 * blocks to RenderBlock and objects to RenderObject, and each one toggles the element groups and
 * sets the text, image and tooltip.
 */
using System;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game;
using App.Game.Inventory;
using App.Game.Support;
using Common;
using Common.DI;
using Common.Ext;
using Common.Unity.Attributes;
using Common.Unity.Views;
using Common.UX;
using Common.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace App.View
{
	[UseInjectionOnlyInEditor(WithoutEventBinding = true)]
	public class BuildMenuBlockView: ListViewItemView
	{
		private readonly InjectHolder<GameProtagonist> protagonist = Deps.Protagonist;
		private readonly InjectHolder<GameUniverse> universe = Deps.Universe;
		private readonly Inject<GameBuildMenuView> buildMenu = default;

		[SerializeField] [Member("Image.Source")] private Image? image = default!;
		[SerializeField] [Member("TitlePane.Title")] private TMP_Text? title = default!;
		[SerializeField] [Member("Description")] private TMP_Text? description = default!;
		[SerializeField] [Member("CostView")] private TMP_Text? costView = default!;
		[SerializeField] [Member("ClosedElement")] private Transform[]? closedElements = default!;
		[SerializeField] [Member("OpenedElement")] private Transform[]? openedElements = default!;
		[SerializeField] [Member("CannotFeeElement")] private Transform[]? cannotFeeElements = default!;
		[SerializeField] [Member("Availability")] private Image? availability = default;
		[SerializeField] [Member("Availability.forbidden")] private Image? availabilityForbidden = default;
		[SerializeField] [Member("Availability.allowed")] private Image? availabilityAllowed = default;
		[SerializeField] [Member("Counter")] private RectTransform? counter = default!;
		[SerializeField] [Member("Counter.Value")] private TMP_Text? counterValue = default!;
		[SerializeField] [Autowired(AutowiredType.GetOnly)] private HighlightElement? highlightElement = default;
		[SerializeField] [Autowired(AutowiredType.GetOnly)] private Tooltip? tooltip = default;

		/// <summary>
		/// Selects the block variant used for both the fee check and the displayed variant; nothing
		/// in this class changes it from 0.
		/// </summary>
		private int variantIndex = 0;
		/// <summary>
		/// Cached by each render so Tick can tell whether state changed since the last draw.
		/// </summary>
		private bool _opened;
		private bool _canBuild;

		private readonly Inject<GameSpaceStation> spaceStation = default;
		
		private ObservableValue<bool>? obsAvailable;
		private ObservableValue<int>? obsCount;

		protected override void Awake()
		{
			base.Awake();
			
			// Counts stock only for inventoriable items; any other item yields 0.
			obsCount = ObservableValue<int>.Create(() => {
				if(Item?.Value is IGameInventoriable inventoriable) {
					return Deps.Inventory.Apply(it => it.GetCount(inventoriable), 0);
				}
				return 0;
			}, value => {
				if(counterValue) {
					 counterValue!.text = value.ToString();					
				}
			});
			
			// Render takes the new availability bool as its onlyVariant argument, which it
			// ignores, so a change redraws the whole item.
			obsAvailable = ObservableValue<bool>.Create(IsAvailable, Render);
		}

		/// <summary>
		/// Inventoriable objects are available only when held in inventory; other objects and
		/// blocks are priced through GameCosts and need the protagonist's resources to cover that
		/// cost.
		/// </summary>
		private bool IsAvailable() {
			var item = Item?.Value;
			GameResources? cost = null;
			if(item is StoryStationObject stationObject) {
				if(stationObject.Inventoriable) {
					return Deps.Inventory.Apply(it => it.Has(stationObject), false);
				}
				cost = GameCosts.Of(stationObject);
			} else if(item is StoryStationBlock storyStationBlock) {
				cost = GameCosts.Of(storyStationBlock);
			}
			// No cost (an item of neither type) counts as available.
			if(cost == null) {
				return true;
			}
			return protagonist.Apply(it => it.Resources.Has(cost), false);
		}

		private void Update()
		{
			obsAvailable?.Update();
			obsCount?.Update();
		}

		private void Start()
		{
			// The first render sets the cached flags before any Tick compares against them.
			Render();
			// Must stay paired with the Off call in OnDestroy so a destroyed view is not ticked.
			GameUniverse.Triggers.On("Tick", Tick);
		}

		private void OnDestroy()
		{
			GameUniverse.Triggers.Off("Tick", Tick);
		}

		/// <summary>
		/// Items of neither type keep both flags true. Example: a block that becomes opened gives
		/// opened=true against a cached _opened=false, so it redraws.
		/// </summary>
		private void Tick(string trigger, object? arg)
		{
			var opened = true;
			var canBuild = true;
			if(Item?.Value is StoryStationBlock block) {
				opened = universe.Get.IsOpened(block);
				canBuild = Deps.SpaceStation.Get.CanBuildWithFee(new GameSpaceBuildRequest { block = block, variant = variantIndex });
			} else {
				var stationObject = Item?.Value as StoryStationObject;
				if(stationObject != null) {
					opened = universe.Get.IsOpened(stationObject);
					// Objects are checked here against the protagonist's resources, while
					// RenderObject sets _canBuild from inventory stock for inventoriable objects. For an object whose two
					// answers differ, every Tick sees a mismatch and renders again.
					canBuild = Deps.Protagonist.Get.Resources.Has(GameCosts.Of(stationObject));
				}
			}

			// Render refreshes the caches, so later ticks with unchanged state do nothing.
			if(opened != _opened || canBuild != _canBuild) {
				Render();
			} 
		}

		private void Render(bool onlyVariant = false) {
			if(Item?.Value is StoryStationBlock block) {
				RenderBlock(block);
			} else if(Item?.Value is StoryStationObject stationObject) {
				RenderObject(stationObject);
			}
		}

		/// <summary>
		/// Objects are always shown as opened; only their affordability varies. The counter shows
		/// only for inventoriable objects while an inventory exists.
		/// </summary>
		private void RenderObject(StoryStationObject stationObject)
		{
			if(highlightElement) {
				highlightElement!.Code = $"BuildObject-{stationObject.name}";
			}
			if(counter) {
				counter!.gameObject.SetActive(stationObject.Inventoriable && Deps.Inventory.Exists);
			} 
			if(counterValue && stationObject.Inventoriable) {
				counterValue!.text = Deps.Inventory.Apply(it => it.Get(stationObject).Count, 0).ToString();
			}
			
			_opened = true;
			// For inventoriable objects this reflects inventory stock, not resources.
			_canBuild = IsAvailable();

			closedElements?.ForEach(it => it.gameObject.SetActive(!_opened));
			openedElements?.ForEach(it => it.gameObject.SetActive(_opened));
			// The cannot-pay group appears only for opened items that can't be paid for.
			cannotFeeElements?.ForEach(it => it.gameObject.SetActive(!_canBuild && _opened));

			if(title) {
				title!.text = stationObject.Title;
			}

			if(image) {
				image!.sprite = stationObject.Sprite;
				// Sets the preview offset from the object's data, then sizes the image to its
				// sprite.
				image!.GetComponent<RectTransform>().anchoredPosition = stationObject.SpritePreviewOffset;
				image.SetNativeSize();
				image.color = _opened ? Color.white : Color.black;
			}

			if(availability) {
				var availabilitySpec = stationObject.AvailabilitySpec;
				var productionSpec = stationObject.ProductionSpec;
				var storageSpec = stationObject.StorageSpec;
				// The icon shows if availability is enabled, storage holds resources, or
				// production has effects and an icon. Example: availability disabled, no
				// production effects, storage holding resources gives the first stored resource's
				// UI icon.
				availability!.gameObject.SetActive(availabilitySpec.Enabled || storageSpec.Resources.Count > 0 || (productionSpec.ResourceEffects.IsNotEmpty() && productionSpec.Icon));
				availability!.sprite = availabilitySpec.Enabled ? availabilitySpec.Icon : (productionSpec.ResourceEffects.IsNotEmpty() ? productionSpec.Icon : null);
				if(!availability!.sprite && storageSpec.Resources.Count > 0) {
					availability!.sprite = storageSpec.Resources[0].ViewUiIcon;
				}
				availability!.SetNativeSize();

				if(availabilityForbidden) {
					// Forbidden and allowed markers exclude each other, and both need the spec to
					// be enabled and showing the modifier.
					availabilityForbidden!.gameObject.SetActive(availabilitySpec.Enabled && availabilitySpec.Forbidden && availabilitySpec.ShowingModificator);
				}
				if(availabilityAllowed) {
					availabilityAllowed!.gameObject.SetActive(availabilitySpec.Enabled && !availabilitySpec.Forbidden && availabilitySpec.ShowingModificator);
				}
			}
			
			if(tooltip) {
				tooltip!.Text = stationObject.ToRichText(true);
			}
		}

		/// <summary>
		/// Uses the same opened and fee checks as Tick, so the cached flags match what Tick
		/// compares.
		/// </summary>
		private void RenderBlock(StoryStationBlock block, bool onlyVariant = false)
		{
			if(highlightElement) {
				highlightElement!.Code = $"Build-{block.name}";
			}
			if(counter) {
				counter!.gameObject.SetActive(false);
			}

			_opened = universe.Get.IsOpened(block);
			_canBuild = Deps.SpaceStation.Get.CanBuildWithFee(new GameSpaceBuildRequest { block = block, variant = variantIndex });

			closedElements?.ForEach(it => it.gameObject.SetActive(!_opened));
			openedElements?.ForEach(it => it.gameObject.SetActive(_opened));
			cannotFeeElements?.ForEach(it => it.gameObject.SetActive(!_canBuild && _opened));

			// The variant at variantIndex supplies the specs read below.
			var variant = block.Variants[variantIndex];

			var buildSpec = variant.BuildSpec;
			var taxSpec = variant.TaxSpec;
			var sessionSpec = variant.SessionSpec;
			var maxCapacity = variant.MaxCapacity;

			if(title) {
				title!.text = block.Title;
			}

			if(description) {
				description!.text = block.Description;
			}

			if(image) {
				image!.sprite = block.Image;
				image.SetNativeSize();
				image.color = _opened ? Color.white : Color.black;
			}

			// Blocks never show the availability icon or the counter.
			if(availability) {
				availability!.gameObject.SetActive(false);
			}
			
			if(tooltip) {
				tooltip!.Text = block.ToRichText();
			}
		}
	}
}
