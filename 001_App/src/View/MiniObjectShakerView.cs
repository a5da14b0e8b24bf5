/*
 * Shakes a visitor's mini view while it interacts with this station object. StartSession stops any
 * tweens under an id built from the visit and object uids. It then starts an endlessly looping
 * shake when the visit's current goal is an InteractStationObjectGoal. EndSession stops tweens
 * under the same id, and SetTimeScale retimes the tweens of every session visit.
 */
using Common.Ext;
using App.DataTypes.Story.StationObject;
using App.Game;
using static App.Game.GameSpaceStation;
using App.Game.Visit;
using App.Game.Visit.Goal;
using DG.Tweening;
using UnityEngine;

namespace App.View
{
    public class MiniObjectShakerView: MonoBehaviour, IMiniObjectView, IMiniObjectViewStartSession, IMiniObjectViewEndSession, IMiniObjectViewTimeScaled
    {
        [SerializeField] private float duration = 0.2f;
        [SerializeField] private Vector3 strength = new Vector3(0.15f, 0.15f);
        [SerializeField] private int vibrato = 1;
        [SerializeField] private float randomness = 180;
        [SerializeField] private Ease ease = Ease.Linear;
        [SerializeField] private bool fadeOut = false;
        
        public void Render(StoryStationObject objectType)
        { 
        }
        
        public void StartSession(StationObjectInfo objectInfo, GamePersonaVisit visit)
        {
            if (visit?.Result?.MiniView == null)
            {
                return;
            }
            
            // Stopping earlier tweens under this id first keeps repeated starts from stacking
            // shakes on the same transform.
            DOTween.TweensById($"shaker-{visit.Uid}{objectInfo.Uid}")?.ForEach(tween =>
            {
                tween?.Complete();
                tween?.Kill();
            });
            
            if (visit.CurrentTarget?.Goal is InteractStationObjectGoal)
            {
                // The shake moves the visitor's mini view, not this object. Its time scale starts
                // from the universe's value when one is available, otherwise 1.
                visit.Result.MiniView.Transform.DOShakePosition(duration, strength, vibrato, randomness, false, fadeOut)
                    .SetId($"shaker-{visit.Uid}{objectInfo.Uid}")
                    .SetEase(ease)
                    .SetLoops(-1, LoopType.Yoyo)
                    .timeScale = Deps.Universe.GetOrDefault?.TimeScale ?? 1;
            }
        }

        public void EndSession(StationObjectInfo objectInfo, GamePersonaVisit visit)
        {
            if (objectInfo == null)
            {
                return;
            }
            
            if (visit == null)
            {
                return;
            }
            
            // The id joins the visit uid and the object uid with no separator, matching
            // StartSession and SetTimeScale.
            DOTween.TweensById($"shaker-{visit.Uid}{objectInfo.Uid}")?.ForEach(tween =>
            {
                tween?.Complete();
                tween?.Kill();
            });
        }

        public void SetTimeScale(float timeScale, StationObjectInfo objectInfo)
        {
            objectInfo?.SessionVisits?.ForEach(visit =>
            {
                DOTween.TweensById($"shaker-{visit.Uid}{objectInfo.Uid}")?.ForEach(tween =>
                {
                    if (tween != null) tween.timeScale = timeScale;
                });
            });
        }
    }
}
