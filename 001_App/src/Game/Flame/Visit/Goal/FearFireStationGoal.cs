/*
 * Panic goal for visitors near fire. When the current block holds an object with flame above 5,
 * the target becomes the first nearby block whose objects all have flame of 2 or less; otherwise
 * the base escape goal decides. Begin shows a localized thought, and End sends the persona on to
 * such a block with ESCAPE_FROM_BLOCK.
 */
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story.StationObject;
using App.Game.Visit.Goal;
using Common;
using Common.Types;
using UnityEngine;

namespace App.Game.Flame.Visit.Goal
{
    [CreateAssetMenu(fileName = "FEAR_OF_FIRE", menuName = "Persona/Goals/FearOfFire")]
    public class FearFireStationGoal : EscapeFromBlockStationGoal
    {
        /// <summary>
        /// Fixed, large weight; unlike PutOfFire's weight, it does not build on the base weight.
        /// </summary>
        public override int Weight => 99999;

        [SerializeField]
        private App.DataTypes.Story.StoryResource flameResource;

        public override App.Game.Visit.Support.GamePersonaTarget DeterminateTarget(GamePersonaVisit visit)
        {
            if (flameResource)
            {
                var currentBlock = visit.StationBlock;
                // The two thresholds differ: fear starts above 5, but a refuge block may hold
                // flame of up to 2. If no nearby block qualifies, the target block is null.
                if (currentBlock.Objects.Any(info => info.Resources.TryGet(flameResource, out var resource) && resource.Value > 5))
                {
                    return new App.Game.Visit.Support.GamePersonaTarget(
                        currentBlock.FindNearBlocks()
                            .Where(it => !it.Objects.Any(info => info.Resources.TryGet(flameResource, out var resource) && resource.Value > 2))
                            .FirstOrDefault(),
                        GameStationFlameGoals.FEAR_OF_FIRE
                    );
                }
            }

            return base.DeterminateTarget(visit);
        }

        public override bool Begin(GamePersonaVisit visit, App.Game.Visit.Support.GamePersonaTarget target)
        {
            // The thought uses the flame resource's icon and one text from the serial key, with 15
            // as the last argument.
            visit.Think(new GamePersonaVisitThink(flameResource.ViewUiIcon, L18N.T_RandomOfSerial("gm.goal.fear.of.fire.serial", 1), 15));
            return base.Begin(visit, target);
        }

        public override void End(GamePersonaVisit visit)
        {
            var anotherblock = visit.StationBlock.FindNearBlocks()
                .Where(it => !it.Objects.Any(info => info.Resources.TryGet(flameResource, out var resource) && resource.Value > 2))
                .FirstOrDefault();
            if (anotherblock != null)
                visit.ApplyTarget(new App.Game.Visit.Support.GamePersonaTarget(anotherblock, Goals.ESCAPE_FROM_BLOCK));
            base.End(visit);
        }

        public override int GetSessionTimeFor(GamePersonaVisit visit, App.Game.Visit.Support.GamePersonaTarget target)
        {
            // A session time of 1, the smallest positive value.
            return 1;
        }
    }
}
