/*
 * Editor-created asset setting how rating reviews spawn: a probability that defaults to 1,
 * candidate comments and ratings, and the RatingReviewReason assets it refers to. Its properties
 * expose the serialized fields through plain get and set. RatingReviewSpawningKind lists the
 * spawning variants NONE, CUSTOM and AUTO.
 */
using UnityEngine;

namespace App.DataTypes.Rating {
    /// <summary>
    /// Spec for spawning rating reviews
    /// </summary>
    [CreateAssetMenu(fileName = "Review Spawner", menuName = "Rating/Review Spawner")]
    public class RatingReviewSpawnerSpec : ScriptableObject {
        [Space, SerializeField] float spawnProbability = 1.0f;
        [SerializeField] string[] comment;
        [SerializeField] int[] rating;
        [Space, SerializeField] RatingReviewReason[] reasons;

        public float SpawnProbability {
            get => spawnProbability;
            set => spawnProbability = value;
        }
        
        public string[] Comment {
            get => comment;
            set => comment = value;
        }
        
        public int[] Rating {
            get => rating;
            set => rating = value;
        }
        
        public RatingReviewReason[] Reasons {
            get => reasons;
            set => reasons = value;
        }
    }
    
    /// <summary>
    /// Variants of the rating review spawning
    /// </summary>
    public enum RatingReviewSpawningKind { NONE, CUSTOM, AUTO }
}
