/*
 * Serializable rating, held as an array of reviews.
 */
using System;

namespace App.DB.Data {

    [Serializable]
    public class GameRatingData {
        public GameRatingReviewData[] Reviews;
    }
}
