/*
 * Shows a paged, filtered list of persona visits taken from the universe's migration, with a
 * category list, a race sub-category list and a paginator. Show re-binds every list and paginator
 * listener, runs both filters, sets the page count and fills the current page. RenderPage handles
 * page changes and refreshes only the items and the sub-categories. The chosen category and
 * sub-category are saved to static fields on disable and restored on Start, so they last across
 * closing and reopening. Picking a visit hides the window and moves the stat view and the 2D
 * selection to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Unity.Attributes;
using App.DataTypes;
using App.Game;
using App.Systems;
using Common.DI;
using Common.Unity;
using Common.Types;
using Common.View;
using Common.UX;
using Common.Ext;
using Common.Unity.Ext;
using Common.Unity.Views;
using TMPro;
using UnityEngine;

namespace App.View.Audit {
    [UseInjectionOnlyInEditor]
    public class VisitAuditView : AbstractComponent {
        [SerializeField]
        [Autowired]
        private WindowContentTemplate template;

        [SerializeField]
        [Member("Visits")]
        private ListView visits;

        [SerializeField]
        [Member("Categories")]
        private ListView categories;

        [SerializeField]
        [Member("SubCategories")]
        private ListView subCategories;

        [SerializeField]
        [Member("Paginator")]
        private PaginationView paginator;

        [SerializeField]
        private int limit = 12;
        
        private static string currentCategory;
        private static object currentSubCategory;

        /// <summary>
        /// Runs when play starts and clears the saved selection, because static fields keep their
        /// values between play sessions when domain reload is skipped.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ReloadDomain() {
            currentCategory = null;
            currentSubCategory = null;
        }

        private void Start() {
            // The category is restored before Show so the first render already uses it. After a
            // successful restore, DefaultSelectedIndex is set to -1 so the list's default index
            // does not replace the restored choice.
            if (currentCategory != null && categories.SelectByUid(currentCategory, false)) {
                categories.DefaultSelectedIndex = -1;
            }
            Show();
            // The sub-category is restored after Show because Show rebuilds the sub-category items
            // and selects index 0. Passing true fires OnSelected, which calls Show(0, false) to
            // re-render with the race filter applied.
            if (currentSubCategory != null && subCategories.SelectByValue(currentSubCategory, true)) {
                subCategories.DefaultSelectedIndex = -1;
            }
        }

        private void OnEnable() {
            Show();
        }

        private void OnDisable() {
            currentCategory = categories.SelectedItem?.Uid;
            currentSubCategory = subCategories.SelectedItem?.Value;
        }

        /// <summary>
        /// A null source gives an empty sequence. Visits in the UNKNOWN state, characters,
        /// parasites and finished visits are always dropped. When the category uid is unknown or
        /// nothing is selected, every remaining visit is kept, non-visitors included, while "all"
        /// keeps only visitors.
        /// </summary>
        private IEnumerable<GamePersonaVisit> ApplyCategoryFilter(IEnumerable<GamePersonaVisit> visits) {
            if (visits == null) return Enumerable.Empty<GamePersonaVisit>();
            visits = visits
                .Where(it => it.State != GamePersonaVisitState.UNKNOWN)
                .Where(it => !it.IsCharacter && !it.IsParasite && !it.IsOver);
            switch (categories.SelectedItem?.Uid) {
                case "all": visits = visits.Where(it => it.IsVisitor); break;
                case "not.inspected": visits = visits.Where(it => it.IsCanToInspect); break;
                case "inspected": visits = visits.Where(it => it.IsVisitor && !it.IsCanToInspect); break;
                case "drones": visits = visits.Where(it => it.IsWorker); break;
                case "coworkers": visits = visits.Where(it => it.IsCoWorker); break;
                default: break;
            }
            return visits;
        }

        private IEnumerable<GamePersonaVisit> ApplySubCategoryFilter(IEnumerable<GamePersonaVisit> visits) {
            if (visits == null) return Enumerable.Empty<GamePersonaVisit>();
            // Only an AlienRace value narrows the list. The prepended "all" item carries no value,
            // so choosing it lets every visit through.
            if (subCategories.SelectedItem?.Value is AlienRace race) {
                visits = visits.Where(it => it.Race == race);
            }
            return visits;
        }
        
        /// <summary>
        /// Groups the visits by race, largest group first. The first five groups get a title with
        /// the plural name and a bold count, for example "Name (7)". From the sixth group on, only
        /// the icon is shown and the name moves to the tooltip. The list is hidden when it holds
        /// only the "all" item, and index 0 is selected without notifying listeners.
        /// </summary>
        private void SetSubCategories(IEnumerable<GamePersonaVisit> whatVisits) {
            subCategories.Items = whatVisits
                .GroupBy(visit => visit.Race)
                .OrderByDescending(grouping => grouping.Count())
                .Select((grouping, index) => {
                    AlienRace key = grouping.Key;
                    string title = index < 5 ? key.Species.PluralName : null;
                    string tooltip = title == null ? key.Species.PluralName : null;
                    if (title != null) {
                        title += " (" + RichTexts.Bolded(grouping.Count()) + ")";
                    }
                    return new ListViewItem(title, key.Icon, tooltip) {
                        Value = key,
                    };
                
                })
                .Prepend(new ListViewItem("gm.visit.category.all"))
                .ToArray();
            subCategories.gameObject.SetActive(subCategories.Items.Length > 1);
            subCategories.SelectByIndex(0, false);
        }

        private void RenderPage() {
            GamePersonaVisit[] whatVisits = ApplyCategoryFilter(Deps.Universe.GetOrDefault?.Migration.Visits)?.ToArray()
                                            ?? Array.Empty<GamePersonaVisit>();
            // The current sub-category is read before SetSubCategories resets the selection to
            // index 0. It is then re-selected silently, so changing the page keeps the race
            // filter.
            object selectedSubCategory = subCategories.SelectedItem?.Value;
            SetSubCategories(whatVisits);
            if (selectedSubCategory != null) subCategories.SelectByValue(selectedSubCategory, false);

            // Pages are sliced by Skip and Take. With limit 12 and page 2, items 24 to 35 are
            // shown.
            visits.Items = ApplySubCategoryFilter(whatVisits)
                .Select(visit => new ListViewItem(visit))
                .Skip(paginator.CurrentPage * limit)
                .Take(limit)
                .ToArray();
        }
        
        /// <summary>
        /// A page of -1 keeps the current page. renderSubCategories is false when a sub-category
        /// pick triggers the call, so that pick is not reset to index 0.
        /// </summary>
        private void Show(int page = -1, bool renderSubCategories = true) {
            // Show runs on Start, on OnEnable and on every selection, so listeners are removed
            // before they are added. Otherwise the handlers would pile up. A category pick
            // rebuilds the sub-categories for the new category, then selects index 0 with
            // notification, which runs Show(0, false).
            categories.OnSelected.RemoveAllListeners();
            categories.OnSelected.AddListener((item, tr) => {
                Show(0);
                subCategories.SelectByIndex(0, true);
            });
            subCategories.OnSelected.RemoveAllListeners();
            subCategories.OnSelected.AddListener((item, tr) => {
                Show(0, false);
            });
            visits.OnRenderItem.RemoveAllListeners();
            visits.OnRenderItem.AddListener((item, tr) => {
                if (item?.Value is GamePersonaVisit visit) {
                     tr.gameObject.GetComponentOrCreate<VisitOneAuditView>().Data = visit;
                }
            });

            GamePersonaVisit[] whatVisits = ApplyCategoryFilter(Deps.Universe.GetOrDefault?.Migration.Visits)?.ToArray() 
                                            ?? Array.Empty<GamePersonaVisit>();
            GamePersonaVisit[] filteredVisits = ApplySubCategoryFilter(whatVisits)?.ToArray() 
                                                ?? Array.Empty<GamePersonaVisit>();

            // For example, 25 visits with limit 12 give 3 pages, and no visits give 0 pages.
            paginator.PageCount = Mathf.CeilToInt((float) filteredVisits.Length / limit);
            paginator.OnPageChanged.SetSingleListener((int d) => {
                RenderPage();
            });

            visits.OnSelected.RemoveAllListeners();
            visits.OnSelected.AddListener((item, tr) => {
                if (item?.Value is GamePersonaVisit visit) {
                    template.WindowView.Hide(false);
                    SelectableHolder.InspectedSelectedObject = visit;
                    // The 2D selection happens only when a PersonaStatView is registered, because
                    // that call is nested inside the stat-view check.
                    if (Dependency.TryGet(out PersonaStatView statView)) {
                        statView.Goto(visit);
                        if (Dependency.TryGet(out InteractiveObject2DSystem interactiveObject2DSystem)) {
                            interactiveObject2DSystem.Select(visit.Result?.MiniView);
                        }
                    }
                }
            });
            if (page >= 0) paginator.CurrentPage = page;
            visits.Items = filteredVisits?
                .Select(visit => new ListViewItem(visit))
                .Skip(paginator.CurrentPage * limit)
                .Take(limit)
                .ToArray();
            if (renderSubCategories) SetSubCategories(whatVisits);
            paginator.Render();
        }
    }
}
