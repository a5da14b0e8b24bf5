/*
 * Keeps the station's guest reviews and derives its star rating from them. Reviews arrive either
 * from a visit with a raw score, which is clamped to 1..5 and given trait effects by score, or as
 * ready-made review objects. Each add updates two lookup maps, invalidates the cached averages,
 * pays any effects to the protagonist and, unless loading, raises the static OnNewReview event.
 * Averages count each reviewer once, by that reviewer's latest review, and stay cached until the
 * next add. Reviews round-trip through GameRatingData via ToData and the data constructors.
 */
using System.Collections.Generic;
using System.Linq;
using App.DataTypes;
using App.DataTypes.Rating;
using App.BehaviourX;
using App.DataTypes.Trait;
using App.DB.Support;
using Common.DI;
using Common.UX;
using UnityEngine;
using UnityEngine.UI;
using App.DB.Data;

namespace App.Game.Rating
{

    public partial class GameRating : ILoadableData<GameRatingData>
    {
        
        /// <summary>
        /// Static, so it outlives any single rating instance. ReloadDomain clears it at subsystem
        /// registration, so subscribers from a previous play session do not linger when the domain
        /// is not reloaded.
        /// </summary>
        public static OnNewReview OnNewReview;
        
        private readonly Inject<GameUniverse> universe;

        private readonly List<GameRatingReview> reviews = new List<GameRatingReview>();
        /// <summary>
        /// Keyed by ReviewerUid and overwritten on each add, so it holds each reviewer's latest
        /// review. The cache below is keyed by the review's own Uid.
        /// </summary>
        private readonly IDictionary<string, GameRatingReview> cacheByReviewerUid = new Dictionary<string, GameRatingReview>();
        private readonly IDictionary<string, GameRatingReview> cache = new Dictionary<string, GameRatingReview>();
        /// <summary>
        /// Null means stale. Get sets it and every AddReview clears it.
        /// </summary>
        private float? cachedRating;
        /// <summary>
        /// Per-race averages. AddReview removes only the entry for the new review's race.
        /// </summary>
        private readonly IDictionary<AlienRace, float> cachedRatingByRace = new Dictionary<AlienRace, float>();

        public IReadOnlyList<GameRatingReview> Reviews => reviews;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ReloadDomain()
        {
            OnNewReview = null;
        }

        /// <summary>
        /// Falls back to an empty list when the universe dependency is absent. Otherwise it keeps
        /// the reviews whose ReviewedAt falls on the same date as Now.
        /// </summary>
        public IEnumerable<GameRatingReview> TodayReviews =>
            universe ? Reviews.Where(x => x.ReviewedAt.EqualsByDate(universe.Value.Now)) : new List<GameRatingReview>();

        public GameRating()
        {
        }

        /// <summary>
        /// Rebuilds the reviews and caches from saved data with notify off, so loading raises no
        /// OnNewReview. A null Reviews array gives an empty rating.
        /// </summary>
        public GameRating(GameRatingData data)
        {
            if (data.Reviews != null)
            {
                foreach (var r in data.Reviews)
                {
                    var review = new GameRatingReview(r);
                    AddReview(review, false);
                }
            }
        }

        public GameRatingReview GetReviewByReviewUid(string uid)
        {
            return cacheByReviewerUid.TryGetValue(uid, out var review) ? review : null;
        }

        public GameRatingReview GetByUid(string uid)
        {
            return cache.TryGetValue(uid, out var review) ? review : null;
        }

        public GameRatingReview SpawnByReasonAndAdd(GamePersonaVisit visit, RatingReviewReason reason, bool overwrite = false)
        {
            var review = SpawnByReason(visit, reason, overwrite);

            // A null review from SpawnByReason means nothing is shown or added. Scores of 4 and up
            // get the like icon and lower scores get the dislike icon.
            if (review != null)
            {
                visit.Think(new GamePersonaVisitThink(null,
                    RichTexts.Icon("star-sign") + " "
                    + review.Value.ToString() + " .. "
                    + (review.Value >= 4 ? RichTexts.ICON_LIKE : RichTexts.ICON_DISLIKE)
                ));
                
                AddReview(review);
            }

            return review;
        }
        
        public void AddReview(GamePersonaVisit visit, int rating, string comment)
        {
            // Clamps the score into 1..5; for example, 0 becomes 1 and 7 becomes 5.
            if (rating < 1)
            {
                rating = 1;
            }
            
            if (rating > 5)
            {
                rating = 5;
            }

            var effects = new GameResources();
            
            // A score of 4–5 earns positive trait effects and 1–2 earns negative ones. A 3 keeps
            // the empty GameResources and so pays nothing, though its thought still shows the
            // dislike icon.
            if (rating >= 4)
            {
                effects = visit.Nature.GetEffects(PersonaTraitEffectKind.POSITIVE_REVIEW_EFFECT);
            }
            else if (rating <= 2)
            {
                effects = visit.Nature.GetEffects(PersonaTraitEffectKind.NEGATIVE_REVIEW_EFFECT);
            }
            
            visit.Think(new GamePersonaVisitThink(null,
                RichTexts.Icon("star-sign") + " "
                + rating.ToString() + " .. "
                + (rating >= 4 ? RichTexts.ICON_LIKE : RichTexts.ICON_DISLIKE)
            ));

            AddReview(new GameRatingReview
            {
                ReviewedAt = GameDate.Now,
                Reviewer = visit.FullName,
                ReviewerUid = visit.Uid,
                Comment = comment,
                Effects = effects,
                Value = rating,
                Race = visit.Race
            });
        }

        public void AddReview(GameRatingReview review, bool notify = true)
        {
            reviews.Add(review);

            if (review.ReviewerUid != null)
            {
                cacheByReviewerUid[review.ReviewerUid] = review;
            }
            
            cache[review.Uid] = review;
            cachedRatingByRace.Remove(review.Race);
            cachedRating = null;

            // Non-empty effects are earned by the protagonist whenever one exists; the notify flag
            // does not affect this.
            if (review.Effects != null && review.Effects.IsNotEmpty())
            {
                Deps.Protagonist.OnExists(instance =>
                {
                    instance.Earn(review.Effects);
                });
            }

            if (notify)
            {
                OnNewReview?.Invoke(review);
            }
        }

        public string GetAsString()
        {
            // Shows "?" when there are no reviews instead of the 0 that Get returns, and two
            // decimals otherwise, e.g. 4.5 as "4.50", formatted with the current culture.
            return HasRating() ? $"{Get():0.00}" : "?";
        }

        public float Get()
        {
            if (cachedRating != null)
            {
                return cachedRating.Value;
            }
            
            // The empty case returns 0 without caching it.
            if (reviews.Count == 0)
            {
                return 0;
            }

            // Groups by ReviewerUid and keeps each group's last review in list order, so each
            // reviewer counts once, and all reviews with a null uid share one group. For example,
            // A:2, A:4, B:5 gives A→4 and B→5, an average of 4.5, which is stored in cachedRating.
            return (float) (cachedRating = reviews
                .GroupBy(review => review.ReviewerUid)
                .Select(review => review.LastOrDefault())
                .Where(review => review != null)
                .Select(review => (float) review.Value)
                .Average())!;
        }

        public string GetByRaceAsString(AlienRace race)
        {
            return HasRatingByRace(race) ? $"{GetByRace(race):0.00}" : "?";
        }
        
        public float GetByRace(AlienRace race)
        {
            if (cachedRatingByRace.TryGetValue(race, out var raceRating))
            {
                return raceRating;
            }
            
            // Applies the same per-reviewer rule as Get, limited to one race. Average throws on an
            // empty sequence, so call this only when HasRatingByRace is true, as GetByRaceAsString
            // does.
            var averageRating = reviews
                .Where(it => it.Race == race)
                .GroupBy(review => review.ReviewerUid)
                .Select(review => review.LastOrDefault())
                .Where(review => review != null)
                .Select(it => (float) it.Value)
                .Average();

            cachedRatingByRace[race] = averageRating;
            
            return averageRating;
        }

        public bool HasRating()
        {
            return reviews.Count > 0;
        }
        
        public bool HasRatingByRace(AlienRace race)
        {
            return reviews.Count(it => it.Race == race) > 0;
        }

        public GameRatingData ToData()
        {
            return new GameRatingData
            {
                Reviews = reviews.Select(review => review.ToData()).ToArray()
            };
        }

    }

    public class GameRatingReview : ILoadableData<GameRatingReviewData>
    {

        public string Uid { get; set; }
        public int Value { get; set; } = 5;
        public string Comment { get; set; }
        public GameDate ReviewedAt { get; set; }
        public string Reviewer { get; set; }
        public string ReviewerUid { get; set; }
        public AlienRace Race { get; set; }
        public GameResources Effects { get; set; } = new GameResources();

        public GameRatingReview()
        {
            // Each new review gets a fresh GUID Uid, while the data constructor keeps the saved
            // Uid.
            Uid = System.Guid.NewGuid().ToString();
        }

        public GameRatingReview(GameRatingReviewData data)
        {
            Uid = data.Uid;
            Value = data.Value;
            Comment = data.Comment;
            ReviewedAt = data.ReviewedAt;
            Reviewer = data.Reviewer;
            ReviewerUid = data.ReviewerUid;
            Race = data.Race;
            Effects = data.Effects;
        }

        public GameRatingReviewData ToData()
        {
            return new GameRatingReviewData
            {
                Uid = Uid,
                Value = Value,
                Comment = Comment,
                ReviewedAt = ReviewedAt,
                Reviewer = Reviewer,
                ReviewerUid = ReviewerUid,
                Race = Race,
                Effects = Effects
            };
        }

    }

}
