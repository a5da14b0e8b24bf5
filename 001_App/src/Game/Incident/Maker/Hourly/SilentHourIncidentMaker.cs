/*
 * Registers an hourly incident maker that always reports an incident with a fixed score of 0.15
 * and does nothing else.
 */
using Common.Types;
using UnityEngine;

namespace App.Game.Incident.Maker.Hourly
{
    [CreateAssetMenu(fileName = "SilentHourIncidentMaker", menuName = "Game/IncidentMaker/SilentHourIncidentMaker")]
    public class SilentHourIncidentMaker : AbstractIncidentMaker
    {
        public override int AmountPer100Days { get; } = 30;

        public override RangeFloatValue PossibleNegativeScore { get; } = new()
        {
            min = 0.15f,
            max = 0.15f
        };
        
        public override GameIncidentShowTime[] ShowTimes { get; } = {
            GameIncidentShowTime.EVERY_HOUR,
        };

        public override IncidentMakerResult Make()
        {
            // There is no condition or side effect: the only result is the score, which matches
            // both ends of PossibleNegativeScore.
            return IncidentMakerResult.Made(0.15f);
        }
    }
}
