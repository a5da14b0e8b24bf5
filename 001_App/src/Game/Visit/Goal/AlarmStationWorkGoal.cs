/*
 * Goal asset that sends a persona to work an idle station object when the block of its current
 * target holds a parasite visit but its own block does not. It has weight 32767, adds no noise, is
 * not marked manual, and its session lasts one time unit.
 */
using App.BehaviourX;
using App.Game.Visit.Support;
using Common;
using Common.DI;
using Common.Unity;
using System.Linq;
using UnityEngine;

namespace App.Game.Visit.Goal
{
    [CreateAssetMenu(fileName = "ALARM", menuName = "Persona/Goals/Alarm")]
    public class AlarmStationWorkGoal : AbstractStationObjectWorkGoal
    {
        public override int NoiseValue => 0;

        public override bool Manually => false;

        public override int Weight => 32767;

        protected override DataTypes.Story.StationObject.StoryStationObject.InteractKindVariant? InteractKindVariant => DataTypes.Story.StationObject.StoryStationObject.InteractKindVariant.IDLE;

        private readonly Inject<GameUniverseMigration> migration;

        /// <summary>
        /// The persona's own block is checked first, so a parasite next to the persona blocks the
        /// goal outright. A null target, target block or visit in the chain makes the comparison
        /// with true fail and returns false.
        /// </summary>
        public override bool IsRelevant(GamePersonaVisit visit)
        {
            if (visit.StationBlock.FindVisits().Any(personaVisit => personaVisit.IsParasite))
            {
                return false;
            }

            return (visit?.CurrentTarget?.Block?.FindVisits().Any(personaVisit => personaVisit.IsParasite)) == true;
        }

        public override int GetSessionTimeFor(GamePersonaVisit visit, GamePersonaTarget target)
        {
            return 1;
        }
    }
}
