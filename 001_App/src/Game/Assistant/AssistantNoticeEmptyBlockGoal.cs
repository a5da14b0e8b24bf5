/*
 * Goal that sends the assistant to a common block with no objects in it, where it complains with a
 * dislike icon and a phrase. The need is rolled for each block in turn: a 20% gate, a kind check,
 * an emptiness check, then a roll weighted by distance. If any of these fails, the parent decides
 * the need.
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
    [CreateAssetMenu(fileName = "ASSISTANT_NOTICE_EMPTY_BLOCK", menuName = "Persona/Goals/AssistantNoticeEmptyBlock")]
    public class AssistantNoticeEmptyBlockGoal : AssistantNoticeBaseGoal
    {
        public override GoalNeed DeterminateNeedForBlock(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo,
            int step, int distance)
        {
            if (GameRandom.Default.IsTrue(0.2f))
            {
                if (blockInfo.Type.Kind == StoryStationBlockKind.COMMON)
                {
                    if (blockInfo.Objects.Count == 0)
                    {
                        // Closer blocks are likelier to pass. Distance 0 gives 1, and distance 4
                        // gives 1 - 8*5/100 = 0.6. From distance 8 on, the penalty is capped at
                        // 0.98, leaving 0.02.
                        var chance = 1f - Mathf.Min(Mathf.Pow(distance, 1.5f) * 5f / 100f, 0.98f);
                        if (GameRandom.Default.IsTrue(chance))
                        {
                            if (blockInfo.Objects.Count(it => it.PlaceWhere != GameStationPlaceWhere.NONE) == 0)
                            {
                                return GoalNeed.ONE;
                            }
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
                "gm.assistant.empty.block.phrase",
                "gm.assistant.empty.block.phrase2",
                "gm.assistant.empty.block.phrase3"
            ));
            // The thought is skipped when no phrase came back, but the session still starts.
            if (!string.IsNullOrEmpty(phrase))
            {
                visit.Think(new GamePersonaVisitThink(icon: notifyIcon, phrase: phrase, timeInSeconds: 25));
            }
            
            
            return base.StartSession(visit, blockInfo);
        }
    }
}
