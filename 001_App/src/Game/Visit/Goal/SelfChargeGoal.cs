/*
 * Lets a seated visitor recharge chargeResource once that resource's fill factor drops to
 * factorToCharge or below. The session has no time limit. StartSession refuses to begin when the
 * resource is missing or already above 98%. Each tick adds a random increment until the fill
 * passes 98%, at which point TickOnSession ends the session.
 */
using App.DataTypes.Story;
using Common;
using UnityEngine;
using App.Game.Visit.Support;

namespace App.Game.Visit.Goal
{

    [CreateAssetMenu(fileName = "SELF_CHARGE", menuName = "Persona/Goals/SelfCharge")]
    public class SelfChargeGoal : AbstractStationGoal
    {

        [SerializeField] private float factorToCharge = 0.25f;
        /// <summary>
        /// Picked uniformly by index, so duplicates act as weights: 1 comes up with chance 2/6, 2
        /// with 3/6 and 3 with 1/6.
        /// </summary>
        [SerializeField] private int[] incValueOptions = {1, 1, 2, 2, 2, 3};
        [SerializeField] private StoryResource chargeResource;

        public override int Weight => 32767;

        protected override App.DataTypes.Story.StationObject.StoryStationObject.InteractKindVariant? InteractKindVariant => 
            App.DataTypes.Story.StationObject.StoryStationObject.InteractKindVariant.SEAT;
        
        public override bool IsAvailableNowFor(GamePersonaVisit visit)
        {
            // A visitor without chargeResource never picks this goal.
            if (visit.Resources.TryGet(chargeResource, out var resource))
            {
                if (visit.Resources.GetValueFactor(resource) <= factorToCharge)
                {
                    return true;
                }
            }
            return false;
        }


        public override GamePersonaTarget DeterminateTarget(GamePersonaVisit visit)
        {
            return new GamePersonaTarget(visit.StationBlock, GoalNeed.ONE, this);
        }

        public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo)
        {
            return int.MaxValue;
        }

        protected override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo)
        {
            if (visit.Resources.TryGet(chargeResource, out var resource))
            {
                if(visit.Resources.GetValueFactor(resource) > 0.98f)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return base.StartSession(visit, blockInfo);
        }
        
        public override void TickOnSession(GamePersonaVisit visit)
        {
            base.TickOnSession(visit);
            
            if (visit.Resources.TryGet(chargeResource, out var resource))
            {
                if(visit.Resources.GetValueFactor(resource) > 0.98f)
                {
                    visit.EndSession();
                    return;
                }
            
                int incValue = GameRandom.Default.OneOf(incValueOptions);
                // The raw pick passes through GetIncChange with the visitor's resources, and that
                // adjusted value is both shown and added.
                incValue = resource.GetIncChange(incValue, visit.Resources);
                // Only about one tick in ten shows a thought bubble with the increment, with 5
                // passed as its duration.
                if (GameRandom.Default.IsTrue(0.1f))
                {
                    visit.Think(new GamePersonaVisitThink(resource.Type.ViewUiIcon, "+" +incValue, 5));
                }
                visit.Resources.Inc(chargeResource, incValue);
            }
        }
    }
}
