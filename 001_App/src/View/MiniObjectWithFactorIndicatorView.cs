/*
 * Shows one of a series of indicator sprites, chosen by the value factor of one configured
 * resource on the station object. Tick and Refresh take the same path. Render clears the sprite,
 * so nothing shows until the first update.
 */
using Common.Types;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using static App.Game.GameSpaceStation;
using UnityEngine;

namespace App.View
{
    public class MiniObjectWithFactorIndicatorView : MonoBehaviour, IMiniObjectView,
        IMiniObjectViewTickable, IMiniObjectViewRefreshable
    {
        [SerializeField]
        private StoryResource resource;

        [SerializeField]
        private Sprite[] indicatorSprites;

        [Space]
        [SerializeField]
        private SpriteRenderer indicator;

        public void Render(StoryStationObject objectType)
        {
            indicator.sprite = null;
        }

        public void Tick(StationObjectInfo objectInfo)
        {
            if (indicatorSprites.Length == 0)
            {
                return;
            }

            var factor = objectInfo.Resources.GetValueFactor(resource);
            // The factor is spread over the sprite indices and rounded. With five sprites and a
            // factor of 0.6, the index is round(4 × 0.6) = round(2.4) = 2. Mathf.Round rounds
            // halves to even, so 2.5 gives 2.
            var index = (int) Mathf.Round((indicatorSprites.Length - 1) * factor);
            // A negative index or a broken object hides the indicator by assigning null.
            var sprite = ((index < 0) || objectInfo.IsBroken) ? null : indicatorSprites[index];

            if (sprite != indicator.sprite)
            {
                indicator.sprite = sprite;
            }
        }

        public void Refresh(StationObjectInfo objectInfo)
        {
            Tick(objectInfo);
        }
    }
}
