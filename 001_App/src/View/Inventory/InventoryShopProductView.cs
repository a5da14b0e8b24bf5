/*
 * Shows one shop product in a list row and keeps it live. Render casts the row value to a product,
 * drops the previous observables and creates one for each UI element that is assigned. Each pairs
 * a getter over the product or the shop cart with an effector that writes text, a sprite or an
 * active flag, and Update then polls every observable each frame. The add and remove actions
 * change the cart by one unit, and the observables pick up the new counts on the next frame.
 * Station object products also get an availability icon.
 */
using App.DataTypes.Flight;
using App.DataTypes.Story.StationObject;
using App.Game;
using UnityEngine.UI;
using App.BehaviourX;
using App.Game.Inventory;
using Common;
using Common.Types;
using Common.Unity.Attributes;
using Common.Unity.Views;
using Common.UX;
using Common.View;
using TMPro;
using UnityEngine;

namespace App.View.Inventory
{
    [UseInjectionOnlyInEditor(WithoutEventBinding = false)]
    public class InventoryShopProductView : ListViewItemView
    {
        #pragma warning disable CS0414
        [SerializeField] [Member("Image.Source")] private UnityEngine.UI.Image previewImage;
        [SerializeField] [Member("TitlePane.Title")] private TMP_Text titleView;
        [SerializeField] [Member("Weight")] private TMP_Text weightView;
        [SerializeField] [Member(null)] private TMP_Text costView;
        [SerializeField] [Member(null)] private TMP_Text countView;
        [SerializeField] [Member(null)] private TMP_Text cartCountView;
        [SerializeField] [Member(null)] private RectTransform discountPane;
        [SerializeField] [Member("DiscountPane")] private Tooltip discountTooltip;
        [SerializeField] [Member("Discount")] private TMP_Text discountView;
        [SerializeField] [Member("Availability")] private UnityEngine.UI.Image availability;
        [SerializeField] [Member("Availability.forbidden")] private UnityEngine.UI.Image availabilityForbidden;
        [SerializeField] [Member("Availability.allowed")] private UnityEngine.UI.Image availabilityAllowed;
        [SerializeField] [Member(null)] private Button addToCart;
        [SerializeField] [Member(null)] private Button removeFromCart;
        #pragma warning restore CS0414

        /// <summary>
        /// Each observable is null when its UI element is unassigned or the row never held a
        /// product; Update skips the nulls.
        /// </summary>
        private ObservableValue<string> obsCost;
        private ObservableValue<string> obsTitle;
        private ObservableValue<Sprite> obsPreviewImage;
        private ObservableValue<int> obsCount;
        private ObservableValue<int> obsWeight;
        private ObservableValue<int> obsCartCount;
        private ObservableValue<bool> obsAvailableAddToCart;
        private ObservableValue<bool> obsAvailableRemoveFromCart;
        private ObservableValue<int> obsDiscountFactor;
        private ObservableValue<bool> obsDiscountExists;

        public override void Render()
        {
            // Base rendering runs first; a row whose value is not a GameInventoryShopProduct gets
            // nothing more here and keeps its earlier observables.
            base.Render();

            var product = Item.Value as GameInventoryShopProduct;
            if (product != null)
            {
                // reset observers
                obsCost = null;
                obsCount = null;
                obsCartCount = null;
                obsTitle = null;
                obsPreviewImage = null;
                obsAvailableAddToCart = null;
                obsDiscountExists = null;
                obsDiscountFactor = null;
                obsWeight = null;

                // Hidden by default and shown again only by RenderStationObject, so other products
                // never display it.
                if (availability)
                {
                    availability.gameObject.SetActive(false);
                }

                // Unity's implicit bool on components makes each block skip elements left
                // unassigned in the prefab.
                if (weightView)
                    obsWeight = ObservableValue<int>.Create(() => product.GetInventoryWeight(),
                        Effectors.EffectorForInt(weightView, "weight.what.label"));

                // With a discount, the original cost is struck through and followed by the
                // discounted cost; otherwise the plain cost is shown.
                if (costView)
                    obsCost = ObservableValue<string>.Create(
                        () => product.Discount != null
                            ? RichTexts.Links(product.Cost, "  ", false, "", RichTexts.Strikethrough) + "  " +
                              RichTexts.Links(product.CostWithDiscount, "  ")
                            : product.Cost.ToRichText(), Effectors.Effector(costView));

                // The pane's visibility follows the shop's TryGetDiscount result and falls back to
                // hidden when no shop is available.
                if (discountPane)
                    obsDiscountExists = ObservableValue<bool>.Create(() => Deps.InventoryShop.Apply(
                            it => it.TryGetDiscount(product, out _), false),
                        Effectors.EffectorOfActive(discountPane.gameObject));

                // Shows the shop's discount factor with the -{0}% format, so a factor of 20 reads
                // -20%; without a discount or a shop the value is 0.
                if (discountView)
                    obsDiscountFactor = ObservableValue<int>.Create(() =>
                        Deps.InventoryShop.Apply(it => it.TryGetDiscount(product, out var it1) ? it1.Factor : 0, 0),
                        Effectors.EffectorForInt(discountView, "-{0}%"));

                if (discountTooltip)
                {
                    // A getter rather than a fixed string, so the text comes from the product's
                    // current discount: a non-empty expiry gives the expiry label, an empty one
                    // gives the permanent discount text, and no discount gives a single space.
                    discountTooltip.TextGetter = () =>
                    {
                        var expr = product.Discount?.ExpiresAt;

                        if (expr.HasValue)
                        {
                            return expr.Value.IsNotEmpty()
                                ? L18N.T("expires.what.label", RichTexts.Bolded(expr.Value.ToStringWithTime()))
                                : L18N.T("game.shop.permanent.discount.desc");
                        }

                        return " ";
                    };
                }

                if (titleView)
                    obsTitle = ObservableValue<string>.Create(() => product.Item.GetObjectOf().GetInventoryTitle(),
                        Effectors.Effector(titleView));

                // Stock count of the product item, drawn as x followed by the number.
                if (countView)
                    obsCount = ObservableValue<int>.Create(() => product.Item.Count,
                        Effectors.EffectorForInt(countView, "x{0}"));

                // Reads how many of this item are already in the cart; the label is hidden at 0
                // and shows the pieces text above 0.
                if (cartCountView)
                    obsCartCount = ObservableValue<int>.Create(
                        () => Deps.InventoryShop.Apply(it => it.Cart.Get(product.Item).Count, 0),
                        new ObservableOneValueChange<int>(value =>
                        {
                            cartCountView.gameObject.SetActive(value > 0);
                            cartCountView.text = L18N.T("game.pcs.what.label", value);
                        }));

                // Adding is offered only while the product item count is above 0.
                if (addToCart)
                    obsAvailableAddToCart = ObservableValue<bool>.Create(() => product.Item.Count > 0,
                        Effectors.EffectorOfActive(addToCart.gameObject));

                // Removing is offered only when the cart holds at least one of this item.
                if (removeFromCart)
                    obsAvailableRemoveFromCart = ObservableValue<bool>.Create(
                        () => Deps.InventoryShop.Apply(it => it.Cart.Get(product.Item).Count, 0) > 0,
                        Effectors.EffectorOfActive(removeFromCart.gameObject));

                if (previewImage)
                {
                    // Station objects also move the image by their SpritePreviewOffset each time
                    // the sprite is applied; other products get a null sprite.
                    if (product.Item.IsType<StoryStationObject>())
                    {
                        obsPreviewImage = ObservableValue<Sprite>.Create(() =>
                                product.Item.GetObjectOf<StoryStationObject>().Sprite,
                            new ObservableOneValueChange<Sprite>(value =>
                            {
                                Effectors.Effector(previewImage).Invoke(value, null);
                                previewImage.GetComponent<RectTransform>().anchoredPosition =
                                    product.Item.GetObjectOf<StoryStationObject>().SpritePreviewOffset;
                            }));
                    }
                    else
                    {
                        obsPreviewImage = ObservableValue<Sprite>.Create(() => null,
                            Effectors.Effector(previewImage));
                    }
                }

                if (product.Item.IsType<StoryStationObject>())
                {
                    RenderStationObject(product.Item.GetObjectOf<StoryStationObject>());
                }
            }
        }


        /// <summary>
        /// Polls every observable once per frame, which is how counts, costs and button visibility
        /// follow cart changes.
        /// </summary>
        void Update()
        {
            obsCost?.Update();
            obsTitle?.Update();
            obsPreviewImage?.Update();
            obsCount?.Update();
            obsCartCount?.Update();
            obsAvailableAddToCart?.Update();
            obsAvailableRemoveFromCart?.Update();
            obsWeight?.Update();
            obsDiscountExists?.Update();
            obsDiscountFactor?.Update();
        }

        /// <summary>
        /// Bound to the AddToCart action; it does nothing without a product value or a shop, and
        /// otherwise adds one unit.
        /// </summary>
        [OnAction("AddToCart")]
        void AddToCart()
        {
            var product = Item.Value as GameInventoryShopProduct;
            if (product != null)
            {
                Deps.InventoryShop.OnExists(instance => { instance.AddToCart(product.Item, 1); });
            }
        }

        /// <summary>
        /// Mirrors AddToCart, removing one unit instead.
        /// </summary>
        [OnAction("RemoveFromCart")]
        void RemoveFromCart()
        {
            var product = Item.Value as GameInventoryShopProduct;
            if (product != null)
            {
                Deps.InventoryShop.OnExists(instance => { instance.RemoveFromCart(product.Item, 1); });
            }
        }

        /// <summary>
        /// Expects availability and both overlay images to be assigned, because they are used
        /// without checks. The icon is shown when the availability spec is enabled, when storage
        /// lists resources, or when production has resource effects and an icon.
        /// </summary>
        private void RenderStationObject(StoryStationObject stationObject)
        {
            var availSpec = stationObject.AvailabilitySpec;
            var resActSpec = stationObject.ProductionSpec;
            var resStorSpec = stationObject.StorageSpec;

            availability.gameObject.SetActive(availSpec.Enabled ||
                                              resStorSpec.Resources.Count > 0 ||
                                              (resActSpec.ResourceEffects.IsNotEmpty() && resActSpec.Icon));

            // Icon priority is the availability icon if enabled, else the production icon if it
            // has effects, else the first storage resource icon below; for example, disabled
            // availability, no effects and one stored resource give that resource's icon.
            availability.sprite = availSpec.Enabled
                ? availSpec.Icon
                : (resActSpec.ResourceEffects.IsNotEmpty() ? resActSpec.Icon : null);

            if (availability.sprite == null && resStorSpec.Resources.Count > 0)
            {
                availability.sprite = resStorSpec.Resources[0].ViewUiIcon;
            }

            // Resizes the image to the chosen sprite.
            availability.SetNativeSize();

            // The forbidden and allowed overlays exclude each other, and both need an enabled spec
            // with ShowingModificator set.
            availabilityForbidden.gameObject.SetActive(availSpec.Enabled && availSpec.Forbidden &&
                                                       availSpec.ShowingModificator);
            availabilityAllowed.gameObject.SetActive(availSpec.Enabled && !availSpec.Forbidden &&
                                                     availSpec.ShowingModificator);
        }
    }
}
