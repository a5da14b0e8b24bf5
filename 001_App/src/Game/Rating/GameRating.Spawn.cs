using System.Linq;
using App.BehaviourX;
using App.DataTypes.Rating;
using App.DataTypes.Trait;
using Common;
using UnityEngine;

namespace App.Game.Rating
{
    public partial class GameRating
    {
        /// <summary>
        /// Looks the reason up in the story by name; an unknown name spawns nothing.
        /// </summary>
        public GameRatingReview SpawnByReasonAndAdd(GamePersonaVisit visit, string reasonName, bool overwrite = false)
        {
            var reason = Deps.StoryUniverse.GetOrDefault?.GetReviewReason(reasonName);
            if (!reason)
            {
                Debug.LogWarning($"Review reason '{reasonName}' is not found");
                return null;
            }

            return SpawnByReasonAndAdd(visit, reason, overwrite);
        }

        /// <summary>
        /// Callers list the reasons from general to specific; the most specific one the story
        /// knows is used.
        /// </summary>
        public GameRatingReview SpawnByReasonsAndAdd(GamePersonaVisit visit, string[] reasonNames)
        {
            var story = Deps.StoryUniverse.GetOrDefault;
            var reason = reasonNames.Select(name => story?.GetReviewReason(name)).LastOrDefault(it => it);
            return reason ? SpawnByReasonAndAdd(visit, reason) : null;
        }

        /// <summary>
        /// Null when the visitor ignores the reason, has reviewed already (unless overwrite), loses
        /// the draw on the reason's and its spawner's probability, or no rating is set. Rating and
        /// comment come from the reason, else from the spawner that lists it.
        /// </summary>
        private GameRatingReview SpawnByReason(GamePersonaVisit visit, RatingReviewReason reason, bool overwrite)
        {
            if (visit == null || !reason || visit.Nature.IsIgnoreReviewReason(reason)) return null;
            if (!overwrite && GetReviewByReviewUid(visit.Uid) != null) return null;

            var spawner = Deps.StoryUniverse.GetOrDefault?.RatingReviewSpawners?.FirstOrDefault(it => it && it.Reasons != null && it.Reasons.Contains(reason));
            if (!GameRandom.Default.IsTrue(reason.DefaultSpawnProbability * (spawner ? spawner.SpawnProbability : 1f))) return null;

            var ratings = reason.DefaultRating != null && reason.DefaultRating.Length > 0 ? reason.DefaultRating : spawner?.Rating;
            if (ratings == null || ratings.Length == 0) return null;
            var rating = Mathf.Clamp(GameRandom.Default.OneOf(ratings), 1, 5);
            var comment = string.IsNullOrEmpty(reason.DefaultComment) ? GameRandom.Default.OneOfOrDefault(spawner?.Comment) : reason.DefaultComment;

            return new GameRatingReview
            {
                Value = rating,
                Comment = comment,
                ReviewedAt = GameDate.Now,
                Reviewer = visit.FullName,
                ReviewerUid = visit.Uid,
                Race = visit.Race,
                Effects = rating >= 4 ? visit.Nature.GetEffects(PersonaTraitEffectKind.POSITIVE_REVIEW_EFFECT)
                    : rating <= 2 ? visit.Nature.GetEffects(PersonaTraitEffectKind.NEGATIVE_REVIEW_EFFECT)
                    : new GameResources()
            };
        }
    }
}
