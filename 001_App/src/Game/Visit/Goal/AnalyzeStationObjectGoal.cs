/*
 * Goal that has a persona inspect a station object once per object type during its visit, then
 * optionally changes that object's resources. A random roll and an optional resource check decide
 * availability. DeterminateNeed filters candidate objects by modifier flag, busy state, distance
 * and a per-visit "ANALYZE@" flag keyed by the type name. EndSession sets that flag, so the same
 * type is never chosen again by this visit. Thoughts are shown at start, at random during ticks
 * and at the end.
 */
using App.BehaviourX;
using App.DataTypes.Story.StationObject;
using App.Game.Visit.Support;
using Common;
using Common.Types;
using Common.Unity;
using Common.UX;
using System;
using UnityEngine;

namespace App.Game.Visit.Goal
{
    [CreateAssetMenu(fileName = "ANALYZE", menuName = "Persona/Goals/Analyze")]
    public class AnalyzeStationObjectGoal : AbstractStationGoal
    {
        /// <summary>
        /// When set, the persona must already hold this resource and must not have it nearly full
        /// for the goal to be available.
        /// </summary>
        [SerializeField] DataTypes.Story.StoryResource requiredResource;
        /// <summary>
        /// Distances above this are rejected in DeterminateNeed, and zero or a negative value turns
        /// the limit off.
        /// </summary>
        [SerializeField] int maxDistance = 25;
        /// <summary>
        /// Added to the analysed object's resources at session end, and skipped when null or empty.
        /// </summary>
        [SerializeField] GameResources objectEffects;

        public override int Weight => 5000;

        public override bool NoFee => true;

        public override bool NoSessionEffects => true;

        public override ObjectAnimationState? InteractObjectAnimationState => ObjectAnimationState.EAT;

        protected override StoryStationObject.InteractKindVariant? InteractKindVariant => StoryStationObject.InteractKindVariant.INTERACT;

        public override bool IsRelevant(GamePersonaVisit visit)
        {
            var objectinfo = visit.CurrentTarget.Object;

            // A null object passes this check but then fails both checks below, because a null
            // compared with true or false is neither.
            if (objectinfo?.IsBusy == true) return false;

            var normalState = visit.CurrentTarget.Object?.HasNormalState == true;
            var noCoWorkers = visit.CurrentTarget.Object?.IsNeedCoWorkerAtNow == false;

            return normalState && noCoWorkers;
        }

        public override bool IsAvailableNowFor(GamePersonaVisit visit)
        {
            // The chance comes from per-visit data and falls back to 15% when the key is unset.
            var analyzeChance = visit.GetDataFloat("AnalyzeChance", 0.15f);

            if (GameRandom.Default.IsTrue(analyzeChance))
            {
                if (requiredResource)
                {
                    if (visit.Resources.TryGet(requiredResource, out var rs))
                    {

                        // A factor above 0.99 counts as full, so a persona holding the resource at
                        // 1.0 is not available, while one at 0.5 is.
                        var ff = visit.Resources.GetValueFactor(rs);

                        if (ff > 0.99f) return false;

                        return true;
                    }

                    return false;
                }

                return true;
            }

            return false;
        }

        public override GoalNeed DeterminateNeed(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo, int step, int distance)
        {
            // Objects whose session spec is a modifier are never analysed.
            if (objectInfo.Type.SessionSpec.Modificator) return GoalNeed.NONE;

            if (objectInfo.IsBusy) return GoalNeed.NONE;

            // With the default limit of 25, an object 30 away gets NONE, while one 20 away passes
            // on to the flag check.
            if (this.maxDistance > 0 && distance > this.maxDistance) return GoalNeed.NONE;

            if (visit.StationBlock == null) return GoalNeed.NONE;

            // This reads the flag that EndSession writes, so an already analysed type yields NONE
            // and any other type gets a need scaled by distance.
            var analyzed = (bool)visit.GetData("ANALYZE@" + objectInfo.Type.Name, false);

            return analyzed ? GoalNeed.NONE : GoalNeed.OfDistance(distance, 1);
        }

        protected override bool StartSession(GamePersonaVisit visit, GamePersonaVisit targetVisit)
        {
            visit.Think(new GamePersonaVisitThink(null,
                L18N.T_RandomOfSerial("gm.goal.analyze.start.think", 1), 10));

            return base.StartSession(visit, targetVisit);
        }

        public override void TickOnSession(GamePersonaVisit visit)
        {
            // Roughly one tick in twenty shows an extra thought during the session.
            if (GameRandom.Default.IsTrue(0.05f))
            {
                visit.Think(new GamePersonaVisitThink(null,
                    L18N.T_RandomOfSerial("gm.goal.analyze.tick.think", 1), 10));
            }

            base.TickOnSession(visit);
        }

        public override void EndSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo sessionObjectInfo)
        {
            // The flag is set before the base end logic runs, so later need checks in this visit
            // already skip this object type.
            visit.SetData("ANALYZE@" + sessionObjectInfo.Type.Name, true);

            visit.Think(new GamePersonaVisitThink(null,
                RichTexts.Icon("eye-in-magnifying-glass") + " " + L18N.T_RandomOfSerial("gm.goal.analyze.end.think", 1, sessionObjectInfo.Type.Title), 15));

            if (objectEffects != null && objectEffects.IsNotEmpty())
            {
                sessionObjectInfo.Resources.Inc(objectEffects, log: new GameResourceChangeLogRequest());
            }

            base.EndSession(visit, sessionObjectInfo);
        }

        public override int GetSessionTimeFor(GamePersonaVisit visit, GamePersonaTarget target)
        {
            // Durations run from 10 to 25, and the list repeats entries, so 15 appears three times
            // out of eight.
            return GameRandom.Default.OneOf(10, 10, 15, 15, 15, 20, 20, 25);
        }

    }
}
