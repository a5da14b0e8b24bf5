/*
 * Puts the whole shop on sale for a rolled percentage and duration and announces it both as TV
 * news and as a storyteller message. The sale is refused when the shop is unavailable or already
 * holds more than seven discounts with a factor of 50 or more. Every product gets the same
 * discount and expiry, and the returned score becomes more negative with a deeper or longer sale.
 */
using System.Linq;
using Common.Ext;
using Common.Types;
using Common.UX;
using DataTypes.Story;
using UnityEngine;

namespace App.Game.Incident.Maker
{
    [CreateAssetMenu(fileName = "ShopOnSaleIncidentMaker", menuName = "Game/IncidentMaker/ShopOnSaleIncidentMaker")]
    public class ShopOnSaleIncidentMaker : AbstractIncidentMaker
    {
        public override RangeFloatValue PossibleNegativeScore { get; } = new RangeFloatValue { min = -0.56F, max = -0.43F };
        public override int AmountPer100Days => 5;

        public override IncidentMakerResult Make()
        {
            // Comparing with != true also covers a missing shop, where GetOrDefault?.IsAvailable
            // is null. This is what lets the later lines use the shop without a null check.
            if (Deps.InventoryShop.GetOrDefault?.IsAvailable != true)
                return IncidentMakerResult.NotMade();

            if (Deps.InventoryShop.GetOrDefault.Discounts.Count(shopDiscount => shopDiscount.Factor >= 50) > 7)
                return IncidentMakerResult.NotMade();

            var discount = new Common.GameDice<int>()
                .Facet(50, 5)
                .Facet(60, 2)
                .Facet(70, 1)
                .Roll();

            // The duration in hours is 24 or 48, and only 48 adds the extra 0.1 to the score
            // below.
            var discountForHours = new Common.GameDice<int>()
                .Facet(24, 5)
                .Facet(48, 1)
                .Roll();

            var story = new GameIncident {
                ShowType = GameIncidentShowType.TV_NEWS,
                Title = "gm.incident.shop.on.sale.title".T(),
                Description = "gm.incident.shop.on.sale.description".T(discount.Bolded()),
                Image = "tv@cover-taozone-logo",
                NewsText = new string[] {
                    "gm.incident.shop.on.sale.news".T_RandomOfSerial(),
                    "gm.incident.shop.on.sale.what.news".T_RandomOfSerial(discount.Bolded()),
                    "gm.incident.shop.on.sale.period.news".T_RandomOfSerial(discountForHours.Bolded()),
                }
            };
            Deps.Storyteller.GetOrDefault?.NewIncident(story, false);

            var message = new GameIncident {
                ShowType = GameIncidentShowType.STORYTELLER_MESSAGE,
                Title = "gm.incident.shop.on.sale.message".T(
                          RichTexts.Icon("shop-taozone") + " " + discount.ToString().Colored(Color.yellow),
                          RichTexts.Icon("clock-classic") + " " +
                          discountForHours.ToString().Colored(Color.cyan))
            };
            Deps.Storyteller.GetOrDefault?.NewIncident(message, false);

            var shop = Deps.InventoryShop.GetOrDefault;
            // One expiry time is computed here and shared by all products, so the whole sale ends
            // together.
            var expiresAt = GameDate.Now.AddTime(discountForHours);
            shop.ForEach(product => { shop.SetDiscount(product, discount, expiresAt); });

            // For example, a discount of 60 for 48 hours gives -(0.4 + 0.1) = -0.5, and 50 for 24
            // hours gives about -0.333.
            return IncidentMakerResult.Made(
                -(discount / 150F + (discountForHours > 24 ? 0.1F : 0))
            );
        }
    }
}
