/*
 * Makes a visitor in a SIMPLE block scream. StartSession multiplies the visitor's Noise by
 * multiplier, and End divides it back; both steps apply only when the visitor has a Noise
 * resource. Example: noise 4 with multiplier 3 gains 4 × 2 = 8 to reach 12, and End sets 12 / 3 =
 * 4. The integer division drops remainders, so 13 would become 4.
 */
using App.DataTypes.Story;
using Common;
using UnityEngine;
using App.Game.Visit.Support;

namespace App.Game.Visit.Goal
{

    [CreateAssetMenu(fileName = "SCREAMING", menuName = "Persona/Goals/Screaming")]
    public class ScreamingGoal : AbstractStationGoal
    {
        /// <summary>
        /// Used as a divisor in End, so it must not be zero; a value of 1 leaves noise unchanged.
        /// </summary>
        [SerializeField] private int multiplier = 3;
        [SerializeField] private float chance = 0.1f;
        
        public override int Weight => 22767;

        protected override App.DataTypes.Story.StationObject.StoryStationObject.InteractKindVariant? InteractKindVariant => 
            App.DataTypes.Story.StationObject.StoryStationObject.InteractKindVariant.INTERACT;

        public override bool IsAvailableNowFor(GamePersonaVisit visit)
        {
            // A null block compares as not SIMPLE, so visitors outside a block are never offered
            // this goal.
            if (visit.StationBlock?.Type.Kind != StoryStationBlockKind.SIMPLE) return false;
            return GameRandom.Default.IsTrue(chance);
        }
     
        public override GamePersonaTarget DeterminateTarget(GamePersonaVisit visit)
        {
            return new GamePersonaTarget(visit.StationBlock, GoalNeed.ONE, this) { Important = true };
        }
        
        protected override bool StartSession(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo blockInfo)
        {
            StoryResource resource = StoryResource.Noise;
            if(visit.Resources.TryGet(resource, out var noiseResourece))
            {
                visit.Resources.Inc(resource, noiseResourece.Value * (multiplier - 1));
            }
            return base.StartSession(visit, blockInfo);
        }

        public override void End(GamePersonaVisit visit)
        {
            StoryResource resource = StoryResource.Noise;
            if(visit.Resources.TryGet(resource, out var noiseResourece))
            {
                noiseResourece.Set(noiseResourece.Value / multiplier);
            }
            base.End(visit);
        }
    }
}
