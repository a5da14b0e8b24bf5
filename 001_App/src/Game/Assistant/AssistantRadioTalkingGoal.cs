/*
 * Obsolete goal that keeps the assistant in its current block while the radio is tuned to it,
 * showing chatter as thoughts. It reverses the notice goals' radio check. It is relevant only
 * while the current signal's visit is this character. It refuses to start a session once the
 * signal has moved on, and it ends a running session when that happens. Its weight is the base
 * weight plus 10000.
 */
using System;
using App.DataTypes;
using App.DataTypes.Story;
using App.Game.Radio;
using App.Game.Visit.Goal;
using App.Game.Visit.Support;
using Common;
using Common.DI;
using Common.GFX;
using Common.Types;
using UnityEngine;

namespace App.Game.Assistant
{
    [CreateAssetMenu(fileName = "ASSISTANT_RADIO_TALKING", menuName = "Persona/Goals/AssistantRadioTalking")]
    [Obsolete()]
    public class AssistantRadioTalkingGoal : AbstractStationGoal
    {
        public override int Weight => base.Weight + 10000;

        public override bool IsRelevant(GamePersonaVisit visit)
        {
            // Apply returns false when no radio exists, so without a radio this goal is never
            // relevant.
            return base.IsRelevant(visit) && Deps.Radio.Apply(it => it.CurrentSignal?.Visit?.Character == visit.Character, false);
        }

        public override GoalNeed DeterminateNeedForBlock(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo,
            int step, int distance)
        {
            if (blockInfo.Type.Kind == StoryStationBlockKind.LIFT || blockInfo.Type.Kind == StoryStationBlockKind.COMMON)
            {
                // Reference equality limits the need to the block the visit is already in, so the
                // assistant talks where it stands instead of walking off.
                if (ReferenceEquals(blockInfo, visit.StationBlock))
                {
                    if (Deps.Radio.Apply(it => it.CurrentSignal?.Visit?.Character == visit.Character, false))
                    {
                        return GoalNeed.ONE;
                    }
                }
            }
            
            return base.DeterminateNeedForBlock(visit, blockInfo, step, distance);
        }

        /// <summary>
        /// A line is thought here on Begin and again when the session starts, so one visit may show
        /// two chatter lines close together.
        /// </summary>
        public override bool Begin(GamePersonaVisit visit, GamePersonaTarget target)
        {
            var phrase = GameRandom.Default.OneOfEnumerable(L18N.TranslateExistOnly(
                "gm.assistant.bla.phrase1",
                "gm.assistant.bla.phrase2",
                "gm.assistant.bla.phrase3",
                "gm.assistant.bla.phrase4",
                "gm.assistant.bla.phrase5",
                "gm.assistant.bla.phrase6",
                "gm.assistant.bla.phrase7",
                "gm.assistant.bla.phrase8",
                "gm.assistant.bla.phrase9"
            ));
            if (!String.IsNullOrWhiteSpace(phrase))
            {
                visit.Think(new GamePersonaVisitThink(phrase: phrase, timeInSeconds: 15));
            }
            
            return base.Begin(visit, target);
        }

        protected override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo)
        {
            // The signal can change between choosing the target and starting the session.
            // Returning false aborts the session instead of chatting after the signal is gone.
            if (!Deps.Radio.Apply(it => it.CurrentSignal?.Visit?.Character == visit.Character, false))
                return false;

            var phrase = GameRandom.Default.OneOfEnumerable(L18N.TranslateExistOnly(
                "gm.assistant.bla.phrase1",
                "gm.assistant.bla.phrase2",
                "gm.assistant.bla.phrase3",
                "gm.assistant.bla.phrase4",
                "gm.assistant.bla.phrase5",
                "gm.assistant.bla.phrase6",
                "gm.assistant.bla.phrase7",
                "gm.assistant.bla.phrase8",
                "gm.assistant.bla.phrase9"
            ));
            if (!String.IsNullOrWhiteSpace(phrase))
            {
                visit.Think(new GamePersonaVisitThink(phrase: phrase, timeInSeconds: 15));
            }

            return base.StartSession(visit, blockInfo);
        }

        public override void TickOnSession(GamePersonaVisit visit)
        {
            base.TickOnSession(visit);

            // Inverse of the notice goals' tick: here the session ends when the radio is no longer
            // on this character.
            if (!Deps.Radio.Apply(it => it.CurrentSignal?.Visit?.Character == visit.Character, false))
                visit.EndSession(true, true);
        }

        public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo)
        {
            // A fixed length, the same 15 that is used for the thought duration above.
            return 15;
        }
    }
}
