/*
 * Fills one guestbook list row from a rating review: the reviewer with a race icon, the localized
 * comment, the review date and the rating value. The list supplies the review through
 * SetListViewItem, and Start writes the texts once.
 */
using Common.UX;
using UnityEngine;
using Common.Unity.Attributes;
using TMPro;
using App.Game.Rating;
using Common.Types;

namespace App.View.Rating
{
    [UseInjectionOnlyInEditor]
    public class ReviewItemView : MonoBehaviour, IListViewItemView
    {
        [SerializeField, Member("Reviewer")]
        private TMP_Text uiReviewer;

        [SerializeField, Member("Comment")]
        private TMP_Text uiComment;

        [SerializeField, Member("ReviewedAt")]
        private TMP_Text uiReviewedAt;

        [SerializeField, Member("Rating")]
        private TMP_Text uiRating;

        private GameRatingReview review;

        public void SetListViewItem(ListView ctx, ListViewItem item, bool selected)
        {
            // Must run before Start, since the texts are written only there; a value that is not a
            // review leaves the row unfilled.
            review = item?.Value as GameRatingReview;
        }

        private void Start()
        {
            if (review != null)
            {
                if(uiReviewer)
                {
                    uiReviewer.text = RichTexts.Icon(review.Race.Icon) + " " + review.Reviewer;
                }
                if (uiComment)
                {
                    uiComment.text = L18N.Expr(review.Comment);
                }
                if (uiReviewedAt)
                {
                    // The date is shown as year, month and day joined by dashes.
                    uiReviewedAt.text = review.ReviewedAt.ToString("yyyy-MM-dd");
                }
                if (uiRating)
                {
                    // The rating appears as a bare number, without the star icon the review window
                    // adds.
                    uiRating.text = review.Value.ToString();
                }
            }
        }
    }
}
