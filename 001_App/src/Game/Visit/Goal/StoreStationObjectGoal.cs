/*
 * Has a visitor deposit a carried resource into a station object's storage, with the resource
 * named by the current target's Argument. IsRelevant drops the goal when the object is not in its
 * normal state, is disabled, or the visitor carries none of the resource. GetOverridedTargetAtFind
 * returns null instead of the base override when the visitor's stock fails the half-of-capacity
 * check. EndSession moves as much of each carried resource as the object has room for and leaves
 * the rest with the visitor.
 */
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Visit.Support;
using App.View;
using Common;
using Common.DI;
using Common.Ext;
using Common.Types;
using UnityEngine;

namespace App.Game.Visit.Goal
{

    [CreateAssetMenu(fileName = "STORE", menuName = "Persona/Goals/Store")]
    public class StoreStationObjectGoal : AbstractStationObjectWorkGoal
    {
        private readonly Inject<Story> story;

        public override bool Manually => true;

        public override ObjectAnimationState? InteractObjectAnimationState => null;

        public override bool IsRelevant(GamePersonaVisit visit)
        {
            var targetObject = visit.CurrentTarget.Object;
            // A null target object passes these two checks and is left to the resource test and
            // the base goal.
            if (targetObject != null && !targetObject.HasNormalState) return false;
            if (targetObject?.Disabled == true) return false;
            var storageResource = StoryResource.ByName(visit.CurrentTarget?.Argument);
            // A name that does not resolve or a resource the visitor lacks makes the goal
            // irrelevant, and so does a stock of zero or less.
            if(visit.Resources.TryGet(storageResource, out var storageResourceConsumer))
            {
                if (storageResourceConsumer.Value <= 0)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return base.IsRelevant(visit);    
        }


        private GamePersonaTarget FindLoadTarget(GamePersonaVisit visit, GameResource needResourceToLoad, GameSpaceStation.StationObjectInfo forObject)
        {
            GameSpaceStation.StationObjectInfo nearObjectInfo = null;
            


            foreach (GameSpaceStation.StationObjectInfoItem objectInfoItem in GameStationObjectSearchers.FindNearProducersFor(forObject.Block, visit, needResourceToLoad, 0.5f))
            {
                if (nearObjectInfo == null)
                {
                    nearObjectInfo = objectInfoItem.ObjectInfo;
                }
                else
                {
                    if (nearObjectInfo.Block != objectInfoItem.ObjectInfo.Block) break;
                    int currentCapacity = nearObjectInfo.Resources.TryGet(needResourceToLoad, out var rs) ? rs.Value : 0;
                    int newCapacity = objectInfoItem.ObjectInfo.Resources.TryGet(needResourceToLoad, out var newRs)
                        ? newRs.Value
                        : 0;
                    if (newCapacity > currentCapacity)
                    {
                        nearObjectInfo = objectInfoItem.ObjectInfo;
                    }
                }
            }

            if (nearObjectInfo != null)
            {
                return new GamePersonaTarget(nearObjectInfo, Goals.LOAD);
            }

            return null;
        }

        public override GamePersonaTarget GetOverridedTargetAtFind(GamePersonaVisit visit, GamePersonaTarget currentTarget)
        {
            if (currentTarget.Object != null)
            {
                var capacity = currentTarget.Object.Resources;
                StoryResource? storeResource = null;
                if(currentTarget.Argument != null)
                {
                    storeResource = StoryResource.ByName(currentTarget.Argument);
                }
                // No argument, or a name that does not resolve, gives null before capacity is
                // checked.
                if (storeResource == null) return null;
                int max = capacity.GetMax(storeResource);
                var neededResourceStack = new GameResource(storeResource, max);
                // The stack asks for the object's full capacity of that resource, and Has is
                // called with factor 0.5; when the check fails, the base override is skipped.
                if (!visit.Resources.Has(neededResourceStack, 0.5f))
                {
                    return null;
                }
            }
            // Targets without an object skip the capacity check entirely.
            return base.GetOverridedTargetAtFind(visit, currentTarget);
        }

        [System.Obsolete("See GameDroneDispatchSystem")]
        public override GoalNeed DeterminateNeed(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo, int step, int distance)
        {
            // Broken or disabled objects never need storing.
            if (objectInfo.IsBroken || objectInfo.Disabled) return GoalNeed.NONE;

            // Looks for a stored resource that is neither UsedOnlyForMax nor Unnecessary and is
            // under 99% full; any match gives GoalNeed.ONE.
            var storingResource = objectInfo.Resources
                .Filtered(rs => objectInfo.IsStorageFor(rs.Type))
                .Filtered(resource =>
                    !resource.Type.UsedOnlyForMax && !resource.Type.Unnecessary &&
                    objectInfo.Resources.GetValueFactor(resource) < 0.99f)
                .FirstOrDefault();
            if (storingResource != null)
            {
                return GoalNeed.ONE;
            }
            return base.DeterminateNeed(visit, objectInfo, step, distance);
        }
        
        public override void EndSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo sessionObjectInfo)
        {
            if (sessionObjectInfo != null)
            {
                foreach (var rs in visit.Resources)
                {
                    // Resources with an infinite maximum, and ones the object does not hold, stay
                    // with the visitor.
                    if (!rs.Type.MaxInfinity && sessionObjectInfo.Resources.TryGet(rs.Type, out var stationResource))
                    {
                        // Example: an object with max 100 holding 70 and a visitor carrying 50
                        // give accepted = min(30, 50) = 30, so the object reaches 100 and the
                        // visitor keeps 20.
                        int accepted = Mathf.Min(
                            sessionObjectInfo.Resources.GetMax(rs.Type) - stationResource.Value,
                            rs.Value
                        );
                        if (accepted > 0)
                        {
                            // The floating text is built from the carried stack before the
                            // transfer, slides up over 2 and is destroyed after 1.75; the visit
                            // must implement IWithHudPositions for the cast.
                            HUDTextView.Create("StoreGoalEnd")
                                .From(rs, false)
                                .ShowAt((IWithHudPositions) visit, Vector2.zero)
                                .SlideUp(2f)
                                .AutoDestroy(1.75f);
                            sessionObjectInfo.Resources.Inc(rs.Type, accepted);
                            rs.Dec(accepted, visit.Resources);
                        }
                    }
                }
            }
            // A null session object skips the transfer but still runs the base EndSession.
            base.EndSession(visit, sessionObjectInfo);
        }
    }
}
