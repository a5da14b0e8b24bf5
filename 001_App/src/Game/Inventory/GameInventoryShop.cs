/*
 * Runs the in-game shop: a stock of products and a table of discounts, both keyed by
 * "type:objectCode" taken from the item, plus a cart. Putting units in the cart takes them out of
 * stock, and taking them out of the cart returns them. The counts therefore move between stock and
 * cart until an order is sent. CreateOrder builds a delivery flight that carries the cart, and
 * SendAsOrder checks its weight, pays for it, clears the cart and adds the flight. The constructor
 * subscribes to the Tick and NewDay triggers, and OnDestroyInstance must be called to unsubscribe
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;
using App.DataTypes.Flight;
using App.DB;
using App.DB.Support;
using App.Game.Act;
using App.Game.Command;
using App.Game.Context;
using App.Game.Flight;
using App.Game.Support;
using Common;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.Unity.Ext;
using Common.UX;
using App.View;

namespace App.Game.Inventory {
    public class GameInventoryShop : ILoadableData<GameInventoryShopData>, IEnumerable<GameInventoryShopProduct>, IDestroiable {
        public readonly GameInventory Cart = new GameInventory();

        /// <summary>
        /// Keyed by GetInventoryType() + ":" + GetInventoryObjectCode(). The same key is used for
        /// discounts, so a discount applies to whatever stock product shares its type and code.
        /// </summary>
        private readonly IDictionary<string, GameInventoryShopProduct> stock = new Dictionary<string, GameInventoryShopProduct>();
        private readonly IDictionary<string, GameInventoryShopDiscount> discounts = new Dictionary<string, GameInventoryShopDiscount>();
        
        public ICollection<GameInventoryShopDiscount> Discounts => discounts.Values;

        /// <summary>
        /// Incremented by Update, which runs on every NewDay trigger, and saved by ToData.
        /// </summary>
        public uint Version;

        /// <summary>
        /// True only when a universe exists and its "Shop" element is opened and not broken.
        /// Without a universe it is false.
        /// </summary>
        public bool IsAvailable =>
            Deps.Universe.Apply(For<GameUniverse>.HandleExists(it => it.IsOpenedElement("Shop") && !it.IsBrokenElement("Shop")), false);
        
        public GameInventoryShop() {
            GameUniverse.Triggers.On("Tick", OnTick);
            GameUniverse.Triggers.On("NewDay", OnNewDay);
        }

        public void OnDestroyInstance() {
            GameUniverse.Triggers.Off("Tick", OnTick);
            GameUniverse.Triggers.Off("NewDay", OnNewDay);
        }

        private void OnNewDay() => Update();

        /// <summary>
        /// Removes discounts whose expiry is set and earlier than now. An empty expiry never
        /// expires. Keys are copied into an array first, so the dictionary is not changed while it
        /// is being enumerated.
        /// </summary>
        private void OnTick() {
            var date = GameDate.Now;
            discounts
                .Where(it => it.Value.ExpiresAt is var x && x.IsNotEmpty() && x.IsBefore(date))
                .Select(it => it.Key)
                .ToArray()
                .ForEach(key => discounts.Remove(key));
        }
        
        /// <summary>
        /// A null record leaves the shop unchanged. Otherwise stock and discounts are cleared and
        /// refilled, so a null dictionary in the record leaves that map empty.
        /// </summary>
        public void LoadData(GameInventoryShopData data) {
            if (data == null) {
                return;
            }

            Cart.LoadData(data.Cart);

            stock.Clear();
            data.Stock?.ForEach(it => stock[it.Key] = it.Value);

            discounts.Clear();
            data.Discounts?.ForEach(it => discounts[it.Key] = it.Value);
        }

        public bool TryGetDiscount(IGameInventoriable item, out GameInventoryShopDiscount discount) {
            return discounts.TryGetValue(item.GetInventoryType() + ":" + item.GetInventoryObjectCode(), out discount);
        }
        
        /// <summary>
        /// Factor is a percentage that replaces any earlier discount for the item. A null expiry is
        /// stored as GameDate.Empty, which OnTick never removes. For example, factor 25 makes
        /// CostWithDiscount 0.75 of Cost.
        /// </summary>
        public void SetDiscount(IGameInventoriable item, int factor, GameDate? expiresAt = null) {
            EditorDebug.Log($"Set shop discount for {item.GetInventoryType()}:{item.GetInventoryObjectCode()} as {factor}%, expiresAt = {expiresAt}");
            discounts[item.GetInventoryType() + ":" + item.GetInventoryObjectCode()] = new GameInventoryShopDiscount {
                Factor = factor,
                ExpiresAt = expiresAt ?? GameDate.Empty,
                Item = new GameInventoryItem {
                    Count = 1,
                    Type = item.GetInventoryType(),
                    ObjectCode = item.GetInventoryObjectCode(),
                }
            };
        }
        
        /// <summary>
        /// A null item is ignored. Removing a product leaves cart entries and discounts for that
        /// key untouched.
        /// </summary>
        public void RemoveProduct(IGameInventoriable item) {
            if (item == null) {
                return;
            }

            EditorDebug.Log($"Remove shop product {item.GetInventoryType()}:{item.GetInventoryObjectCode()}");
            stock.Remove(item.GetInventoryType() + ":" + item.GetInventoryObjectCode());
        }
        
        /// <summary>
        /// A new product starts with count units, and an existing one gains them. Adding the
        /// default 100 twice gives 200.
        /// </summary>
        public GameInventoryShopProduct AddProduct(IGameInventoriable item, int count = 100) {
            EditorDebug.Log($"Add shop product {item.GetInventoryType()}:{item.GetInventoryObjectCode()}, count = {count}");
            var product = GetProduct(item);
            if (product == null) {
                product = new GameInventoryShopProduct {
                    Item = new GameInventoryItem {
                        Type = item.GetInventoryType(),
                        ObjectCode = item.GetInventoryObjectCode(),
                        Count = count,
                    },
                };
                stock[item.GetInventoryType() + ":" + item.GetInventoryObjectCode()] = product;
            } else {
                product.Item.Count += count;
            }

            return product;
        }

        public bool HasProduct(IGameInventoriable item) => GetProduct(item) != null;

        public GameInventoryShopProduct GetProduct(IGameInventoriable item) {
            return stock.TryGetValue(item.GetInventoryType() + ":" + item.GetInventoryObjectCode(), out var product) ? product : null;
        }

        /// <summary>
        /// All or nothing: with 2 units in stock, asking for 3 returns false and changes neither
        /// stock nor cart. An item that is not stocked also returns false.
        /// </summary>
        public bool AddToCart(IGameInventoriable item, int count = 1) {
            EditorDebug.Log($"Add to shop cart {item.GetInventoryType()}:{item.GetInventoryObjectCode()}, count = {count}");

            var product = GetProduct(item);
            if (product == null) {
                return false;
            }

            if (product.Item.Count >= count) {
                product.Item.Count -= count;
                Cart.Add(item, count);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Units go back into stock only while the product still exists. If it was removed, they
        /// just leave the cart.
        /// </summary>
        public bool RemoveFromCart(IGameInventoriable item, int count = 1) {
            EditorDebug.Log($"Remove from shop cart {item.GetInventoryType()}:{item.GetInventoryObjectCode()}, count = {count}");

            if (Cart.Has(item, count)) {
                var product = GetProduct(item);
                if (product != null) {
                    product.Item.Count += count;
                }

                Cart.Remove(item, count);
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Returns every carted unit to its stock product, where one exists, before emptying the
        /// cart.
        /// </summary>
        public void ClearCart() {
            EditorDebug.Log("Clear shop cart");
            
            foreach (var item in Cart) {
                var product = GetProduct(item);
                if (product != null) {
                    product.Item.Count += item.Count;
                }
            }
            
            Cart.Clear();
        }

        public int GetCartCount() => Cart.Sum(item => item.Count);

        public GameResources GetCartCost() {
            var cost = new GameResources();
            foreach (var item in Cart) {
                // A cart item whose stock product was removed after being carted is priced as that
                // product. Cost is added once per unit, e.g. Count 3 adds CostWithDiscount three times.
                var product = GetProduct(item) ?? new GameInventoryShopProduct { Item = item };
                for (var i = 0; i < item.Count; i++) {
                    cost.Inc(product.CostWithDiscount);
                }
            }

            return cost;
        }

        /// <summary>
        /// Groups delivery spawners by name with the trailing numeric segment removed and keeps the
        /// highest-numbered one in each group. For example, "X.2" and "X.3" reduce to "X.3". A name
        /// without a numeric suffix counts as 0, and on equal numbers the first one found is kept.
        /// </summary>
        public List<FlightSpawnerSpec> FindDeliveryFlightSpawners() {
            var flightSpawners = Deps.Universe.Apply(For<GameUniverse>.HandleExists(universe => universe.MigrationFlow.FindFlightSpawners("Delivery").ToList()), 
                null);

            var spawnerMap = new Dictionary<string, FlightSpawnerSpec>();
            foreach (var spawner in flightSpawners) {
                int.TryParse(spawner.name.Split('.').Last(), out var spawnerCount);
                var spawnerCode = spawner.name.Replace($".{spawnerCount}", "");
                if (!spawnerMap.ContainsKey(spawnerCode)) {
                    spawnerMap[spawnerCode] = spawner;
                } else {
                    int.TryParse(spawnerMap[spawnerCode].name.Split('.').Last(), out var existsSpawnerCount);
                    if (spawnerCount > existsSpawnerCount) {
                        spawnerMap[spawnerCode] = spawner;
                    }
                }
            }
            
            return spawnerMap.Values.ToList();
        }
        
        /// <summary>
        /// Without an explicit spawner the default cargo delivery spawner is used. The method
        /// throws if that spawner is missing or does not produce exactly one flight.
        /// </summary>
        public GameFlight CreateOrder(FlightSpawnerSpec cargoDelivery = null) {
            EditorDebug.Log("Create cart order");

            var flightSpawner = cargoDelivery != null ? cargoDelivery : Deps.ContentStore.Get.Find<FlightSpawnerSpec>("Delivery.MarsCargoDelivery");
            if (flightSpawner == null) {
                throw new Exception("Cannot find Delivery.MarsCargoDelivery flight spawner to create order");
            }
            
            var flights = Deps.Universe.Get.MigrationFlow.GenerateFlights(flightSpawner);
            if (flights.Count != 1) {
                throw new Exception($"Flight spawner {flightSpawner.Title} must spawn only one flight, but we have {flights.Count} count");
            }

            var order = flights[0];
            order.Personas = null;
            // The order's inventory is a new GameInventory with Cart passed to its collection
            // initializer.
            order.Inventory = new GameInventory { Cart };
            
            // This branch runs when fewer than 4 days are left (0 is used without a universe) or
            // on a 10% roll. It keeps the radio signal, fills its messages and makes it
            // auto-answered, with rejection disabled. Silent is true only when 4 or more days are
            // left, which means the 10% roll chose this branch. With 2 days left the signal stays
            // and Silent is false. Otherwise the signal is removed.
            if (Deps.Universe.Apply(For<GameUniverse>.HandleExists(it => it.DayLeft), 0) < 4 || GameRandom.Default.IsTrue(0.1f)) {
                var orderCount = GetCartCount();
                var orderCost = GetCartCost();
                var orderItemsStr = Cart.ToRichText(", ");
                var orderWeight = L18N.T("weight.what.label", Cart.Weight);
                order.RequestRadioSignal.AutoAnswer = true;
                // Each message is localized first and then has the order placeholders substituted.
                // A null message array stays null.
                order.RequestRadioSignal.Messages = order.RequestRadioSignal.Messages
                    ?.Select(L18N.Expr)
                    .Select(it => it.Replace("[[Order.Items]]", orderItemsStr))
                    .Select(it => it.Replace("[[Order.Count]]", orderCount.ToString()))
                    .Select(it => it.Replace("[[Order.Cost]]", orderCost.ToRichText()))
                    .Select(it => it.Replace("[[Order.Weight]]", orderWeight))
                    .ToArray();
                order.RequestRadioSignal.ReCallMessages = order.RequestRadioSignal.ReCallMessages
                    ?.Select(L18N.Expr)
                    .Select(it => it.Replace("[[Order.Items]]", orderItemsStr))
                    .Select(it => it.Replace("[[Order.Count]]", orderCount.ToString()))
                    .Select(it => it.Replace("[[Order.Cost]]", orderCost.ToRichText()))
                    .Select(it => it.Replace("[[Order.Weight]]", orderWeight))
                    .ToArray();
                order.RequestRadioSignal.RejectDisabled = true;
                order.Silent = Deps.Universe.Apply(For<GameUniverse>.HandleExists(it => it.DayLeft), 0) >= 4;
            } else {
                order.RequestRadioSignal = null;
                order.Silent = false;
            }
            
            return order;
        }

        /// <summary>
        /// Weight is checked before payment, so an overweight cart costs nothing. The cost is
        /// computed before Cart.Clear because GetCartCost reads the cart. Unlike ClearCart, Clear
        /// does not restock, because those units were already taken from stock by AddToCart.
        /// </summary>
        public bool SendAsOrder(GameFlight flight) {
            if (flight.MaxWeight < Cart.Weight) {
                GameWindows.ShowFailedAction(L18N.T("gm.exceed.max.weight.weight.what.msg", RichTexts.Bolded(flight.MaxWeight)));
                return false;
            }
            if (!GameCommands.Pay(flight.Cost.Plus(GetCartCost()))()) {
                return false;
            }
            Cart.Clear();
            flight.Accept();
            Deps.Universe.Get.MigrationFlow.AddFlight(flight);
            return true;
        }
        
        public void Update() {
            Version++;
        }
        
        /// <summary>
        /// Stock and discounts are copied into new dictionaries. The product and discount objects
        /// are shared with the live shop.
        /// </summary>
        public GameInventoryShopData ToData() {
            return new GameInventoryShopData {
                Version = Version,
                Cart = Cart.ToData(),
                Stock = new Dictionary<string, GameInventoryShopProduct>(stock),
                Discounts = new Dictionary<string, GameInventoryShopDiscount>(discounts),
            };
        }

        /// <summary>
        /// Enumerates stock products only, not cart entries.
        /// </summary>
        public IEnumerator<GameInventoryShopProduct> GetEnumerator() => stock.Values.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GameInventoryShopData {
        public Dictionary<string, GameInventoryShopProduct> Stock;
        public Dictionary<string, GameInventoryShopDiscount> Discounts;
        public GameInventoryData Cart;
        public uint Version;
    }
    
    public class GameInventoryShopDiscount {
        public GameInventoryItem Item;
        public int Factor;
        public GameDate ExpiresAt = GameDate.Empty;
    }

    public class GameInventoryShopProduct : IGameInventoriable {
        public GameInventoryItem Item;
        
        [Newtonsoft.Json.JsonIgnore] public GameResources Cost => GameCosts.Of(this);

        /// <summary>
        /// Without an InventoryShop dependency, or with no discount for this product's type and
        /// code, the base cost is returned. Otherwise a new GameResources built from Cost is scaled
        /// by 1 - Factor/100, so factor 100 gives zero.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore] public GameResources CostWithDiscount {
            get {
                if (!Deps.InventoryShop) {
                    return Cost;
                }

                if (Deps.InventoryShop.Get.TryGetDiscount(this, out var discount)) {
                    var cost = new GameResources(Cost);
                    cost.Mul(1f - (discount.Factor / 100f));
                    return cost;
                }
                
                return Cost;
            }
        }

        /// <summary>
        /// Null when there is no shop dependency or no discount entry for this product's key.
        /// </summary>
        public GameInventoryShopDiscount Discount => 
            Deps.InventoryShop && Deps.InventoryShop.Get.TryGetDiscount(this, out var discount) ? discount : null;

        public string GetInventoryTitle() => Item.GetInventoryTitle();
        public string GetInventoryType() => Item.GetInventoryType();
        public string GetInventoryObjectCode() => Item.GetInventoryObjectCode();
        public int GetInventoryWeight() => Item.GetInventoryWeight();
    }
}
