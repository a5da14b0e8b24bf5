using System.Linq;
using App.Game.Visit.Goal;
using App.Game.Visit.Support;
using Common;

namespace App.Game
{
    public partial class GameVisitTalkController
    {
        /// <summary>
        /// Chance per block and game minute that two idle visitors there start a talk.
        /// </summary>
        private const float TalkChance = 0.05f;

        /// <summary>
        /// In each block the restrictions allow, two idle visitors may start a talk: one calls and
        /// waits in the block (CALL_TO_TALK), the other walks up to it (TALK).
        /// </summary>
        private void Tick()
        {
            if (!station.Try(out var spaceStation) || !universe.Exists) return;

            var state = new State();
            foreach (var blockInfo in spaceStation.AllBlocks.ToArray())
            {
                state.blockInfo = blockInfo;
                if (UpdateRestriction(ref state)) continue;

                var idle = blockInfo.FindVisits().Where(IsFreeToTalk).ToArray();
                if (idle.Length < 2 || !GameRandom.Default.IsTrue(TalkChance)) continue;

                var caller = GameRandom.Default.OneOf(idle);
                var partner = GameRandom.Default.OneOf(idle.Where(visit => visit != caller).ToArray());
                if (caller.SetTarget(new GamePersonaTarget(blockInfo, Goals.CALL_TO_TALK) { Important = true }))
                {
                    partner.SetTarget(new GamePersonaTarget(caller, Goals.TALK) { Important = true });
                }
            }
        }

        private static bool IsFreeToTalk(GamePersonaVisit visit) =>
            visit.IsCanToTalk && !visit.Session.Activated && visit.Result?.MiniView &&
            visit.Nature.HasGoal(Goals.TALK) && visit.Nature.HasGoal(Goals.CALL_TO_TALK) &&
            (visit.CurrentTarget == null || visit.CurrentTarget.IsCompleted ||
             visit.CurrentTarget.Goal == Goals.IDLE || visit.CurrentTarget.Goal == Goals.IDLE_WALK);
    }
}
