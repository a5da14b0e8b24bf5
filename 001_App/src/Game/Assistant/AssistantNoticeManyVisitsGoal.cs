/*
 * Goal that sends the assistant to a crowded common block to remark on the crowd. A block
 * qualifies after a 20% gate and a roll weighted by distance. It also needs at least 10 visits
 * there that are visitors with no story character attached. Otherwise the parent decides the need.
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
    [CreateAssetMenu(fileName = "ASSISTANT_NOTICE_MANY_VISITS", menuName = "Persona/Goals/AssistantNoticeManyVisits")]
    public class AssistantNoticeManyVisitsGoal : AssistantNoticeBaseGoal
    {
        public override GoalNeed DeterminateNeedForBlock(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo,
            int step, int distance)
        {
            if (GameRandom.Default.IsTrue(0.2f))
            {
                if (blockInfo.Type.Kind == StoryStationBlockKind.COMMON)
                {
                    // Same falloff as the other notice goals: 1 at distance 0, 0.6 at distance 4,
                    // and 0.02 from distance 8 on.
                    var chance = 1f - Mathf.Min(Mathf.Pow(distance, 1.5f) * 5f / 100f, 0.98f);
                    if (GameRandom.Default.IsTrue(chance))
                    {
                        // Only visits without a character are counted, so story characters, the
                        // assistant included, never add to the crowd size.
                        if (blockInfo.FindVisitCount(it => it.IsVisitor && it.Character == default) >= 10)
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
            var phrase = GameRandom.Default.OneOfEnumerable(L18N.TranslateExistOnly(
                "gm.assistant.so.many.people.phrase",
                "gm.assistant.so.many.people.phrase2",
                "gm.assistant.so.many.people.phrase3"
            ));
            // Skips the thought on an empty phrase but still starts the session.
            if (!string.IsNullOrEmpty(phrase))
            {
                visit.Think(new GamePersonaVisitThink(icon: notifyIcon, phrase: phrase, timeInSeconds: 25));
            }

            return base.StartSession(visit, blockInfo);
        }
    }
}
