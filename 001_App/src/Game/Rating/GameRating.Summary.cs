using System.Linq;
using Common.UX;
using UnityEngine;

namespace App.Game.Rating
{
    public partial class GameRating
    {
        /// <summary>
        /// The average rating to one decimal, 0 without reviews.
        /// </summary>
        public float Value => Mathf.Round(Get() * 10f) / 10f;

        /// <summary>
        /// Reviews are clamped to 1..MaxValue stars.
        /// </summary>
        public int MaxValue => 5;

        /// <summary>
        /// The overall rating with the review count, then one line per race that has reviews.
        /// </summary>
        public string ToRichText()
        {
            var builder = new RichTextBuilder()
                .AppendIcon("star-sign").Append(" ")
                .AppendBolded(GetAsString()).Append($" / {MaxValue} ({reviews.Count})");
            foreach (var race in reviews.Select(review => review.Race).Where(race => race).Distinct())
            {
                builder.AppendLine().Append(RichTexts.Link(race)).Append(": ").AppendBolded(GetByRaceAsString(race));
            }

            return builder.ToString();
        }
    }
}
