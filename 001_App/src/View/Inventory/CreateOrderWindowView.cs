/*
 * Drives an order window. On Start it writes a one-time summary of the shop cart, fills a delivery
 * list with flight spawner options and sets up a cost observable. Update polls that observable
 * every frame, so the shown total follows both cart changes and the delivery choice. PlaceOrder
 * reads the same selected list item, asks the shop to build and send an order, shows an arrival
 * message and hides the window.
 */
using App.BehaviourX;
using App.DataTypes.Flight;
using App.Game.Inventory;
using App.View.UX;
using Common;
using Common.Types;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.Unity.Views;
using Common.UX;
using Common.View;
using Game;
using TMPro;
using UnityEngine;
using System.Linq;
using Common.Unity;

namespace App.View.Inventory
{
    [UseInjectionOnlyInEditor]
    public class CreateOrderWindowView : AbstractComponent
    {
        /// <summary>
        /// Template of the hosting window; PlaceOrder closes the window through it after a
        /// successful order.
        /// </summary>
        [SerializeField] [Autowired] private WindowContentTemplate template;
        #pragma warning disable CS0414
        [SerializeField] [Member("OrderItems")] private TMP_Text uiOrderItems;
        #pragma warning restore CS0414
        [SerializeField] [Member("Delivery")] private ListView uiDelivery;
        [SerializeField] [Member("PlaceOrder.Cost")] private TMP_Text uiPlaceOrderCost;

        private ObservableValue<GameResources> obsPlaceOrderCost;

        void Update()
        {
            obsPlaceOrderCost?.Update();
        }

        protected void Start()
        {
            // Built once in Start, so this summary is not rewritten if the cart changes while the
            // window stays open; with no shop the fallback null is assigned.
            uiOrderItems.text = Deps.InventoryShop.Apply(shop =>
            {
                var message = shop.Cart.ToRichText(", ") + ". ";
                
                message += L18N.T("total.weight.what.label",
                    RichTexts.Colored(RichTexts.Bolded(L18N.T("weight.what.label", shop.Cart.Weight)), Color.yellow));

                return message;
            }, null);

            // Fills the Info child of each delivery row; rows whose value is not a
            // FlightSpawnerSpec, or that lack that child, keep their template text.
            uiDelivery.OnRenderItem.AddListener((item, tr) =>
            {
                if (item.Value is FlightSpawnerSpec spawner)
                {
                    if (tr.TryFindDeepChild("Info", out TMP_Text uiInfo))
                    {
                        var minTimeH = spawner.FlightTime.Min();
                        var maxTimeH = spawner.FlightTime.Max();

                        // Cast to object so both branches share one type: times 3 and 3 give 3,
                        // while times 3 and 5 give the text 3-5.
                        var timestr = L18N.T("time.what.label",
                            (minTimeH == maxTimeH) ? (object) minTimeH : minTimeH + "-" + maxTimeH);

                        uiInfo.text = spawner.Cost.GetMax().ToRichText() + "  " +
                                      L18N.T("game.shop.delivery.max.weight.what.label",
                                              L18N.T("weight.what.label", spawner.MaxWeight.Max())) + "  " +
                                      L18N.T("game.shop.delivery.time.what.label", timestr);
                    }
                }
            });

            // Each row keeps its spawner in Value, which the render listener, the cost observable
            // and PlaceOrder all cast back; with no shop the list gets null.
            uiDelivery.Items = Deps.InventoryShop.Apply(
                shop => shop.FindDeliveryFlightSpawners(), 
                null)?.Select(it => new ListViewItem(it.Title, null, it.Description)
            {
                Value = it
            }).ToArray();

            // The total is the cart cost plus the highest cost of the selected spawner; with
            // nothing selected only the cart cost is shown.
            obsPlaceOrderCost = ObservableValue<GameResources>.Create(() =>
            {
                var cost = Deps.InventoryShop.Apply(shop => shop.GetCartCost(), null)!;
                
                var spawner = uiDelivery.SelectedItem?.Value as FlightSpawnerSpec;
                if (spawner != null)
                {
                    cost = cost.Plus(spawner.Cost.GetMax());
                }

                return cost;
            }, Effectors.EffectorOfRichText(uiPlaceOrderCost, "{0}"));
        }


        [OnAction("PlaceOrder")]
        public void PlaceOrder()
        {
            if (!Deps.InventoryShop.Exists) return;

            if (uiDelivery.SelectedItem == null)
            {
                GameWindows.ShowFailedAction(L18N.T("game.shop.select.ship.method.msg"));
                return;
            }

            // Exists was checked above, so Get is read directly here.
            var shop = Deps.InventoryShop.Get!;

            var order = shop.CreateOrder(uiDelivery.SelectedItem.Value as FlightSpawnerSpec);
            // A null order or a failed send returns early and leaves the window open.
            if (order == null) return;

            if (!shop.SendAsOrder(order)) return;

            // FlightTime is divided by 60 and rounded, so 130 gives 2.17 and shows 2.
            var timerDays = Mathf.RoundToInt(order.FlightTime / 60f);

            FocusMessage.Create()
                .AutoDone(4)
                .WithText(L18N.T("game.shop.delivery.will.arrive.what.msg", RichTexts.Colored(order.SpaceShip,Color.yellow), RichTexts.Colored(timerDays.ToString(),Color.yellow)))
                .Show();

            template.WindowView.Hide();
        }
    }
}
