/*
 * Sends a persona that is wanted in the FOUND state to an isolation booth. The booth type comes
 * from a static property set elsewhere, and while that property is null the goal is unavailable.
 * DeterminateNeed rejects any object that is not a working, free, visible booth and passes the
 * rest to the interaction-goal base.
 */
using Common.Unity;
using App.Game.Violation;
using Common.DI;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Visit.Support;
using Common.Ext;
using UnityEngine;

namespace App.Game.Visit.Goal
{
    [CreateAssetMenu(menuName = "Persona/Goals/GoToIsolation", fileName = "GO_TO_ISOLATION")]
    public class GoToIsolationGoal : InteractStationObjectGoal
    {
        /// <summary>
        /// This is static, so one booth type is shared by every instance of the goal.
        /// </summary>
        public static StoryStationObject IsolationBoothObjectType { get; set; }

        /// <summary>
        /// Ranks 10000 above EscapeFromStationGoal, which becomes available under the same
        /// condition.
        /// </summary>
        public override int Weight => int.MaxValue - 20000;

        public override bool IsAvailableNowFor(GamePersonaVisit visit)
        {
            if (IsolationBoothObjectType == null)
            {
                return false;
            }
            return Deps.ViolatorManager.Apply(new DependencyExistsApplyHandle<bool, GameViolatorManager>((it) =>
            {
                var wanted = it.FindWanted(visit);
                return wanted?.State == GameViolatorWantedState.FOUND;
            }), false);
        }

        public override GoalNeed DeterminateNeed(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo, int step, int distance)
        {
            if (objectInfo.Type != IsolationBoothObjectType)
            {
                return GoalNeed.NONE;
            }
            // Broken, disabled or abnormal-state booths are skipped, as are modificator sessions,
            // booths needing a co-worker and booths already in use.
            if (objectInfo.IsBroken || objectInfo.Disabled || objectInfo.HasNormalState == false)
            {
                return GoalNeed.NONE;
            }
            if (objectInfo.Type.SessionSpec.Modificator)
            {
                return GoalNeed.NONE;
            }
            if (objectInfo.IsNeedCoWorkerAtNow)
            {
                return GoalNeed.NONE;
            }
            // A VisibilityMaxDistance of -1 means no limit. For example, with a maximum of 6,
            // distance 7 is rejected and distance 6 passes.
            if (objectInfo.Type.VisibilityMaxDistance > -1 && distance > objectInfo.Type.VisibilityMaxDistance)
            {
                return GoalNeed.NONE;
            }
            if (objectInfo.IsUsing)
            {
                return GoalNeed.NONE;
            }
            return base.DeterminateNeed(visit, objectInfo, step, distance);
        }
    }
}
