/*
 * Goal that interrupts another persona's running session. When choosing a target, it sometimes
 * picks the session visitor with the most time left in the block, and it is relevant only while
 * the target's session is active on an object. Starting it ends the target's session and lowers
 * patience, mood and health while adding garbage. It also records rating reasons, and if the
 * target can wait, it queues a WAIT that resumes the old target. Its own session lasts 3 to 5 time
 * units.
 */
using App.BehaviourX;
using App.DataTypes.Story.StationObject;
using App.Game.Violation;
using App.Game.Visit.Support;
using Common;
using Common.Unity;
using Common.Unity.Ext;
using Common.UX;
using System;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;

namespace App.Game.Visit.Goal
{
    [CreateAssetMenu(fileName = "BREAK_SESSION", menuName = "Persona/Goals/BreakSession")]
    public class BreakSessionStationObjectGoal : AbstractStationGoal
    {
        protected override StoryStationObject.InteractKindVariant? InteractKindVariant => StoryStationObject.InteractKindVariant.INTERACT;

        public override GamePersonaTarget DeterminateTarget(GamePersonaVisit visit)
        {
            // Sixty percent of the time, a persona in a block looks for an object with at least
            // one visitor in session. Otherwise, or when none is found, the base targeting is
            // used.
            if (visit.StationBlock != null && GameRandom.Default.IsTrue(0.6f))
            {
                var objects = visit.StationBlock.Objects.Where(objectInfo => objectInfo.SessionVisits.Count > 0 && objectInfo.SessionVisits.Count(it => it.IsVisitor) > 0);
                var oneobject = GameRandom.Default.OneOfEnumerable(objects);

                if (oneobject != null)
                {
                    // The pick is made among all session visits on that object, not only visitors,
                    // by descending SessionTimeLeft.
                    var persona = oneobject.SessionVisits.OrderByDescending(personaVisit => personaVisit.Session.SessionTimeLeft).FirstOrDefault();
                    
                    if (persona != null)
                    {
                        return new GamePersonaTarget(persona, this);
                    }
                }
            }

            return base.DeterminateTarget(visit);
        }

        public override bool IsRelevant(GamePersonaVisit visit)
        {
            var targetVisit = visit.CurrentTarget?.Visit;
            if (targetVisit != null && targetVisit.Session != null && targetVisit.Session.Activated)
            {
                return targetVisit.Session.Object != null;
            }

            return false;
        }

        protected override bool StartSession(GamePersonaVisit visit, GamePersonaVisit targetVisit)
        {
            visit.Think(new GamePersonaVisitThink(null, "shh..", 15));
            // The target's current target is saved before EndSession so it can be set as
            // NextTarget of the WAIT below.
            var oldGoalClass = targetVisit.CurrentTarget;
            targetVisit.EndSession();
            // Each adjustment applies only if the story defines that resource. Patience drops by 0
            // to 2, mood by 0 to 20, health by 0 to 10, and garbage rises by 3 to 10.
            Common.DI.Dependency.OnExists<DataTypes.Story.Story>(instance =>
            {
                if (instance.PatienceResource)
                {
                    targetVisit.Resources.Inc(instance.PatienceResource, GameRandom.Default.OneOf(-1, -1, -2, 0));
                }

                if (instance.MoodResource)
                {
                    targetVisit.Resources.Inc(instance.MoodResource, GameRandom.Default.OneOf(0, -5, -10, -10, -10, -15, -20));
                }

                if (instance.HealthResource)
                {
                    targetVisit.Resources.Inc(instance.HealthResource, GameRandom.Default.OneOf(0, -3, -5, -5, -6, -8, -10));
                }

                if (instance.GarbageResource)
                {
                    targetVisit.Resources.Inc(instance.GarbageResource, GameRandom.Default.OneOf(3, 5, 6, 7, 10));
                }
            });

            Common.DI.Dependency.OnExists<Rating.GameRating>(instance =>
            {
                // Two reasons are recorded: a general one and one suffixed with the interrupting
                // persona's race name.
                instance.SpawnByReasonsAndAdd(targetVisit, new[] {
                    "BreakSession",
                    "BreakSessionBy" + visit.Race.GetName()
                });
            });

            if (targetVisit.Nature.HasGoal(Goals.WAIT))
            {
                // The WAIT is marked important and chains back to the saved target, so the
                // interrupted persona can return to its old goal after waiting.
                targetVisit.SetTarget(new GamePersonaTarget(visit.StationBlock, GoalNeed.ONE, Goals.WAIT)
                {
                    NextTarget = oldGoalClass,
                    Important = true
                });
            }

            return base.StartSession(visit, targetVisit);
        }

        public override int GetSessionTimeFor(GamePersonaVisit visit, GamePersonaTarget target)
        {
            return GameRandom.Default.OneOf(3, 4, 5);
        }
    }
}
