/*
 * Hourly incident in which the character visit named Assistent sends a low-priority radio message
 * with a mail record and a single OK option. A stored universe value keyed by the class name gates
 * the call, and each sent call reports a positive score of 0.04.
 */
using App.Game.Radio;
using Common.Ext;
using Common.Types;
using UnityEngine;

namespace App.Game.Incident.Maker.Hourly
{
    [CreateAssetMenu(fileName = "AssistantHelpCallIncidentMaker", menuName = "Game/IncidentMaker/AssistantHelpCallIncidentMaker")]
    public class AssistantHelpCallIncidentMaker : AbstractIncidentMaker
    {
        public override int AmountPer100Days { get; } = 2;
        public override RangeFloatValue PossibleNegativeScore { get; } = new RangeFloatValue { min = 0.04F, max = 0.04F};
        public override GameIncidentShowTime[] ShowTimes { get; } = {GameIncidentShowTime.EVERY_HOUR};

        public override IncidentMakerResult Make()
        {
            // If the value exists and IsValueUpdatedAtAfterMinutes is false for 480 minutes (eight
            // hours), the call is skipped. When no value is stored, the call always goes out.
            if (Deps.Universe.Get.HasValue(nameof(AssistantHelpCallIncidentMaker)) &&
                !Deps.Universe.Get.IsValueUpdatedAtAfterMinutes(nameof(AssistantHelpCallIncidentMaker), 480))
                return IncidentMakerResult.NotMade();

            new GameRadioSignal {
                Priority = GameRadioSignalPriority.LOW,
                Visit = Deps.Universe.GetOrDefault?.GetOrCreateCharacterVisit("Assistent"),
                SendMailRecord = true,
                Script = new GameRadioSignalScript {
                    Messages = new[] {
                        "gm.visitor.talk.assistant.help.hello".T_RandomOfSerial(),
                        "gm.visitor.talk.assistant.help".T_RandomOfSerial()
                    },
                    Options = new GameRadioSignalScriptOption[] {
                        GameRadioOptions.OkayAndDisconnect()
                    }
                }
            }.Let(it => Deps.Radio.GetOrDefault?.SendSignal(it));

            return IncidentMakerResult.Made(0.04F);
        }
    }
}
