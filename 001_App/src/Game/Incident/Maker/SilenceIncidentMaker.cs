/*
 * Marks an uneventful hour. Three times in four it posts a storyteller message with a random
 * silence title, and in either case it reports a fixed score of -0.25.
 */
using Common.Ext;
using Common.Types;
using DataTypes.Story;
using UnityEngine;

namespace App.Game.Incident.Maker
{
    [CreateAssetMenu(fileName = "SilenceIncidentMaker", menuName = "Game/IncidentMaker/SilenceIncidentMaker")]
    public class SilenceIncidentMaker : AbstractIncidentMaker
    {
        public override RangeFloatValue PossibleNegativeScore { get; } = new RangeFloatValue { min = -0.25F, max = -0.25F};
        public override int AmountPer100Days => 5;

        public override IncidentMakerResult Make()
        {
            if (Common.GameRandom.Default.IsTrue(0.75F)) {
                var incident = new GameIncident {
                    ShowType = GameIncidentShowType.STORYTELLER_MESSAGE,
                    Title = "gm.incident.silence.title".T_RandomOfSerial()
                };
                Deps.Storyteller.GetOrDefault?.NewIncident(incident, false);
            }

            // Make returns Made even when no message was shown, so the fixed score counts every
            // time.
            return IncidentMakerResult.Made(-0.25F);
        }
    }
}
