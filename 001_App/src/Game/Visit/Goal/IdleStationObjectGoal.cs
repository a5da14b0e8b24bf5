/*
 * Idle goal that keeps a persona at objects it owns. Need is ONE for an owned object that is in
 * normal state or in NEW_DESTROY state, and NONE otherwise. The same rule is reused when choosing
 * where to sleep. The goal charges no fee and is marked manual.
 */
using App.Game.Violation;
using Common.DI;
using Common.Unity;
using App.DataTypes.Story;
using App.Game.Visit.Support;
using UnityEngine;

namespace App.Game.Visit.Goal
{
    [CreateAssetMenu(menuName = "Persona/Goals/Idle", fileName = "IDLE")]
    public class IdleStationObjectGoal : AbstractStationGoal
    {
        public override bool NoFee => true;

        public override bool Manually => true;

        /// <summary>
        /// A decision may change only while the current target is an object owned by this visit. A
        /// target without an object blocks the change.
        /// </summary>
        public override bool CanChangeDecision(GamePersonaVisit visit, GamePersonaTarget currentTarget)
        {
            if (currentTarget?.Object == null)
            {
                return false;
            }

            return currentTarget.Object.IsOwner(visit);
        }

        public override GoalNeed DeterminateNeed(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo, int step, int distance)
        {
            if (objectInfo.IsOwner(visit))
            {
                if (objectInfo.HasNormalState || objectInfo.State == GameSpaceStation.StationObjectInfoState.NEW_DESTROY)
                {
                    return GoalNeed.ONE;
                }
            }
            return GoalNeed.NONE;
        }

        public override GoalNeed DeterminateNeedForSleep(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo, int step, int distance)
        {
            return this.DeterminateNeed(visit, objectInfo, step, distance);
        }

        private readonly Inject<GameSpaceStation> spaceStation;
    }
}
