using System.Linq;
using App;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Flight;
using App.Game.Inventory;
using App.Game.Radio;
using Common.Types;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ShopTests
    {
        [Fact]
        public void TwoProductsOrderedArePaidWithTheDeliveryAndLandInTheInventory()
        {
            using (new NewGame())
            {
                var money = Deps.Protagonist.Get.Resources.Get(Resources.Load<StoryResource>("Resources/Money"));
                NewGame.Play("click TerminalButton", "wait 1", "click Shop", "wait 1",
                    "click Catalog/Items/Item [0]/AddToCart", "click Catalog/Items/Item [1]/AddToCart");
                var shop = Deps.InventoryShop.Get;
                var cart = shop.Cart.Select(it => it.GetObjectOf<StoryStationObject>()).ToArray();
                Assert.Equal(2, cart.Length);
                var cartCost = shop.GetCartCost().Get(money.Type).Value;

                // Beyond the money the order is refused with the code's message, and the cart stays.
                NewGame.Play($"money+ {cartCost - money.Value}", "click CreateOrderButton", "click Delivery/Item [0]", "click PlaceOrder");
                Assert.Contains(L18N.T("gm.not.enough.res.what.msg").Split('{')[0], Player.Program.Look());
                Assert.Equal(2, shop.GetCartCount());
                NewGame.Play("click Buttons/Item [0]", "money+ 1000", "click PlaceOrder");

                var order = Deps.Universe.Get.FlightBoard.AllFlights.Single(it => it.Inventory != null);
                Assert.Equal(cartCost + 1000 - order.Cost.Get(money.Type).Value - cartCost, money.Value);
                Assert.Equal(GameFlightState.FLYING, order.State);
                var inventory = Deps.Inventory.Get;
                var counts = cart.Select(inventory.GetCount).ToArray();

                // Off the computer the clock runs; in the first days the cargo pilot calls for landing, and the call's
                // accept (what the radio's view runs when the player answers) lands the cargo.
                NewGame.Play("key Escape", "wait 1", "click FastestToggle");
                for (var i = 0; i < 60 && order.State != GameFlightState.LANDING; i++) NewGame.Play("wait 1");
                Assert.Equal(GameFlightState.LANDING, order.State);
                var radio = Deps.Radio.Get;
                if (!radio.TryFindSignal(out var call)) call = radio.CurrentSignal;
                call.Script.Options.Single(it => it.Uid == "accept").CustomAction(new GameRadioSignalScriptContext(null, null, null));
                NewGame.Play("wait 1");
                Assert.Equal(counts.Select(it => it + 1), cart.Select(inventory.GetCount));
                // Each landed product's message shows once.
                Assert.Single(Player.Program.Look().Split('\n'), line => line.Contains("+ " + cart[0].GetInventoryTitle() + " "));
            }
        }

        [Fact]
        public void ACartItemWhoseProductLeftTheShopIsStillPriced()
        {
            using (new NewGame())
            {
                var money = Resources.Load<StoryResource>("Resources/Money");
                NewGame.Play("click TerminalButton", "wait 1", "click Shop", "wait 1", "click Catalog/Items/Item [0]/AddToCart");
                var shop = Deps.InventoryShop.Get;
                var cost = shop.GetCartCost().Get(money).Value;
                // The shop drops a product whose object is locked again; the carted unit keeps its price.
                shop.RemoveProduct(shop.Cart.Single());
                Assert.Equal(cost, shop.GetCartCost().Get(money).Value);
            }
        }
    }
}
