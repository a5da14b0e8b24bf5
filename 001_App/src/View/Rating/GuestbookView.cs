/*
 * Lists guestbook reviews in a list view with a paginator and opens a review window when an entry
 * is selected. A page index and a review count observable drive the rendering of both the list and
 * the paginator.
 */
using Common.Unity;
using Common.UX;
using UnityEngine;
using Common.Unity.Attributes;
using App.Game;
using Common.DI;
using Common.View;
using Common.Unity.Views;
using App.Game.Rating;
using Game;

namespace App.View.Rating
{
    public partial class GuestbookView : AbstractComponent
    {
        [SerializeField]
        private int limit = 11;

        [Member("Reviews")]
        private ListView reviews;

        [Member("Paginator")]
        private PaginationView paginator;

        private readonly Inject<GameUniverse> universe;
        private ObservableValue<int> count;

        private int page = 0;

        private void Start()
        {
            count = ObservableValue<int>.Create(0, (int i) =>
            {
                Render();
                RenderPaginator();
            });

            reviews.OnSelected.AddListener(Select);

            Render();
            RenderPaginator();
        }

        private void Select(ListViewItem item, Transform arg1)
        {

            // Null items and entries whose value is not a GameRatingReview are ignored.
            var review = item?.Value as GameRatingReview;
            if (review != null)
            {
                Windows.ShowByTemplate("Review", review);
            }
        }

        private void OnEnable()
        {
        }

        /// <summary>
        /// Stores the page and re-renders the list; the paginator is not redrawn here.
        /// </summary>
        private void Set(int page)
        {
            this.page = page;
            Render();
        }
    }
}
