using System;
using System.Linq;
using Common.Unity.Ext;
using Common.UX;

namespace App.View.Rating
{
    public partial class GuestbookView
    {
        /// <summary>
        /// Watches the number of reviews, so a new review re-renders the list and the paginator.
        /// </summary>
        private void Update()
        {
            if (count != null && universe.Try(out var instance)) count.Watch(instance.Rating.Reviews.Count);
        }

        /// <summary>
        /// The current page of reviews, newest first, limit to a page.
        /// </summary>
        private void Render()
        {
            if (!reviews || !universe.Try(out var instance)) return;

            reviews.Items = instance.Rating.Reviews.Reverse()
                .Skip(page * limit)
                .Take(limit)
                .Select(review => new ListViewItem(review))
                .ToArray();
        }

        /// <summary>
        /// One page button for every limit reviews; choosing a page renders it. A page beyond the
        /// last, left by fewer reviews, falls back to the last.
        /// </summary>
        private void RenderPaginator()
        {
            if (!paginator || !universe.Try(out var instance)) return;

            var pageCount = (instance.Rating.Reviews.Count + limit - 1) / limit;
            paginator.OnPageChanged.SetSingleListener(Set);
            paginator.PageCount = pageCount;
            paginator.CurrentPage = page = Math.Max(0, Math.Min(page, pageCount - 1));
        }
    }
}
