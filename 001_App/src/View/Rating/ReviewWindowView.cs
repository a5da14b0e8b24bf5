/*
 * Fills the review window from the GameRatingReview passed as the window template's context: the
 * reviewer with a race icon, the star rating, the localized comment and the linked effects. Awake
 * renders once and registers a localization version effector, polled in LateUpdate, that
 * re-renders when the language data changes.
 */
using Common.Unity;
using Common.UX;
using UnityEngine;
using Common.Unity.Attributes;
using App.Game;
using TMPro;
using Common.DI;
using Common.View;
using Common.Unity.Views;
using Common.Types;
using App.Game.Rating;
using Common.Ext;

namespace App.View.Rating
{
    public class ReviewWindowView : AbstractComponent
    {
        [Autowired(AutowiredType.Editor)]
        private WindowContentTemplate template;

        private readonly Inject<GameUniverse> universe;

        [Member("Reviewer.Value")]
        private TMP_Text uiReviewer;

        [Member("Rating.Value")]
        private TMP_Text uiRating;

        [Member("Comment.Value")]
        private TMP_Text uiComment;

        [Member("Effect.Value")]
        private TMP_Text uiEffect;

        private ObservableValue<ulong> obsL18N;

        private void Render()
        {
            var review = template.Context as GameRatingReview;
            if (review == null)
            {
                // A context that is not a review leaves every field untouched.
                return;
            }

            if (uiReviewer)
            {
                uiReviewer.text = RichTexts.Icon(review.Race.Icon) + " " + review.Reviewer;
            }
            if (uiRating)
            {
                uiRating.text = RichTexts.Icon("star-sign") + " " + review.Value.ToString();
            }
            if (uiComment)
            {
                uiComment.text = L18N.Expr(review.Comment);
            }
            if (uiEffect)
            {
                // Effects are joined with two spaces, and "---" is shown when there are none.
                uiEffect.text = RichTexts.Links(review.Effects, "  ", emptyString: "---");
            }
        }

        protected override void Awake()
        {
            base.Awake();

            Render();

            obsL18N = L18N.VersionEffector((ulong value) =>
            {
                Render();
            });
        }

        private void LateUpdate()
        {
            obsL18N?.Update();
        }
    }
}
