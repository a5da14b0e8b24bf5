/*
 * Restores the Strength of a station object that needs repair service. Begin rejects objects that
 * do not need repair and stores a visitor-specific CustomBuildTime on the object, which the
 * visitor's nature derives from the object's BuildTime and the WORK_SESSION_TIME trait effect.
 * Each tick adds Strength scaled by how that time compares with the type's base build time. The
 * session ends once Strength reaches its maximum or the object is unusable, and EndSession clears
 * CustomBuildTime again.
 */
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Trait;
using Common;
using Common.DI;
using Common.Types;
using UnityEngine;

namespace App.Game.Visit.Goal
{

    [CreateAssetMenu(fileName = "REPAIR", menuName = "Persona/Goals/Rapair")]
    public class RepairStationObjectGoal : AbstractStationObjectWorkGoal
    {
        private readonly InjectHolder<GameUniverse> universe = Deps.Universe;
        private readonly Inject<GameIcons> icons;

        public override int NoiseValue => 10;

        public override bool Manually => true;

        public override ObjectAnimationState? InteractObjectAnimationState => null;

        public override bool IsRelevant(GamePersonaVisit visit)
        {
            if (base.IsRelevant(visit))
            {
                // The null-conditional chain yields false when there is no current target or
                // object.
                return visit.CurrentTarget?.Object?.IsNeedRepairService == true;
            }
            return false;
        }

        public override void EndSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo sessionObjectInfo)
        {
            base.EndSession(visit, sessionObjectInfo);
            // Cleared after the base call so the next Begin computes a fresh time.
            sessionObjectInfo.CustomBuildTime = null;
        }

        public override void TickOnSession(GamePersonaVisit visit)
        {
            base.TickOnSession(visit);
            var s = visit.Session.Object;
            if (s != null && s.HasNormalState && s.Resources.TryGet(StoryResource.Strength, out var strResource))
            {
                int buildTime = s.CustomBuildTime ?? s.Type.BuildSpec.BuildTime;
                // Example: a base build time of 100 and a custom time of 50 give factor 1 + (1 -
                // 0.5) = 1.5 and an increment of round(37.5) = 38; a custom time of 200 gives
                // factor 0, and Mathf.Max keeps the increment at 1.
                float buildTimeFactor = 1 + (1 - (float) buildTime / s.Type.BuildSpec.BuildTime);
                s.Resources.Inc(StoryResource.Strength, Mathf.Max(1, Mathf.RoundToInt(25f * buildTimeFactor)));
                if (strResource.Value < s.Resources.GetMax(strResource.Type))
                {
                    return;
                }
            }
            visit.EndSession();
        }

        public override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo stationObjectInfo)
        {
            if (!stationObjectInfo.IsNeedRepairService) return false;
            return base.StartSession(visit, stationObjectInfo);
        }

        public override bool Begin(GamePersonaVisit visit, Support.GamePersonaTarget target)
        {
            if (!target.Object.IsNeedRepairService) return false;
            target.Object.CustomBuildTime = visit.Nature.DetermineTime(target.Object, target.Object.BuildTime, 
                PersonaTraitEffectKind.WORK_SESSION_TIME);
            return base.Begin(visit, target);
        }

        public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo)
        {
            // Never times out; TickOnSession ends the session.
            return int.MaxValue;
        }
    }
}
