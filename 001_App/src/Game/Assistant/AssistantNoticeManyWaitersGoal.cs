/*
 * Goal that sends the assistant to a common block with a queue, where it comments on long lines.
 * Its gate is looser than in the empty-block and crowd goals, 40% instead of 20%. A block counts
 * once three or more visits there are targeting the WAIT goal.
 */
using System.Linq;
using App.DataTypes.Story;
using App.Game.Visit.Goal;
using Common;
using Common.GFX;
using Common.Types;
using UnityEngine;

namespace App.Game.Assistant
{
    [CreateAssetMenu(fileName = "ASSISTANT_NOTICE_MANY_WAITERS", menuName = "Persona/Goals/AssistantNoticeManyWaiters")]
    public class AssistantNoticeManyWaitersGoal : AssistantNoticeBaseGoal
    {
        public override GoalNeed DeterminateNeedForBlock(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo,
            int step, int distance)
        {
            if (GameRandom.Default.IsTrue(0.4f))
            {
                if (blockInfo.Type.Kind == StoryStationBlockKind.COMMON)
                {
                    // Distance falloff: distance 1 gives 0.95 and distance 4 gives 0.6. The value
                    // never drops below 0.02.
                    var chance = 1f - Mathf.Min(Mathf.Pow(distance, 1.5f) * 5f / 100f, 0.98f);
                    if (GameRandom.Default.IsTrue(chance))
                    {
                        // When CurrentTarget is null the visit is not counted as waiting.
                        if (blockInfo.FindVisitCount(it => it.CurrentTarget?.Goal == Goals.WAIT) >= 3)
                        {
                            return GoalNeed.ONE;
                        }
                    }
                }
            }
            
            return base.DeterminateNeedForBlock(visit, blockInfo, step, distance);
        }

        protected override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo)
        {
            var notifyIcon = IconPacks.Get("dislike-classic");
            // This goal has four phrase keys, against three in the empty-block and crowd goals.
            var phrase = GameRandom.Default.OneOfEnumerable(L18N.TranslateExistOnly(
                "gm.assistant.long.lines.here.phrase",
                "gm.assistant.long.lines.here.phrase2",
                "gm.assistant.long.lines.here.phrase3",
                "gm.assistant.long.lines.here.phrase4"
            ));
            visit.Think(new GamePersonaVisitThink(icon: notifyIcon, phrase: phrase, timeInSeconds: 25));
            
            return base.StartSession(visit, blockInfo);
        }
    }
}
