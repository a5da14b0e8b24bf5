/*
 * Draws the current game time as four digit sprites, the hour on the left pair and the minute on
 * the right. Render with a station object does nothing, so digits only appear once Tick runs. Tick
 * reads GameDate.Now again on every call, but only while the object is in its normal state and not
 * moving, so a moving object keeps the last time it showed. Each digit is an index into numbers.
 */
using App.DataTypes.Story.StationObject;
using App.Game;
using static App.Game.GameSpaceStation;
using UnityEngine;

namespace App.View
{
    public class MiniObjectWithDigitalClock : MonoBehaviour, IMiniObjectView, IMiniObjectViewTickable
    {
        [SerializeField]
        private Sprite[] numbers;

        [Space]
        [SerializeField]
        private SpriteRenderer dividerRenderer;

        [SerializeField]
        private SpriteRenderer leftNumberRenderer;

        [SerializeField]
        private SpriteRenderer left2NumberRenderer;

        [SerializeField]
        private SpriteRenderer rightNumberRenderer;

        [SerializeField]
        private SpriteRenderer right2NumberRenderer;

        public void Render(StoryStationObject objectType)
        {
        }

        private void Render()
        {
            var date = GameDate.Now;
            var hour = date.Hour;
            var minute = date.Minute;

            // Each value splits into tens and ones, e.g. 14:07 gives hourL 1, hourR 4, minuteL 0,
            // minuteR 7.
            var hourL = hour / 10;
            var hourR = hour % 10;
            var minuteL = minute / 10;
            var minuteR = minute % 10;

            leftNumberRenderer.sprite = GetSprite(hourL);
            left2NumberRenderer.sprite = GetSprite(hourR);
            rightNumberRenderer.sprite = GetSprite(minuteL);
            right2NumberRenderer.sprite = GetSprite(minuteR);
        }

        public void Tick(StationObjectInfo objectInfo)
        {
            if (objectInfo.HasNormalState && !objectInfo.IsMoving)
            {
                Render();
            }
        }

        /// <summary>
        /// A digit outside the array returns null, which blanks that renderer instead of throwing;
        /// e.g. with only six sprites, a 7 shows as an empty slot.
        /// </summary>
        private Sprite GetSprite(int number)
        {
            if ((number >= numbers.Length) || (number < 0))
            {
                return null;
            }
            return numbers[number];
        }
    }
}
