/*
 * Goal in which a persona builds a new station object, accepted only while the object is in the
 * NEW state. Begin sets the object's custom build time from the persona's traits. StartSession
 * starts the build, and EndSession runs the base end logic before finishing the build. It may use
 * busy objects, adds noise 15, skips session effects and is manual.
 */
using App.BehaviourX;
using App.DataTypes.Trait;
using App.Game.Visit.Support;
using Common;
using Common.Unity;
using UnityEngine;

namespace App.Game.Visit.Goal
{
    [CreateAssetMenu(fileName = "BUILD", menuName = "Persona/Goals/Build")]
    public class BuildStationObjectGoal : AbstractStationObjectWorkGoal
    {
        public override int NoiseValue => 15;

        public override bool Manually => true;

        public override bool NoSessionEffects => true;

        public override bool CanUseBusyObjects => true;

        public override GoalNeed DeterminateNeed(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo, int step, int distance)
        {
            // Every NEW object gets the same need, regardless of distance.
            if (objectInfo.State != GameSpaceStation.StationObjectInfoState.NEW) return GoalNeed.NONE;

            return GoalNeed.ONE;
        }

        public override bool IsRelevant(GamePersonaVisit visit)
        {
            return base.IsRelevant(visit) && visit.CurrentTarget?.Object?.State == GameSpaceStation.StationObjectInfoState.NEW;
        }

        public override void EndSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo sessionObjectInfo)
        {
            base.EndSession(visit, sessionObjectInfo);
            // This runs after the base end logic, so it needs visit.Session and its Object to
            // still be set at that point.
            visit.Session.Object.EndBuild();
        }

        public override bool Begin(GamePersonaVisit visit, GamePersonaTarget target)
        {
            if (target?.Object?.State != GameSpaceStation.StationObjectInfoState.NEW) return false;

            // The object's BuildTime is adjusted through the persona's WORK_SESSION_TIME trait
            // effects and stored on the object before the base Begin runs.
            target.Object.CustomBuildTime = visit.Nature.DetermineTime(target.Object, target.Object.BuildTime, PersonaTraitEffectKind.WORK_SESSION_TIME);

            return base.Begin(visit, target);
        }

        public override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo stationObjectInfo)
        {
            // A state check repeated at session start rejects an object that left NEW after Begin,
            // and StartBuild is called only when it passes.
            if (stationObjectInfo.State != GameSpaceStation.StationObjectInfoState.NEW) return false;

            stationObjectInfo.StartBuild();
            return base.StartSession(visit, stationObjectInfo);
        }

        public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo)
        {
            // The session length is the object's BuildTime, not the CustomBuildTime set in Begin.
            return objectInfo.BuildTime;
        }
    }
}
