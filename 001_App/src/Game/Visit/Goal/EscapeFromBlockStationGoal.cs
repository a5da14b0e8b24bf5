/*
 * Sends a persona to a different station block when this goal is selected, and has it voice an
 * escape phrase when the goal begins. At selection the current target is replaced: acceptable
 * neighbouring blocks are tried first, then the whole station. Gateway blocks are rejected by the
 * default filter, and subclasses narrow that filter further.
 */
using App.DataTypes.Story;
using App.Game.Visit.Support;
using Common.Ext;
using Common.DI;
using Common.Unity;
using UnityEngine;
using Common.Types;
using System.Linq;
using System;

namespace App.Game.Visit.Goal
{
    [CreateAssetMenu(menuName = "Persona/Goals/EscapeFromBlock", fileName = "ESCAPE_FROM_BLOCK")]
    public class EscapeFromBlockStationGoal : AbstractStationGoal
    {
        public override bool Manually => true;

        public override bool NoSessionEffects => true;

        /// <summary>
        /// Filter hook for candidate blocks. The base rule rejects only gateway blocks, so an
        /// override that ends by calling this keeps that exclusion.
        /// </summary>
        protected virtual bool IsAppliedBlock(GamePersonaVisit visit, GameSpaceStation.StationBlockInfo newBlockInfo)
        {
            if (newBlockInfo.Type.Kind == StoryStationBlockKind.GATEWAY)
            {
                return false;
            }
            return true;
        }

        public override GamePersonaTarget GetOverridedTargetAtSelect(GamePersonaVisit visit, GamePersonaTarget currentTarget)
        {
            // Take(5) runs before Randomized, so only the first five acceptable neighbours in
            // FindNearBlocks order can win. The ?? fallback runs only when that yields null; it
            // shuffles all blocks and skips the visit's own block.
            var newBlockInfo = Deps.SpaceStation.Apply(new DependencyExistsApplyHandle<GameSpaceStation.StationBlockInfo, GameSpaceStation>((spaceStation) => {
                return visit.StationBlock.FindNearBlocks()
                    .Where((it) => IsAppliedBlock(visit, it))
                    .Take(5)
                    .Randomized()
                    .FirstOrDefault()
                    ?? spaceStation.AllBlocks
                    .Randomized()
                    .Where((it) => IsAppliedBlock(visit, it))
                    .FirstOrDefault((it) => it != visit.StationBlock)
                    ;
                }));
            return new GamePersonaTarget(newBlockInfo, this);
        }

        public override bool Begin(GamePersonaVisit visit, GamePersonaTarget target)
        {
            // The thought is queued before base.Begin runs, so it is issued whatever base.Begin
            // returns.
            visit.Think(new GamePersonaVisitThink(phrase: L18N.T_RandomOfSerial("gm.goal.escape.of.block.serial", 1)));
            return base.Begin(visit, target);
        }
    }
}
