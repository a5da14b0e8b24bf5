/*
 * Drives a page selector made of a ListView of page buttons and Next/Previous buttons, with
 * zero-based page indices that are shown one-based. Setting PageCount or CurrentPage updates the
 * list directly. Next, Previous and clicks on a page raise OnPageChanged and then re-run Render
 * through a short coroutine delay. Render rebuilds a windowed list: page 1, an optional "..." gap,
 * up to maxVisiblePages pages around the current one, another gap, and the last page. Each render
 * clears the list's OnSelected listeners before adding its own, so one handler is active at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Ext;
using Common.Unity.Attributes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Utils = Common.Ext.Utils;

namespace Common.UX
{
    public class PaginationView : Unity.AbstractComponent
    {
        public UnityEvent<int> OnPageChanged => onPageChanged;
        public int PageCount
        {
            get => pageCount;
            set
            {
                // The setter calls Initialize before it touches pages, since it can be reached
                // before Start runs.
                Initialize();
                this.pageCount = value;
                pages.Items = Array.Empty<ListViewItem>();
                // Lists every page; the Render call just after replaces this with the windowed
                // list when there are two or more pages.
                pages.Items = Enumerable.Range(0, pageCount).Select(i => new ListViewItem((i + 1).ToString()) { Value = i }).ToArray();
                Render();
            }
        }

        public int CurrentPage
        {
            get => currentPage;
            set
            {
                Initialize();
                currentPage = value;

                // Pages outside the current window have no list item with that Value.
                pages.SelectByValue(value, false);
                RenderNextPrev();
            }
        }

        [SerializeField]
        private int pageCount;
        [SerializeField]
        private int currentPage;
        
        [Member("Pages", Required = true)]
        private ListView pages;
        [Member("Next")]
        private Button nextButton;
        [Member("Previous")]
        private Button previousButton;
        /// <summary>
        /// Number of pages in the middle window, not counting page 1, the last page or the gaps.
        /// </summary>
        [SerializeField]
        private int maxVisiblePages = 8;
        [SerializeField]
        private UnityEvent<int> onPageChanged = new UnityEvent<int>();

        /// <summary>
        /// The first render uses the serialized pageCount and currentPage.
        /// </summary>
        void Start()
        {
            Render();
        }

        [OnAction("Next")]
        public void Next()
        {
            // CurrentPage is zero-based, so the last valid page is PageCount - 1.
            if (CurrentPage < PageCount - 1)
            {
                CurrentPage++;
                OnPageChanged?.Invoke(CurrentPage);
                RenderNextPrev();
                // Render is run after a short delay instead of at once, and it recentres the
                // window on the new page.
                StartCoroutine(Utils.SetTimeout(Render, 0.01f));
            }
        }

        [OnAction("Previous")]
        public void Previous()
        {
            if (CurrentPage > 0)
            {
                CurrentPage--;
                OnPageChanged?.Invoke(CurrentPage);
                RenderNextPrev();
                StartCoroutine(Utils.SetTimeout(Render, 0.01f));
            }
        }

        private void RenderNextPrev()
        {
            nextButton.interactable = CurrentPage < PageCount - 1;
            previousButton.interactable = CurrentPage > 0;
        }

        /// <summary>
        /// Lists every page with no gaps; unlike Render, its click handler does not re-render
        /// afterwards.
        /// </summary>
        public void Render2()
        {
            if (pageCount <= 1)
            {
                pages.Items = Array.Empty<ListViewItem>();
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);

                // Clearing first stops repeated renders from stacking handlers on the same list.
                pages.OnSelected.RemoveAllListeners();
                pages.Items = Array.Empty<ListViewItem>();
                pages.Items = Enumerable.Range(0, pageCount).Select(i => new ListViewItem((i + 1).ToString()) { Value = i }).ToArray();
                
                pages.SelectByValue(CurrentPage, false);
                pages.OnSelected.AddListener((item, tr) =>
                {
                    if (item.Value is int i)
                    {
                        CurrentPage = i;
                        OnPageChanged?.Invoke(i);
                    }
                });
            }
            
            RenderNextPrev();
        }
        
        public void Render()
        {
            // With zero or one page the whole view hides itself; RenderNextPrev below still runs
            // and disables both buttons.
            if (pageCount <= 1)
            {
                pages.Items = Array.Empty<ListViewItem>();
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
                
                pages.OnSelected.RemoveAllListeners();
                
                var visibleItems = new List<ListViewItem>();

                int maxHalf = maxVisiblePages / 2;
                // startPage is at least 1 because page 0 is always added on its own as "1".
                // Example with pageCount 20, maxVisiblePages 8 and CurrentPage 10: maxHalf 4,
                // startPage 6, endPage min(13, 19) = 13.
                int startPage = Math.Max(CurrentPage - maxHalf, 1);
                int endPage = Math.Min(startPage + maxVisiblePages - 1, pageCount - 1);

                // When the window reaches the last page it is shifted left to stay full. With
                // CurrentPage 18: startPage 14, endPage 19, so startPage becomes max(20 - 8, 1) =
                // 12 and pages 13–20 are shown after "1 ...".
                if (endPage >= pageCount - 1)
                {
                    startPage = Math.Max(pageCount - maxVisiblePages, 1);
                }
                
                // Continuing the CurrentPage 10 example, the list reads "1 ... 7 8 9 10 11 12 13
                // 14 ... 20".
                visibleItems.Add(new ListViewItem("1") { Value = 0 });
                
                if (startPage > 1)
                {
                    visibleItems.Add(new ListViewItem("...") { Value = null });
                }
                
                for (int i = startPage; i <= endPage; i++)
                {
                    visibleItems.Add(new ListViewItem((i + 1).ToString()) { Value = i });
                }
                
                // A trailing gap is added only when at least one page lies between endPage and the
                // last page.
                if (endPage < pageCount - 2)
                {
                    visibleItems.Add(new ListViewItem("...") { Value = null });
                }
                
                // The last page is added separately unless the window already ends on it.
                if (endPage < pageCount - 1)
                {
                    visibleItems.Add(new ListViewItem(pageCount.ToString()) { Value = pageCount - 1 });
                }
                
                pages.Items = visibleItems.ToArray();
                pages.SelectByValue(CurrentPage, false);
                
                pages.OnSelected.AddListener((item, tr) =>
                {
                    if (item.Value is int i)
                    {
                        CurrentPage = i;
                        OnPageChanged?.Invoke(i);
                        StartCoroutine(Utils.SetTimeout(Render, 0.01f));
                    }
                    else if(item.Value == null)
                    {
                        // A gap item has a null Value, so clicking it keeps the current page,
                        // raises OnPageChanged with the unchanged index and re-renders so the
                        // selection moves back to that page.
                        CurrentPage = currentPage;
                        OnPageChanged?.Invoke(currentPage);
                        StartCoroutine(Utils.SetTimeout(Render, 0.01f));
                    }
                });
            }
            
            RenderNextPrev();
        }
    }
}
