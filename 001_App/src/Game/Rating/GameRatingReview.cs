/*
 * Delegate shape for a callback that receives one new GameRatingReview.
 */
using App.Game.Trigger;
using DataTypes;
using Newtonsoft.Json;
using UnityEngine.Events;

namespace App.Game.Rating
{
    public delegate void OnNewReview(GameRatingReview rewiew);

}
