/*
 * Idle goal for the assistant, which wanders to lift or common blocks and, on arrival, says an
 * idle line half of the time. The only condition on a block is its kind plus a roll weighted by
 * distance. There is no extra random gate and no condition on the block's contents, unlike the
 * other notice goals, so it qualifies far more readily.
 */
using System.Linq;
using App.DataTypes;
using App.DataTypes.Story;
using App.Game.Visit.Goal;
using Common;
using Common.Types;
using UnityEngine;

namespace App.Game.Assistant
{
    [CreateAssetMenu(fileName = "ASSISTANT_NOTICE_NOTHING", menuName = "Persona/Goals/AssistantNoticeNothing")]
    public class AssistantNoticeNothingGoal : AssistantNoticeBaseGoal
    {
        /// <summary>
        /// Negates the parent's value, which is already the base weight minus 100. For example,
        /// with a base of 150 the parent gives 50 and this goal gives -50.
        /// </summary>
        public override int Weight => -base.Weight;

        public override GoalNeed DeterminateNeedForBlock(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo,
            int step, int distance)
        {
            
            if (blockInfo.Type.Kind is StoryStationBlockKind.LIFT or StoryStationBlockKind.COMMON)
            {
                // Distance 0 always qualifies, distance 2 gives about 0.86, and from distance 8 on
                // the chance is 0.02.
                var chance = 1f - Mathf.Min(Mathf.Pow(distance, 1.5f) * 5f / 100f, 0.98f);
                if (GameRandom.Default.IsTrue(chance))
                {
                    return GoalNeed.ONE;
                }
            }
            
            return base.DeterminateNeedForBlock(visit, blockInfo, step, distance);
        }

        protected override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo)
        {
            // Only one session in two gets a spoken line; the session starts regardless.
            if (GameRandom.Default.IsTrue(0.5f))
            {
                var phrase = GameRandom.Default.OneOfEnumerable(L18N.TranslateExistOnly(
                    "gm.assistant.idle.phrase1",
                    "gm.assistant.idle.phrase2",
                    "gm.assistant.idle.phrase3",
                    "gm.assistant.idle.phrase4",
                    "gm.assistant.idle.phrase5",
                    "gm.assistant.idle.phrase6",
                    "gm.assistant.idle.phrase7",
                    "gm.assistant.idle.phrase8",
                    "gm.assistant.idle.phrase9"
                ));
                if (!string.IsNullOrWhiteSpace(phrase))
                {
                    visit.Think(new GamePersonaVisitThink(phrase: phrase, timeInSeconds: 25));
                }
            }
            
            return base.StartSession(visit, blockInfo);
        }
    }
}
