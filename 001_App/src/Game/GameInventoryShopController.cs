/*
 * Keeps the inventory shop's stock and discounts in step with unlocked technology. Awake builds an
 * observable over the shop's Version, Update polls it every frame, and each change schedules a
 * refresh half a second later. A refresh removes station products that are no longer unlocked and
 * restocks eligible unlocked stations up to MaxInStock. It also hands out a few random discounts
 * and may announce the largest affordable one.
 */
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Command;
using App.Game.Inventory;
using App.Game.Tech;
using App.Game.World;
using App.Game.World.Component;
using Common;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.Unity.Views;
using Common.UX;
using System.Linq;
using UnityEngine;

namespace App.Game
{
    public class GameInventoryShopController : MonoBehaviour
    {
        [SerializeField] private int everyDayStockIncrease = 10;
        [SerializeField] private int maxInStock = 100;

        [Space]
        [SerializeField] private RangeValue discountCountPerDay = new RangeValue {min = 0, max = 3 };
        [SerializeField] private RangeValue discountExpireDays = new RangeValue {min = 1, max = 3 };
        /// <summary>
        /// Repeated entries weight the draw. Factors 5, 6, 7, 8 and 10 each appear 4 times out of
        /// 34 entries, so a factor above 20 comes up in 9 of 34 draws.
        /// </summary>
        [SerializeField] private int[]discountFactorOptions = {5, 5, 5, 5, 6, 6, 6, 6, 7, 7, 7, 7, 8, 8, 8, 8, 10, 10, 10, 10, 15, 15, 15, 20, 20, 25, 25, 30, 30, 35, 35, 40, 45, 50 };

        private ObservableValue<uint> obsVersion;

        public int EveryDayStockIncrease { get => everyDayStockIncrease; set => everyDayStockIncrease = value; }
        public int MaxInStock { get => maxInStock; set => maxInStock = value; }

        private void Awake()
        {
            obsVersion = ObservableValue<uint>.Create(() => Deps.InventoryShop.Apply(it => it.Version), it => 
            {
                GM.AfterSeconds(0.5f, UpdateShop);
            }) ;
        }

        // Чтобы не ставить коллбеки во всякие обработчики для быстродейтсвия
        void Update()
        {
            obsVersion?.Update();
        }

        void UpdateShop()
        {
            Deps.InventoryShop.OnExists(RefreshProducts);
        }

        private void RefreshProducts (GameInventoryShop shop)
        {
            // Цель - включить в магаза то что открыто через технологии
            if (Dependency.Exists<GameTech>())
            {
                // The whole refresh is skipped unless a GameTech dependency is registered. The
                // unlocked objects go into a HashSet for the membership tests below.
                var unlockedObjects = Deps.Universe.Get.Tech.FindAllUnlockedObjects().ToHashSet();
                // Products are collected with ToArray before RemoveProduct runs, so the shop is
                // not changed while it is being enumerated.
                shop
                    .Where(it => it.Item.IsType<StoryStationObject>())
                    .Select(it => it.Item.GetObjectOf<StoryStationObject>())
                    .Where(it => !unlockedObjects.Contains(it))
                    .ToArray()
                    .ForEach(shop.RemoveProduct)
                    ;

                foreach (var station in unlockedObjects)
                {
                    // Only stations that have a category, are not tracked and are inventoriable
                    // get stocked.
                    if (station.Category != null && !station.IsTracked && station.Inventoriable)
                    {
                        var product = shop.GetProduct(station);
                        if (product == null || product.Item.Count < MaxInStock)
                        {
                            // Stock grows by EveryDayStockIncrease capped at MaxInStock. With 10
                            // and 100, a count of 95 gets 5 and a count of 100 gets nothing, while
                            // a product not yet in the shop is added with 10.
                            var amount = EveryDayStockIncrease;
                            if (product != null && product.Item.Count + amount > MaxInStock)
                            {
                                amount = MaxInStock - product.Item.Count;
                            }
                            shop.AddProduct(station, amount);                            
                        }
                    }
                }

                // Раздаем пару скидок всем, а если достаточно денег, то и большую
                var c = discountCountPerDay.GetRandom();
                // The best candidate for the big-discount announcement, chosen only among factors
                // above 20.
                GameInventoryShopProduct maxDiscountInventoryShopProduct = null;

                // Up to c products that have no discount yet are picked in random order; c is
                // drawn from discountCountPerDay.
                shop
                    .Where(it => it.Discount == null)
                    .Randomized()
                    .Take(c)
                    .ForEach(it =>
                    {
                        // The expiry is the universe's current time advanced through Add(0, 0, …)
                        // by a draw from discountExpireDays.
                        var expires = Deps.Universe.Apply(universe => universe.Now).Add(0,0,discountExpireDays.GetRandom());
                        var factor = GameRandom.Default.OneOf(discountFactorOptions);
                        shop.SetDiscount(it, factor, expires);
                        if (factor > 20)
                        {
                            // A product whose money cost is under 500 keeps its discount but is
                            // never announced; return only leaves this lambda call.
                            if (shop.GetProduct(it).Cost.TryGet(StoryResource.Money, out var mon) && mon.Value < 500)
                            {
                                return;
                            }

                            if (maxDiscountInventoryShopProduct == null || factor > maxDiscountInventoryShopProduct.Discount.Factor)
                            {
                                // A product replaces the current best only with a higher factor
                                // and only when the protagonist's resources pass Has for the
                                // discounted cost with 0.7.
                                if (Deps.Protagonist.Apply(protagonist => protagonist.Resources.Has(it.CostWithDiscount, 0.7f), false))
                                {
                                    maxDiscountInventoryShopProduct = it;
                                }
                            }
                        }
                    });

                // The announcement is created only while the shop is available, and clicking it
                // goes to the shop.
                if (shop.IsAvailable && maxDiscountInventoryShopProduct != null)
                {
                    GameWorld.Get().CreateEntity(new GameFocusMessage()
                    {
                        Text = L18N.T("game.store.big.discount.what.label",
                            maxDiscountInventoryShopProduct.GetInventoryTitle().Clrd(),
                            maxDiscountInventoryShopProduct.Discount.Factor.ToString().Clrd(Color.yellow),
                            RichTexts.Links(maxDiscountInventoryShopProduct.CostWithDiscount, "  "),
                            RichTexts.Links(maxDiscountInventoryShopProduct.Cost, "  ")),
                        Time = 6,
                        OnClick = () => GameCommands.GoToShop().Invoke(),
                    });
                }
            }
        }
    }
}
