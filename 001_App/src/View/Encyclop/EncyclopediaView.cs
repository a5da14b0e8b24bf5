/*
 * Browses the encyclopedia on three levels: a list of categories, the entries of the selected
 * category, and the selected entry's title, content and blocks. Selecting a category rebuilds the
 * entry list and selects its first entry, and selecting an entry renders it. Each rebuild removes
 * the list's listeners before re-adding them, so handlers do not accumulate. The category index
 * and entry that were selected are saved when the view is disabled and restored when categories
 * are rendered again. Entries that are not available are greyed out in the list and shown with a
 * notice instead of their own content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Game.Content;
using App.Game.Encyclopedia;
using App.View.Content;
using Common.GFX;
using Common.Types;
using Common.UX;
using Common.Unity.Attributes;
using Common.Unity.Ext;
using Common.View;
using UnityEngine;
using UnityEngine.UI;

namespace App.View.Encyclop {
    [UseInjectionOnlyInEditor]
    public class EncyclopediaView : Common.Unity.AbstractComponent {
        [Member("Categories")] [SerializeField]
        private ListView categories;

        [Member("EntriesScrollView")] [SerializeField]
        private ScrollRect entriesScrollRect;

        [Member("Entries")] [SerializeField]
        private ListView entries;

        [Member("Entry.Title")] [SerializeField]
        private TMPro.TMP_Text entryTitle;

        [Member("Entry.Content")] [SerializeField]
        private GameContentView entryContent;

        [Member("Entry.Blocks")] [SerializeField]
        private ListView entryBlocks;

        /// <summary>
        /// Starts at 0. A negative saved index is restored as the first category.
        /// </summary>
        private int lastCategoryIndex;
        private EncyclopediaEntry lastEntry;

        /// <summary>
        /// Initialize runs before rendering so that the bound members exist when the view is
        /// re-enabled. It renders on every show (no second render at Start, which would undo a
        /// Navigate made on the first show).
        /// </summary>
        private void OnEnable() {
            Initialize();
            RenderCategories();
        }

        private void OnDisable() {
            lastCategoryIndex = categories.SelectedIndex;
            // The saved entry is matched by value later, so it survives the entry list being
            // rebuilt.
            lastEntry = entries.SelectedItem?.Value as EncyclopediaEntry;
        }

        private void OnDestroy() {
            OnDisable();
        }

        public void Navigate(string entry) {
            // Rendering first makes sure both lists hold current items before matching by value.
            // If the name or its category is unknown, the view stays as freshly rendered.
            RenderCategories();
            var gameEntry = Deps.Encyclopedia.Get.GetByName(entry);
            if (gameEntry == null) {
                return;
            }

            var category = Deps.Encyclopedia.Get.GetCategoryByName(gameEntry.Category);
            if (category == null) {
                return;
            }

            // The category goes first because the entry list is rebuilt from the selected
            // category; only afterwards can the entry be matched in it.
            categories.SelectByValue(category, true);
            entries.SelectByValue(gameEntry, true);
        }

        public void RenderCategories() {
            if (!Deps.Encyclopedia.Exists) {
                return;
            }

            Deps.Encyclopedia.Get.RefreshContents();
            
            // Cleared before the new items and handlers go in, so each call leaves exactly one
            // selection handler and one render handler.
            categories.OnSelected.RemoveAllListeners();
            categories.OnRenderItem.RemoveAllListeners();
            
            // Categories without entries are left out, so the saved index refers to this filtered
            // list.
            categories.Items = Deps.Encyclopedia.GetOrDefault.Categories
                .Where(category => Deps.Encyclopedia.Get.GetEntries(category).Any())
                .Select(category => new ListViewItem(category.Title, IconPacks.Get(category.Icon)) {
                    Value = category
                })
                .ToArray();
            
            categories.OnSelected.AddListener((item, tr) => {
                if (item?.Value is EncyclopediaCategory category) {
                    RenderCategory(category);
                }
            });

            categories.OnRenderItem.AddListener((item, tr) => {
                if (tr.TryGetComponent<HighlightElement>(out var element)) {
                    // Tags the row for highlighting by category name; for example, a category
                    // named "Ships" gets the code "Wiki-Category-Ships".
                    element.Code = "Wiki-Category-" + ((EncyclopediaCategory)item.Value).name;
                }
            });
            categories.SelectByIndex(lastCategoryIndex < 0 ? 0 : lastCategoryIndex, true);
            
            // Selecting the category has already rebuilt the entries with the first one selected;
            // this then moves the selection back to the entry saved on disable.
            if (lastEntry != null) {
                entries.SelectByValue(lastEntry, true);
            }
        }

        public void RenderCategory(EncyclopediaCategory category) {
            // Rows for unavailable entries get a black icon and light-gray text; available ones
            // keep their template colors.
            entries.OnRenderItem.RemoveAllListeners();
            entries.OnRenderItem.AddListener((item, tr) => {
                if (item?.Value is EncyclopediaEntry entry) {
                    if (!Deps.Encyclopedia.Get.IsAvailable(entry)) {
                        if (tr.TryFindDeepChild<Image>("Icon", out var icon)) {
                            icon.color = Color.black;
                        }

                        if (tr.TryFindDeepChild<TMPro.TMP_Text>("Text", out var text)) {
                            text.color = Colors.LightGray;
                        }
                    }
                }
            });
            
            // The selection handler is removed before the items are replaced and bound again
            // afterwards, leaving a single handler per rebuild.
            entries.OnSelected.RemoveAllListeners();
            entries.Items = Deps.Encyclopedia.Get.GetEntries(category)
                .Select(entry => new ListViewItem(entry.Title, IconPacks.Get(entry.Icon)) {
                    Value = entry
                })
                .ToArray();
            entries.OnSelected.AddListener((item, tr) => {
                if (item?.Value is EncyclopediaEntry entry) {
                    RenderEntry(entry);
                }
            });
            // Selecting the first entry shows it on the right whenever a category is opened.
            entries.SelectByIndex(0, true);
        }

        public void RenderEntry(EncyclopediaEntry entry) {
            // A null entry clears the title, content and blocks to a fixed placeholder state.
            if (entry == null) {
                entryTitle.text = "Unknown entry";
                entryContent.Content = null;
                entryBlocks.Items = Array.Empty<ListViewItem>();
                return;
            }

            if (!Deps.Encyclopedia.Get.IsAvailable(entry)) {
                // An unavailable entry keeps only its title. Its body becomes a single element
                // with an icon and a localized explanation, and since it has no blocks the block
                // list ends up empty.
                entry = new EncyclopediaEntry {
                    Title = entry.Title,
                    Content = new GameContent {
                        Elements = new List<GameContentElement> {
                            new GameContentElement() {
                                Image = "no-no-sign",
                                Alignment = TextAnchor.MiddleLeft,
                                Text = "enc.entry.is.not.available.desc"
                            }
                        }
                    }
                };
            }

            entryTitle.text = L18N.ExprOrT(entry.Title);
            entryContent.Content = entry.Content;
            // Rebinding the block renderer on each call keeps exactly one handler per entry
            // render.
            entryBlocks.OnRenderItem.RemoveAllListeners();
            entryBlocks.OnRenderItem.AddListener(RenderEntryBlock);
            entryBlocks.Items = entry.Blocks?
                .Select(block => new ListViewItem(block.Title) { Value = block })
                .ToArray() ?? Array.Empty<ListViewItem>();
        }

        private void RenderEntryBlock(ListViewItem item, Transform tr) {
            if (item?.Value is EncyclopediaEntryBlock block) {
                // Each block row fills its localized title and passes its content to the nested
                // content view, if the row template has those children.
                if (tr.TryFindDeepChild<TMPro.TMP_Text>("Title", out var title)) {
                    title.text = L18N.ExprOrT(block.Title);
                }

                if (tr.TryFindDeepChild<GameContentView>("Content", out var content)) {
                    content.Content = block.Content;
                }
            }
        }
    }
}
