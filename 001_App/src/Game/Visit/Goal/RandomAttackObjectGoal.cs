/*
 * Makes a visitor attack a wall-mounted station object that has Strength, wearing it down tick by
 * tick until it breaks, and then possibly die. IsAvailableNowFor and DeterminateTarget apply the
 * same four filters: not broken, normal state, WALL placement and having Strength. The first gates
 * on a single random roll, and the second picks a random match as an important target.
 * TickOnSession charges the visitor everyAttackCost and applies everyAttackEffects to the object,
 * ending the session once the object breaks or leaves its normal state, because GetSessionTimeFor
 * never times out. End then rolls chanceToDie to chain a DIE target in the same block.
 */
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using Common;
using Common.DI;
using Common.Ext;
using Common.Types;
using UnityEngine;
using App.Game.Visit.Support;

namespace App.Game.Visit.Goal
{

    [CreateAssetMenu(fileName = "RANDOM_ATTACK_OBJECT", menuName = "Persona/Goals/RandomAttackObject")]
    public class RandomAttackObjectGoal : AbstractStationGoal
    {
        /// <summary>
        /// Charged to the visitor's resources on every session tick and logged under the attack
        /// change-log key.
        /// </summary>
        [SerializeField] private GameResources everyAttackCost;
        /// <summary>
        /// Added to the attacked object's resources on every session tick; this is what eventually
        /// breaks the object.
        /// </summary>
        [SerializeField] private GameResources everyAttackEffects;
        [SerializeField] private float chanceToDie = 0.75f;
        [SerializeField] private float probability = 0.05f;
        
        public override int Weight => 12767;

        public override bool CanUseBusyObjects => true;

        public override bool NoFee => true;

        public override bool NoSessionEffects => true;

        protected override StoryStationObject.InteractKindVariant? InteractKindVariant => 
            StoryStationObject.InteractKindVariant.INTERACT;

        public override bool IsAvailableNowFor(GamePersonaVisit visit)
        {
            if (visit.StationBlock != null)
            {
                foreach (GameSpaceStation.StationObjectInfo obj in visit.StationBlock.Objects)
                {
                    if (obj.IsBroken) continue;
                    if (!obj.HasNormalState) continue;
                    if (obj.ViewPlaceKind != StoryStationObject.PlaceKindVariant.WALL) continue;
                    if (!obj.Resources.Has(StoryResource.Strength)) continue;
                    // The roll happens once, at the first eligible object, so the chance stays at
                    // probability however many objects qualify; with none, the loop falls through
                    // to false.
                    return GameRandom.Default.IsTrue(probability);
                }
            }
            return false;
        }
        
        public override GamePersonaTarget DeterminateTarget(GamePersonaVisit visit)
        {
            if (visit.StationBlock != null)
            {
                foreach (GameSpaceStation.StationObjectInfo obj in visit.StationBlock.Objects.Randomized())
                {
                    if (obj.IsBroken) continue;
                    if (!obj.HasNormalState) continue;
                    if (obj.ViewPlaceKind != StoryStationObject.PlaceKindVariant.WALL) continue;
                    if (!obj.Resources.Has(StoryResource.Strength)) continue;
                    return new GamePersonaTarget(obj, this) { Important = true };
                }
            }
            return null;
        }
        
        public override void TickOnSession(GamePersonaVisit visit)
        {
            base.TickOnSession(visit);
            visit.Resources.Inc(everyAttackCost, true, 
                new GameResourceChangeLogRequest(visit.ResourcesChangeLog, "gm.attack.goal.change.log"), null);
            if (visit.Session.Object != null && visit.Session.Object.HasNormalState)
            {
                visit.Session.Object.Resources.Inc(everyAttackEffects, true);
                if(visit.Session.Object.IsBroken)
                {
                    visit.EndSession();
                }
                // Returning here keeps the session running while the object still stands.
                return;
            }
            visit.EndSession();
        }

        public override void End(GamePersonaVisit visit)
        {
            if (GameRandom.Default.IsTrue(chanceToDie))
            {
                // Set before base.End so the DIE target is already chained when the base goal
                // finishes.
                visit.CurrentTarget.NextTarget = new GamePersonaTarget(visit.StationBlock, Goals.DIE);
            }
            
            base.End(visit);
        }

        public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo)
        {
            // int.MaxValue means the session never ends by time; only TickOnSession ends it.
            return int.MaxValue;
        }
    }
}
