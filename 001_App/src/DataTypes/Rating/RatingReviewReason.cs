/*
 * Editor-created asset describing one reason a rating review can appear: a title, a description,
 * default ratings and comment, and a spawn probability that defaults to 1. Each property reads and
 * writes its backing field directly. The one exception is Title, whose getter returns the
 * localized text for the stored key while its setter stores the raw value.
 */
using Common.Types;
using UnityEngine;

namespace App.DataTypes.Rating {
    /// <summary>
    /// The reason of spawning review
    /// </summary>
    [CreateAssetMenu(fileName = "Review Reason", menuName = "Rating/Review Reason")]
    public class RatingReviewReason : ScriptableObject {
        [Space, SerializeField] float defaultSpawnProbability = 1.0f;
        [SerializeField] public string title;
        [SerializeField] public string description;
        [SerializeField] public int[] defaultRating;
        [SerializeField] public string defaultComment;

        public string Title {
            get => L18N.T(title);
            set => title = value;
        }

        public string Description {
            get => description;
            set => description = value;
        }

        public float DefaultSpawnProbability {
            get => defaultSpawnProbability;
            set => defaultSpawnProbability = value;
        }
        
        public int[] DefaultRating {
            get => defaultRating;
            set => defaultRating = value;
        }
        
        public string DefaultComment {
            get => defaultComment;
            set => defaultComment = value;
        }
    }
}
