/*
 * Work goal in which a persona at a burning object lowers its flame resource on each session tick
 * until it reaches its minimum or the object is destroyed; the flame is then set to 0 when the
 * session ends. StartVisit in the flame controller gives this goal to firefighter races.
 */
using App.BehaviourX;
using App.DataTypes.Story.StationObject;
using App.Game.Visit.Goal;
using Common;
using Common.Types;
using UnityEngine;

namespace App.Game.Flame.Visit.Goal
{
    [CreateAssetMenu(fileName = "PUT_OF_FIRE", menuName = "Persona/Goals/PutOfFire")]
    public class PutOfFireStationGoal : AbstractStationObjectWorkGoal
    {
        public override int NoiseValue => 20;
        public override int Weight => base.Weight + 1000;
        public override bool Manually => true;

        [SerializeField]
        private App.DataTypes.Story.StoryResource flameResource;

        [SerializeField]
        private App.DataTypes.Story.StoryResource flamePowerResource;

        protected override StoryStationObject.InteractKindVariant? InteractKindVariant => StoryStationObject.InteractKindVariant.INTERACT;

        public override bool IsRelevant(GamePersonaVisit visit)
        {
            // Stays relevant while the target object is not destroyed; a target with no object
            // also counts as relevant.
            return visit.CurrentTarget.Object?.State != GameSpaceStation.StationObjectInfoState.DESTROYED;
        }

        public override void TickOnSession(GamePersonaVisit visit)
        {
            base.TickOnSession(visit);
            // The visit's own flame power is added unchanged, so only a negative value lowers the
            // fire; without that resource the flame drops by 50, for example from 120 to 70.
            var flamePowerValue = -50;
            if (visit.Resources.TryGet(flamePowerResource, out var flamePower))
            {
                flamePowerValue = flamePower.Value;
            }

            var finishSessionTime = visit.Session.Object.Resources.Inc(flameResource, flamePowerValue).IsMinValue;
            // The session ends once the flame reaches its minimum or the object is destroyed.
            if (finishSessionTime || visit.Session?.Object?.State == GameSpaceStation.StationObjectInfoState.DESTROYED)
            {
                visit.EndSession(false, true);
            }
        }

        public override void EndSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo sessionObjectInfo)
        {
            if (sessionObjectInfo.Resources.TryGet(flameResource, out var fireSizeResource))
            {
                // Any remaining flame is zeroed, whether or not the fire was fully put out.
                fireSizeResource.Set(0);
            }
            base.EndSession(visit, sessionObjectInfo);
        }

        public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo)
        {
            // Long session limit of 999; TickOnSession ends the session sooner if the fire goes
            // out first.
            return 999;
        }
    }
}
