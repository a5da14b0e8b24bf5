/*
 * Serializable review: uid, an int value, comment and date, the reviewer's name, uid and race, and
 * the GameResources it carries as effects.
 */
using System;
using App.BehaviourX;
using App.DataTypes;
using App.Game;

namespace App.DB.Data {

    [Serializable]
    public class GameRatingReviewData {
        public string Uid;
        public int Value;
        public string Comment;
        public GameDate ReviewedAt;
        public string Reviewer;
        public string ReviewerUid;
        public AlienRace Race;
        public GameResources Effects;
    }
}
