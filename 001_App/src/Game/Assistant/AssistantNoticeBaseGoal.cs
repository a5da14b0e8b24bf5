/*
 * Shared base for the assistant's notice goals. These goals stay out of the way while the radio is
 * on this character, skip targets whose block must be destroyed, and pick a random session length
 * of 15, 17 or 20.
 */
using App.Game.Radio;
using App.Game.Visit.Goal;
using Common.DI;

namespace App.Game.Assistant
{
    public abstract class AssistantNoticeBaseGoal : AbstractStationGoal
    {
        public override int Weight => base.Weight - 100;
        
        public override bool IsRelevant(GamePersonaVisit visit)
        {
            // Apply falls back to false when no radio is available, so in that case the radio does
            // not block the goal.
            if (Deps.Radio.Apply(it => it.CurrentSignal?.Visit?.Character == visit.Character, false)) return false;

            if (visit.CurrentTarget?.Block?.State == GameSpaceStation.StationBlockState.REQUIRE_DESTRUCTED)
                return false;
            
            return base.IsRelevant(visit);
        }

        public override void TickOnSession(GamePersonaVisit visit)
        {
            base.TickOnSession(visit);

            // Ends the session as soon as the radio tunes to this character while the session is
            // running.
            if (Deps.Radio.Apply(it => it.CurrentSignal?.Visit?.Character == visit.Character, false))
                visit.EndSession(true, true);
        }

        public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo)
        {
            return Common.GameRandom.Default.OneOf(15, 17, 20);
        }
    }
}
