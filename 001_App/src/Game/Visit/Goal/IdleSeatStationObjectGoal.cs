/*
 * Idle goal in which a persona sits on a nearby seat for a random 35, 40, 60 or 70 time units,
 * with no session effects. Seats within distance 8 qualify unless the idle-walk exclude filter
 * rejects their block, the block has a SEAT_NEAR object, or the seat lacks a waiting effect.
 * During the session the persona sometimes voices a need for a low resource. At session start it
 * names a required resource that is below its need level.
 */
using Common.Unity;
using App.DataTypes.Story.StationObject;
using App.Game.Visit.Support;
using Common;
using Common.Types;
using System.Linq;
using UnityEngine;
using App.DataTypes.Story;
using App.BehaviourX;

namespace App.Game.Visit.Goal
{
    [CreateAssetMenu(menuName = "Persona/Goals/IdleSeat", fileName = "IDLE_SEAT")]
    public class IdleSeatStationObjectGoal : AbstractStationGoal
    {
        public override int Weight => 100;

        public override bool NoSessionEffects => true;

        protected override StoryStationObject.InteractKindVariant? InteractKindVariant =>
            StoryStationObject.InteractKindVariant.SEAT;

        /// <summary>
        /// Both overloads draw independently, so object and block sessions share the same four
        /// possible lengths.
        /// </summary>
        public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo)
        {
            return GameRandom.Default.OneOf(35, 40, 60, 70);
        }

        public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo)
        {
            return GameRandom.Default.OneOf(35, 40, 60, 70);
        }

        public override GoalNeed DeterminateNeed(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo, int step,
            int distance)
        {
            // Distance 9 or more rejects the seat outright, before any other check.
            if (distance > 8)
            {
                return GoalNeed.NONE;
            }
            if (IdleWalkStationObjectGoal.ExcludeFilter != null &&
                IdleWalkStationObjectGoal.ExcludeFilter.Invoke(visit, objectInfo.Block))
            {
                return GoalNeed.NONE;
            }
            // A block containing any SEAT_NEAR object disqualifies every seat in it, including the
            // one being scored.
            if (objectInfo.Block.Objects.Any(info =>
                    info.Type.InteractKind == StoryStationObject.InteractKindVariant.SEAT_NEAR))
            {
                return GoalNeed.NONE;
            }
            if (objectInfo.Type.SessionSpec.WaitingEffect == false)
            {
                return GoalNeed.NONE;
            }
            // Need grows with distance. For example, distance 4 gives 4^1.5 = 8, and distance 0
            // gives weight 0.
            return new GoalNeed {Weight = (int) Mathf.Pow(distance, 1.5f)};
        }

        public override void TickOnSession(GamePersonaVisit visit)
        {
            // There is a 10% chance per tick to consider a thought, and then a 70% chance to pick
            // a resource, so about 7% of ticks try one. Only resources that are not marked
            // unnecessary and have a value factor of at most 0.45 are eligible. The other 30%
            // yields null, and nothing is thought.
            if (GameRandom.Default.IsTrue(0.1f))
            {
                var resource =
                    GameRandom.Default.IsTrue(0.7f)
                        ? GameRandom.Default.OneOfEnumerable(
                            visit.Resources.Where(it => !it.Type.Unnecessary).Where((it) =>
                                visit.Resources.GetValueFactor(it) <= 0.45f))
                        : null;
                if (resource != null)
                {
                    // The phrase key is built from the lowercased resource type name. When no text
                    // exists, the icon is shown with "?" or an empty string instead.
                    var text = L18N.T_RandomOfSerial("gm.goal.idle.phrase.need." + resource.Type.Name.ToLower());
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        visit.Think(new GamePersonaVisitThink(resource.Type.ViewUiIcon, text));
                    }
                    else
                    {
                        visit.Think(new GamePersonaVisitThink(resource.Type.ViewUiIcon,
                            GameRandom.Default.OneOf("?", ""), 10));
                    }
                }
            }
            base.TickOnSession(visit);
        }

        public override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo stationObjectInfo)
        {
            // The pick is made only among required resources whose value is below NeedRequired.
            // The thought shows that resource's link icon and its name followed by " ???".
            if (visit.Resources.HasRequiredNeedResource())
            {
                var require =
                    GameRandom.Default.OneOfEnumerable(
                        visit.Resources.Where((GameResource resource) =>
                            resource.Type.Required && resource.Value < resource.Type.NeedRequired));

                visit.Think(new GamePersonaVisitThink(require.Type.GetLinkIcon(),
                    require.Type.GetLinkName() + " ???"));
            }
            return base.StartSession(visit, stationObjectInfo);
        }
    }
}
