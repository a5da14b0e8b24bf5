/*
 * Defines a goal in which a visitor calls for a same-race partner in its own block.
 * DeterminateNeedForBlock raises the need, and IsRelevant keeps the goal alive while a partner is
 * present or while a partner's BREAD session still has time left. StartSession shows a heart
 * thought for a fixed 90-unit session.
 */
using System.Linq;
using App.Game.Visit.Support;
using Common;
using Common.UX;
using UnityEngine;

namespace App.Game.Visit.Goal {

	[CreateAssetMenu(fileName = "CALL_TO_BREAD", menuName = "Persona/Goals/CallToBread")]
    public class CallToBreedStationGoal : AbstractStationGoal {

        public override GoalNeed DeterminateNeedForBlock(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo, int step, int distance) {
            // Only the visitor's current block counts, and only on a 30% roll; a block where some
            // visit already targets this goal gets NONE, so two callers never overlap.
            if (visit.StationBlock == blockInfo && GameRandom.Default.IsTrue(0.3f)) {
                if (blockInfo.FindVisits().Any(personaVisit => personaVisit.CurrentTarget?.Goal == this)) {
                    return GoalNeed.NONE;
                }

                var people = blockInfo.FindVisitCount(personaVisit => personaVisit.Race == visit.Race);
                // Counts every visit in the block that matches the caller's race; a count of 2 or
                // 3 gives ONE, and any other count falls back to the base need.
                if (people >= 2 && people <= 3) {
                    return GoalNeed.ONE;
                }
            }
            return base.DeterminateNeedForBlock(visit, blockInfo, step, distance);
        }

        public override bool IsRelevant(GamePersonaVisit visit) {
            var otherVisit = visit.StationBlock.FindVisits()
                .FirstOrDefault(personaVisit => personaVisit.Session?.Visit == visit && personaVisit.CurrentTarget?.Goal == Goals.BREAD)
                ;

            // While a partner's BREAD session tied to this visit is active, the goal stays
            // relevant only with more than 3 time units left; without such a session, relevance
            // depends on another same-race visitor being present.
            if (otherVisit?.Session is {Activated: true}) {
                return otherVisit.Session.SessionTimeLeft > 3;
            }

            var hasRaceViewer = visit.StationBlock.FindVisits().Any(personaVisit => personaVisit != visit && visit.Race == personaVisit.Race);
            
            return hasRaceViewer;
        }

        protected override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo) {
            visit.Think(new GamePersonaVisitThink(null, RichTexts.Icon("heart-love"), 60));
            
            return base.StartSession(visit, blockInfo);
        }

        public override int GetSessionTimeFor(GamePersonaVisit visit, GamePersonaTarget target) {
            return 90;
        }
    }

}
