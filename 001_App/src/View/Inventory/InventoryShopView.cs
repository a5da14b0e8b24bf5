/*
 * Drives the inventory shop panel: a category menu, a product catalog for the selected category,
 * and a cart summary with count, weight, cost, tooltip and an order button. Cart values come from
 * observables that read the shop each frame in Update and fall back to 0 or null when no shop
 * exists. Each OnEnable rebuilds the category menu, and selecting a category rebuilds the catalog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game;
using App.Game.Inventory;
using Common;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.Unity.Views;
using Common.UX;
using Common.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ListView = Common.UX.ListView;

namespace App.View.Inventory
{
	[UseInjectionOnlyInEditor]
	public class InventoryShopView : AbstractComponent
	{
		/// <summary>
		/// Sets which categories the menu may show and in what order; categories with no station
		/// object for sale are dropped.
		/// </summary>
		[SerializeField] private StoryStationBlockCategory[] stationBlockCategories;
		[SerializeField, Member("MenuPane.Items")] private ListView menuItems;
		[SerializeField, Member("CartPane.Count")] private TMP_Text cartCount;
		[SerializeField, Member("CartPane.Weight")] private TMP_Text cartWeight;
		[SerializeField, Member("CartPane.Cost")] private TMP_Text cartCost;
		[SerializeField, Member("CreateOrderButton")] private Button createOrderButton;
		[SerializeField, Member("Catalog.Items")] private ListView catalogItems;
		[SerializeField, Member("CartPane")] private Tooltip cartTooltip;
		
		private ObservableValue<int> obsCartCount;
		private ObservableValue<int> obsCartWeight;
		private ObservableValue<GameResources> obsCartCost;

		private void Start()
		{
			var shop = Deps.InventoryShop;
			
			obsCartCount = ObservableValue<int>.Create(
				() => shop.Apply((GameInventoryShop it)=> it.GetCartCount(), 0),
				RenderCartCount
			);
			
			obsCartWeight = ObservableValue<int>.Create(
				() => shop.Apply((GameInventoryShop it)=> it.Cart.Weight, 0),
				RenderCartWeight
			);
			
			obsCartCost = ObservableValue<GameResources>.Create(
				() => shop.Apply((GameInventoryShop it)=> it.GetCartCost(), null),
				RenderCartCost
			);

			if (cartTooltip)
			{
				TooltipForCart(cartTooltip);

				// Building the tooltip here and again before every show refreshes the cart text,
				// which TooltipForCart reads only when it runs.
				cartTooltip.OnBeforeShow = TooltipForCart;
			}
		}
		
		[OnAction("CreateOrderButton")]
		private void CreateOrder()
		{
			Deps.InventoryShop.OnExists((GameInventoryShop shop) =>
			{
				Windows.ShowByTemplate("CreateOrder");
			});
		}
		
		private void TooltipForCart(Tooltip tooltip)
		{
			// The cart text is read now and captured, so the tooltip shows this snapshot until the
			// next call; a null or blank cart shows the empty label.
			var cartContent = Deps.InventoryShop.Apply((GameInventoryShop it) => it.Cart.ToRichText(), (string)null);
			
			tooltip.TextGetter = () => L18N.T("game.shop.cart.label") + ":" +
                          "\n\n" + (string.IsNullOrWhiteSpace(cartContent) ? L18N.T("empty.label") : cartContent);
		}

		private void Update()
		{
			obsCartCount?.Update();
			obsCartCost?.Update();
			obsCartWeight?.Update();
		}

		private void OnEnable()
		{
			RenderMenuCategories();
		}

		private void RenderCartWeight(int value)
		{
			if (cartWeight)
			{
				cartWeight.text = $"{value} kg";
			}
		}
		
		private void RenderCartCount(int count)
		{
			if (cartCount)
			{
				cartCount.text = $"x{count}";
			}

			if (createOrderButton)
			{
				createOrderButton.gameObject.SetActive(count > 0);
			}
		}

		private void RenderCartCost(GameResources cost)
		{
			if (cartCost)
			{
				cartCost.text = cost?.ToRichText();
				
				if (cost == null || cost.IsEmpty())
				{
					cartCost.text = L18N.T("empty.label");
				}
			}
		}

		private void RenderProducts(object category)
		{
			if (category is StoryStationBlockCategory stationBlockCategory)
			{
				var shop = Deps.InventoryShop.Get;

				catalogItems.OnRenderItem.RemoveAllListeners();
				// The render hook binds each product's Image tooltip to its station object's
				// rich-text description; other items are left as the list renders them.
				catalogItems.OnRenderItem.AddListener((item, tr) => {
					if (item.Value is GameInventoryShopProduct product 
					    && product.Item.IsType<StoryStationObject>())
					{
						var stationObject = product.Item.GetObjectOf<StoryStationObject>();

						if (tr.TryFindDeepChild("Image", out Tooltip tooltip))
						{
							tooltip.TextGetter = () => stationObject.ToRichText();
						}
					}
				});
				catalogItems.Items = shop
					.Where(it => it.Item.IsType<StoryStationObject>())
					.Where(it => it.Item.GetObjectOf<StoryStationObject>().Category == stationBlockCategory)
					.OrderByDescending(it => shop.TryGetDiscount(it, out var discount) ? discount.Factor : 0)
					.ThenBy(it =>
					{
						var stationObject = it.Item.GetObjectOf<StoryStationObject>();
						return stationObject.Category.GetSortingOrderOf(stationObject, stationObject.Sort);
					})
					.Select(it => new ListViewItem(it.Item.GetObjectOf<StoryStationObject>().GetInventoryTitle())
					{
						Value = it
					})
					.ToArray();
			}
		}

		private void RenderMenuCategories()
		{
			if (!Deps.InventoryShop.Exists)
			{
				return;
			}

			// Collects the category of every station object on sale, so only categories with at
			// least one product get a menu entry.
			var validCategories = new HashSet<StoryStationBlockCategory>();
			Deps.InventoryShop
				.Get
				.Where(it => it.Item.IsType<StoryStationObject>())
				.Select(it => it.Item.GetObjectOf<StoryStationObject>())
				.ForEach(it => validCategories.Add(it.Category));
				
			// The previous selection is read before Items is replaced so it can be restored
			// afterwards.
			var selectedValue = menuItems.SelectedItem?.Value;
			
			// Listeners are removed before the items are replaced and added again below, so the
			// handler added there is the only one attached.
			menuItems.OnSelected.RemoveAllListeners();
			menuItems.Items = stationBlockCategories
				.Where(it => validCategories.Contains(it))
				.Select(it => new ListViewItem(it.Title, it.Icon, it.Description)
				{
					Value = it
				})
				.ToArray();
			menuItems.OnSelected.AddListener((item, tr) =>
			{
				RenderProducts(item.Value);
			});
			menuItems.SelectByValue(selectedValue);

			// If the old category is gone or nothing was selected, SelectNext picks an entry
			// instead.
			if (menuItems.SelectedItem == null)
			{
				menuItems.SelectNext();
			}
		}
	}
}
