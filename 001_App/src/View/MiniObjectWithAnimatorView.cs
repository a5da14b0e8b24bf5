/*
 * Switches a mini object between an idle and a processing sprite animation by activating one
 * animator's game object and hiding the other. Render resets the object to idle. Refresh shows
 * processing only while the object is in use. SetTimeScale keeps both animators at the same speed.
 * Either animator may be left unassigned, and each method checks for null before touching it, so
 * an object with only one animation still works.
 */
using App.DataTypes.Story.StationObject;
using static App.Game.GameSpaceStation;
using Common.GFX;
using UnityEngine;
using UnityEngine.Serialization;

namespace App.View
{
    public class MiniObjectWithAnimatorView : MonoBehaviour, IMiniObjectView, IMiniObjectViewRefreshable,
        IMiniObjectViewTimeScaled
    {
        [SerializeField]
        private ProcedureSpriteAnimator idleAnimator;

        [SerializeField]
        private ProcedureSpriteAnimator processingAnimator;

        public void Render(StoryStationObject objectType)
        {
            if (idleAnimator != null)
            {
                idleAnimator.gameObject.SetActive(true);
            }

            if (processingAnimator != null)
            {
                processingAnimator.gameObject.SetActive(false);
            }
        }

        public void Refresh(StationObjectInfo objectInfo)
        {
            // When the object is in use but has no processing animator, control falls to the idle
            // branch, so idle stays visible rather than the object showing nothing.
            if (objectInfo.IsUsing && (processingAnimator != null))
            {
                if (idleAnimator != null)
                {
                    idleAnimator.gameObject.SetActive(false);
                }
                processingAnimator.gameObject.SetActive(true);
            }
            else if (idleAnimator != null)
            {
                if (processingAnimator != null)
                {
                    processingAnimator.gameObject.SetActive(false);
                }
                idleAnimator.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// objectInfo is not read here, and the hidden animator gets the scale too, so whichever
        /// one Refresh switches on next already runs at the current speed.
        /// </summary>
        public void SetTimeScale(float timeScale, StationObjectInfo objectInfo)
        {
            if (idleAnimator != null)
            {
                idleAnimator.TimeScale = timeScale;
            }
            
            if (processingAnimator != null)
            {
                processingAnimator.TimeScale = timeScale;
            }
        }
    }
}
