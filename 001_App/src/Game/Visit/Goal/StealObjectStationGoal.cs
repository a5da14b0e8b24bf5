/*
 * Models theft by a visitor. IsAvailableNowFor refuses arrested or kicked-out visitors, rolls the
 * visit's StealChance (default 0.1) and only then asks the base goal. DeterminateNeed steers the
 * visitor to storage or producer objects that hold one of their own resources at 10% fill or more.
 * A session of 10 to 20 there ends in EndSession taking a random share of one such resource,
 * posting a notification and registering a crime. DoingAtNight adds a separate night theft across
 * the whole station, reported as one notification.
 */
using System.Linq;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.DataTypes.Trait;
using App.Game.Notification;
using Common;
using Common.DI;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Visit.Goal
{
    [CreateAssetMenu(fileName = "STEAL", menuName = "Persona/Goals/Steal")]
    public class StealObjectStationGoal : AbstractStationGoal
    {
        public override int Weight => 5000;

        public override bool NoFee => true;

        public override bool CanUseBusyObjects => true; 
        
        protected override StoryStationObject.InteractKindVariant? InteractKindVariant => 
            StoryStationObject.InteractKindVariant.INTERACT;
        
        public override void DoingAtNight(GamePersonaVisit visit)
        {
            base.DoingAtNight(visit);
            if (visit.IsArrested || visit.IsKickedOut) return;
            bool fired = false;
            GameResources stealResources = new GameResources();
            Deps.SpaceStation.OnExists(instance =>
            {
                // Each qualifying object rolls twice the visit's StealChance, so the default gives
                // 0.2 per object per night.
                float probability = visit.GetDataFloat("StealChance", 0.1f);
                foreach (GameSpaceStation.StationObjectInfo it in instance.AllObjects)
                {
                    // Here an object must be both a storage and a producer, unlike
                    // DeterminateNeed, which accepts either.
                    if (it.IsStorage() && it.IsProducer() && GameRandom.Default.IsTrue(probability * 2))
                    {
                        // Takes the first resource, in random order, that is at least 15% full and
                        // that the object stores or produces.
                        var resourceToThief = it.Resources.Randomized().FirstOrDefault(rs =>
                        {
                            if (it.Resources.GetValueFactor(rs) >= 0.15f)
                            {
                                return it.IsStorageFor(rs.Type) || it.IsProducerFor(rs.Type);
                            }
                            return false;
                        }
                        );
                        if (resourceToThief != null)
                        {
                            // At most 30 per object per night; a resource holding 12 loses all 12.
                            int stealValue = Mathf.Min(resourceToThief.Value, 30);
                            resourceToThief.Dec(stealValue, it.Resources);
                            stealResources.Inc(resourceToThief.Type, stealValue);
                            fired = true;
                        }
                    }
                }
            });
            // All night thefts are summed into one notification; a night with none posts nothing.
            if (stealResources.IsNotEmpty())
            {
                var notification = new GameNotification();
                notification.Message = L18N.T("gm.notification.steal.happens",
                    RichTexts.Links(stealResources, "  "));
                GM.Notify(notification);
            }
        }

        public override bool IsAvailableNowFor(GamePersonaVisit visit)
        {
            if (visit.IsArrested || visit.IsKickedOut) return false;
            float probability = visit.GetDataFloat("StealChance", 0.1f);
            if (!GameRandom.Default.IsTrue(probability)) return false;
            return base.IsAvailableNowFor(visit);
        }

        public override GoalNeed DeterminateNeed(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo, int step, int distance)
        {
            if (objectInfo.IsStorage() || objectInfo.IsProducer())
            {
                foreach (GameResource rs in objectInfo.Resources)
                {
                    // Resources below 10% fill do not attract the thief; objects without a match
                    // fall back to the base need.
                    if (objectInfo.Resources.GetValueFactor(rs) < 0.1f) continue;
                    if (objectInfo.IsStorageFor(rs.Type) || objectInfo.IsProducerFor(rs.Type))
                    {
                        return GoalNeed.OfDistance(distance);
                    }
                }
            }
            return base.DeterminateNeed(visit, objectInfo, step, distance);
        }

        public override void EndSession(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo stationObjectInfo)
        {
            foreach (GameResource res in stationObjectInfo.Resources.Randomized())
            {
                if (stationObjectInfo.IsProducerFor(res) || stationObjectInfo.IsStorageFor(res.Type))
                {
                    // The thought is posted for each matching resource checked, including ones
                    // that turn out to yield nothing, until one is stolen.
                    visit.Think(new GamePersonaVisitThink(
                        null,
                        RichTexts.Icon("screws-nuts-bolts") + " " 
                        + L18N.T_RandomOfSerial("gm.visit.goal.steal.end", 1), 
                            15));
                    // Duplicated entries weight the pick, so 0.3 comes up 3 times in 11. Example:
                    // 50 held at 0.2 gives 10.
                    int stealRes = Mathf.RoundToInt(
                        res.Value * GameRandom.Default.OneOf(
                             0.6f, 0.5f, 0.4f, 0.4f, 0.3f, 0.3f, 0.3f,
                            0.2f, 0.2f, 0.1f, 0.1f
                        )
                    );
                    if(stealRes > 0)
                    {
                        // Any positive theft is raised to at least 10: 20 held at 0.1 rounds to 2
                        // and becomes 10, while 0 held rounds to 0 and is skipped.
                        if (stealRes < 10) stealRes = 10;
                        GM.Notify(new GameNotification()
                        {
                            Message = L18N.T("notification.steal.happens") 
                                                            + " " + RichTexts.Link(
                                                                new GameResource(res.Type, -stealRes), 
                                                                false)
                        });
                        // A crime is registered only when something is actually taken.
                        Deps.ViolatorManager.OnExists(instance => instance.RegisterCrime(visit, this));
                        res.Dec(stealRes, stationObjectInfo.Resources);
                        // At most one resource is stolen per session.
                        break;
                    }
                   
                }
            }
            
            base.EndSession(visit, stationObjectInfo);
        }

        public override int GetSessionTimeFor(GamePersonaVisit visit, GameSpaceStation.StationObjectInfo objectInfo)
        {
            return GameRandom.Default.Range(10, 20);
        }
    }
}
