/*
 * Drives a three-level build menu: categories from the serialized list, the opened station blocks
 * of the selected category, and the variants of the selected block. Each render pass rebuilds the
 * rows of a pane by cloning a hidden template row. Each row's click handler updates the shared
 * selection fields and re-renders the panes it affects. Show and Hide play the child DOTween
 * animations forward or backward and fire GM triggers, and Hide deactivates the object only after
 * the longest animation ends. The variants pane has its own animated open and close, guarded by a
 * counter so that a stale close cannot hide a reopened pane.
 */
using System.Linq;
using App.DataTypes.Story;
using App.Game;
using Common;
using Common.DI;
using Common.Ext;
using Common.Input;
using Common.Unity;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.View;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace App.View
{
    public class BuildMenuView : AbstractComponent
    {
        /// <summary>
        /// Source list for the category pane; its order sets the display order, and its first entry
        /// becomes the default selection when nothing is selected yet.
        /// </summary>
        [SerializeField] private StoryStationBlockCategory[] categories;
        [Member("BrokenPane")] RectTransform brokenPane;
        /// <summary>
        /// Found by name in Awake and left null if a lookup fails; each Item child is a template
        /// that stays inactive and is cloned once per row.
        /// </summary>
        RectTransform categoryPane, categoryPaneItems, categoryPaneItem;
        RectTransform blocksPane, blocksPaneItems, blocksPaneItem;
        RectTransform blockVariantsPane, blockVariantsPaneItems, blockVariantsPaneItem;
        /// <summary>
        /// Selected and unselected colours for row titles; the background pair tints block rows
        /// only, while category and variant rows switch a Background child on or off instead.
        /// </summary>
        [SerializeField] Color selectedColor = Color.yellow;
        [SerializeField] Color selectedBackgroundColor = Color.white;
        [SerializeField] Color unselectedColor = Color.white;
        [SerializeField] Color unselectedBackgroundColor = Color.yellow;

        /// <summary>
        /// A category change resets the block and variant selection, and a block change sets the
        /// variant to that block's first variant.
        /// </summary>
        StoryStationBlockCategory selectedCategory;
        StoryStationBlock selectedBlock;
        StoryStationBlockVariant selectedBlockVariant;
        /// <summary>
        /// True while the variants pane plays its closing animation, so selecting a multi-variant
        /// block in that window reopens the pane instead of letting it vanish.
        /// </summary>
        bool blockVariantsPaneClosing;
        /// <summary>
        /// Incremented on every open and close of the variants pane, and a delayed close callback
        /// deactivates the pane only if the value still matches what it captured. Example: a close
        /// captures 5, a reopen raises it to 6, and the stale callback returns without hiding the
        /// pane.
        /// </summary>
        int blockVariantsPaneCloseId;

        Inject<GameUniverse> universe;
        Inject<GameSpaceStation> spaceStation;
        Inject<StoryBlockStatView> storyBlockStatView;

        /// <summary>
        /// Drops the block and variant selection but keeps the category, then rebuilds every pane,
        /// which also starts closing the variants pane through RenderBlockVariants.
        /// </summary>
        public void Clear()
        {
            selectedBlock = null;
            selectedBlockVariant = null;
            Render();
        }

        protected override void Awake()
        {
            base.Awake();
            if (transform.TryFindDeepChild<RectTransform>("categoryPane", out categoryPane))
            {
                categoryPane.TryFindDeepChild<RectTransform>("Items", out categoryPaneItems);
                categoryPane.TryFindDeepChild<RectTransform>("Items.Item", out categoryPaneItem);
            }

            if (transform.TryFindDeepChild<RectTransform>("blocksPane", out blocksPane))
            {
                blocksPane.TryFindDeepChild<RectTransform>("Items", out blocksPaneItems);
                blocksPane.TryFindDeepChild<RectTransform>("Items.Item", out blocksPaneItem);
            }

            if (transform.TryFindDeepChild<RectTransform>("blockVariantsPane", out blockVariantsPane))
            {
                blockVariantsPane.TryFindDeepChild<RectTransform>("Items", out blockVariantsPaneItems);
                blockVariantsPane.TryFindDeepChild<RectTransform>("Items.Item", out blockVariantsPaneItem);
            }
        }

        void Start()
        {
        }

        void Update()
        {
            // Cancel hides the menu only when no block is selected; with a block selected this
            // handler does nothing.
            if (UniInput.IsCancelDown())
            {
                if (!selectedBlock)
                {
                    Hide();
                    return;
                }
            }
        }

        private void OnEnable()
        {
            // Re-renders whenever the object is activated, including by the SetActive call in
            // Show.
            Render();
        }

        public void Show()
        {
            // The menu opens only when the Building element is opened; otherwise a failure message
            // is shown and Show returns without activating the object.
            var buildingAvailable = Deps.Universe.Apply<bool>(dependency => dependency.IsOpenedElement("Building"));
            if (!buildingAvailable)
            {
                GameWindows.ShowFailedAction("The building system is not available at now.",
                    "Building");

                return;
            }

            gameObject.SetActive(true);
            Render();

            // The broken overlay is optional, and when present its visibility follows whether
            // Building is marked broken.
            if (brokenPane)
            {
                brokenPane.gameObject.SetActive(
                    Deps.Universe.Apply<bool>(dependency => dependency.IsBrokenElement("Building"))
                );
            }

            // Only tweens on active objects restart, so animations inside hidden children, such as
            // a closed variants pane, are not played here.
            GetComponentsInChildren<DOTweenAnimation>().ForEach(it =>
            {
                if (it.gameObject.activeInHierarchy)
                {
                    it.DORestart();
                    it.DOPlay();
                }
            });

            GM.Trigger("BuildMenu");
        }

        public void Hide()
        {
            // Holds the longest duration plus delay among the child tweens. With 0.3 + 0.1 and 0.5
            // + 0, the object deactivates after 0.5 seconds, once every reverse animation has
            // finished.
            var timeout = 0f;
            GetComponentsInChildren<DOTweenAnimation>().ForEach(it =>
            {
                if (timeout < it.duration + it.delay)
                {
                    timeout = it.duration + it.delay;
                }

                it.DOPlayBackwards();
            });

            // The stat view closes at once rather than after the timeout.
            if (storyBlockStatView.Exists)
            {
                storyBlockStatView.Get.Close(false);
            }

            GM.AfterSeconds(timeout, () =>
            {
                gameObject.SetActive(false);
                // Block selection is cleared only after the menu is hidden, so a reopened menu
                // starts with no block selected but keeps its category.
                selectedBlock = null;
                GM.Trigger("NoBuildMenu");
            });
        }

        public void Toggle()
        {
            if (gameObject.activeSelf)
            {
                Hide();
                return;
            }

            Show();
        }

        /// <summary>
        /// Categories render first so that selectedCategory gets its default before the blocks are
        /// filtered by it.
        /// </summary>
        void Render()
        {
            RenderCategories();
            RenderBlocks();
            RenderBlockVariants();
        }

        void RenderCategories()
        {
            // The template is hidden and excluded from Clear, so it survives every rebuild and can
            // be cloned again.
            categoryPaneItem.gameObject.SetActive(false);
            categoryPaneItems.Clear(it => it != categoryPaneItem);
            if (categories != null && universe)
            {
                // The default is the first entry even if it is not opened, so the block pane may
                // filter by a category that has no visible row.
                if (selectedCategory == null && categories.Length > 0)
                {
                    selectedCategory = categories[0];
                }

                foreach (var category in categories)
                {
                    // Categories that are not opened get no row.
                    if (universe.Get.IsOpened(category))
                    {
                        RenderCategoryItem(category);
                    }
                }
            }
        }

        void RenderBlocks()
        {
            if (universe && blocksPane && blocksPaneItem)
            {
                blocksPaneItem.gameObject.SetActive(false);
                blocksPaneItems.Clear(it => it != blocksPaneItem);

                // Blocks keep the story universe's order, skipping null entries, blocks of other
                // categories and blocks that are not opened.
                var blocks = universe.Get.StoryUniverse.StationBlocks
                    .Where(block => block != null)
                    .Where(block => block.Category == selectedCategory)
                    .Where(block => universe.Get.IsOpened(block))
                    .ToList();
                foreach (var block in blocks)
                {
                    RenderBlockItem(block);
                }
            }
        }

        void RenderBlockVariants()
        {
            if (blockVariantsPane && blockVariantsPaneItem)
            {
                // The pane is shown only for a block with more than one variant; a block with a
                // single variant offers no choice.
                var open = selectedBlock && selectedBlock.Variants.Length > 1;
                // Opening covers both a hidden pane and one still playing its close animation;
                // raising the close id below cuts that close short.
                var opening = open && (!blockVariantsPane.gameObject.activeInHierarchy || blockVariantsPaneClosing);
                var closing = !open && blockVariantsPane.gameObject.activeInHierarchy;
                blockVariantsPaneItem.gameObject.SetActive(false);
                if (open)
                {
                    // Rows are rebuilt only while open, so a closing pane keeps its old rows
                    // during the reverse animation.
                    blockVariantsPaneItems.Clear(it => it != blockVariantsPaneItem);
                    if (selectedBlock)
                    {
                        var var = 0;
                        foreach (var variant in selectedBlock.Variants)
                        {
                            // The running index is passed so that the variant triggers can name a
                            // variant by its position.
                            RenderBlockVariantItem(selectedBlock, variant, var++);
                        }
                    }
                }

                if (opening)
                {
                    blockVariantsPaneClosing = false;
                    // Invalidates any pending close callback.
                    blockVariantsPaneCloseId++;
                    blockVariantsPane.gameObject.SetActive(true);
                    blockVariantsPane.GetComponentsInChildren<DOTweenAnimation>().ForEach(it =>
                    {
                        it.DORestart();
                        it.DOPlay();
                    });
                }

                if (closing)
                {
                    blockVariantsPaneClosing = true;
                    // The captured id lets any later open or close cancel this callback.
                    var closeId = ++blockVariantsPaneCloseId;
                    var timeout = 0f;
                    blockVariantsPane.GetComponentsInChildren<DOTweenAnimation>().ForEach(it =>
                    {
                        if (timeout < it.duration + it.delay)
                        {
                            timeout = it.duration + it.delay;
                        }

                        it.DOPlayBackwards();
                    });
                    // Waits for the longest duration plus delay among the pane's tweens before
                    // deactivating the pane.
                    GM.AfterSeconds(timeout, () =>
                    {
                        if (closeId != blockVariantsPaneCloseId)
                        {
                            return;
                        }

                        blockVariantsPaneClosing = false;
                        blockVariantsPane.gameObject.SetActive(false);
                    });
                }
            }
        }

        void RenderCategoryItem(StoryStationBlockCategory category)
        {
            var selected = category == selectedCategory;
            // Clones the template under Items; the clone is activated at the end, after its
            // children are set.
            var item = Instantiate(categoryPaneItem, categoryPaneItems);
            if (item.TryFindDeepChild<TMP_Text>("Title", out var title))
            {
                title.text = category.Title;
                title.color = selected ? selectedColor : unselectedColor;
            }

            if (item.TryFindDeepChild<Image>("Icon", out var icon))
            {
                icon.sprite = category.Icon;
                icon.SetNativeSize();
                // The icon object is hidden when the category has no sprite.
                icon.gameObject.SetActive(category.Icon);
            }

            if (item.TryGetComponent<Tooltip>(out var tooltip))
            {
                tooltip.Text = category.Title;
            }

            if (item.TryFindDeepChild<RectTransform>("Background", out var background))
            {
                background.gameObject.SetActive(selected);
            }

            if (item.TryGetComponent<HighlightElement>(out var highlightElement))
            {
                // Highlight codes and trigger names use the asset name, so renaming a category
                // asset changes them.
                highlightElement.Code = "BuildCategory-" + category.name;
            }

            if (item.TryGetComponent<Button>(out var button))
            {
                // Clears any listeners the clone carries over from the template before adding the
                // row's own handler.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() =>
                {
                    // Clicking the current category does nothing; a different one resets the block
                    // and variant selection before the full render.
                    if (category != selectedCategory)
                    {
                        selectedBlock = null;
                        selectedBlockVariant = null;
                        selectedCategory = category;
                        Render();

                        GM.Trigger("SelectBuildCategory", category);
                        GM.Trigger("SelectBuildCategory-" + category.name, category);
                        storyBlockStatView.Get.Close(false);
                    }
                });
            }

            item.gameObject.SetActive(true);
        }

        void RenderBlockItem(StoryStationBlock block)
        {
            var selected = block == selectedBlock;
            var item = Instantiate(blocksPaneItem, blocksPaneItems);
            if (item.TryFindDeepChild<TMP_Text>("Title", out var title))
            {
                title.text = block.Title;
                title.color = selected ? selectedColor : unselectedColor;
            }

            if (item.TryFindDeepChild<Image>("Background", out var background))
            {
                background.color = selected ? selectedBackgroundColor : unselectedBackgroundColor;
            }

            if (item.TryFindDeepChild<Image>("Image.Source", out var icon))
            {
                icon.sprite = block.Image;
                icon.SetNativeSize();
                // The image object is hidden when the block has no sprite.
                icon.gameObject.SetActive(block.Image);
            }

            if (item.TryGetComponent<HighlightElement>(out var highlightElement))
            {
                highlightElement.Code = "Build-" + block.name;
            }

            if (item.TryGetComponent<Button>(out var button))
            {
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() =>
                {
                    if (block != selectedBlock)
                    {
                        selectedBlock = block;
                        // Assumes every block has at least one variant; the first one becomes the
                        // default.
                        selectedBlockVariant = block.Variants[0];
                        // The build state and the stat view are set only when the stat view
                        // exists.
                        if (storyBlockStatView.Exists)
                        {
                            spaceStation.Get.BuildState = new GameSpaceStationBuildState(block);
                            storyBlockStatView.Get.Inspect(block);
                        }

                        if (item.TryGetComponent<HighlightElement>(out var itemHighlight))
                        {
                            itemHighlight.Unhighlight();
                        }

                        GM.Trigger("SelectBuildBlock", block);
                        GM.Trigger("SelectBuildBlock-" + block.name, block);
                        // Only the block and variant panes are re-rendered, since the category is
                        // unchanged.
                        RenderBlocks();
                        RenderBlockVariants();
                    }
                    else
                    {
                        // Clicking the block that is already selected fires the triggers again and
                        // clears the highlight without re-rendering.
                        if (item.TryGetComponent<HighlightElement>(out var itemHighlight))
                        {
                            itemHighlight.Unhighlight();
                        }

                        GM.Trigger("SelectBuildBlock", block);
                        GM.Trigger("SelectBuildBlock-" + block.name, block);
                    }
                });
            }

            item.gameObject.SetActive(true);
        }

        void RenderBlockVariantItem(StoryStationBlock block, StoryStationBlockVariant variant, int variantIndex)
        {
            var selected = variant == selectedBlockVariant;
            var item = Instantiate(blockVariantsPaneItem, blockVariantsPaneItems);
            if (item.TryFindDeepChild<TMP_Text>("Title", out var title))
            {
                title.text = variant.Title;
                title.color = selected ? selectedColor : unselectedColor;
            }

            if (item.TryFindDeepChild<Image>("Icon", out var icon))
            {
                icon.sprite = variant.Icon;
                icon.SetNativeSize();
                icon.gameObject.SetActive(variant.Icon);
            }

            if (item.TryFindDeepChild<RectTransform>("Background", out var background))
            {
                background.gameObject.SetActive(selected);
            }

            if (item.TryGetComponent<Button>(out var button))
            {
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() =>
                {
                    if (variant != selectedBlockVariant)
                    {
                        selectedBlockVariant = variant;
                        // The triggers fire only when the stat view exists, and the stat view
                        // inspects the block rather than the chosen variant.
                        if (storyBlockStatView.Exists)
                        {
                            storyBlockStatView.Get.Inspect(block);
                            GM.Trigger("SelectBuildVariant", block);
                            GM.Trigger("SelectBuildVariant-" + block.name, variantIndex);
                            GM.Trigger($"SelectBuildVariant-{block.name}-{variantIndex}", block);
                        }

                        // Only the variants pane is rebuilt, which moves the selection marker.
                        RenderBlockVariants();
                    }
                });
            }

            item.gameObject.SetActive(true);
        }
    }
}
