/*
 * Goal in which a persona pairs with a same-race persona calling with CALL_TO_BREAD and produces
 * one new persona of that race. Targeting prefers such a caller in the same block. Relevance
 * refuses a persona that is itself the partner of another's session. On End, a new visit is
 * created through the universe's migration, accepted, and started on the BORN goal aimed at the
 * partner, and then the partner's session is ended.
 */
using App.BehaviourX;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Visit.Support;
using Common;
using Common.Unity;
using Common.UX;
using Newtonsoft.Json.Linq;
using System.Linq;
using UnityEngine;

namespace App.Game.Visit.Goal
{
    [CreateAssetMenu(fileName = "BREAD", menuName = "Persona/Goals/Bread")]
    public class BreedStationGoal : AbstractStationGoal
    {
        protected override StoryStationObject.InteractKindVariant? InteractKindVariant => StoryStationObject.InteractKindVariant.INTERACT;

        public override GamePersonaTarget DeterminateTarget(GamePersonaVisit visit)
        {
            // Seventy percent of the time, the first same-race caller in the block is targeted
            // directly. Otherwise the base targeting is used.
            if (visit.StationBlock != null && GameRandom.Default.IsTrue(0.7f))
            {
                var persona = visit.StationBlock.FindVisits().FirstOrDefault(personaVisit => personaVisit.Race == visit.Race && personaVisit.CurrentTarget?.Goal == Goals.CALL_TO_BREAD);

                if (persona != null)
                {
                    return new GamePersonaTarget(persona, this);
                }
            }

            return base.DeterminateTarget(visit);
        }

        public override bool Begin(GamePersonaVisit visit, GamePersonaTarget target)
        {
            visit.Think(new GamePersonaVisitThink(null, RichTexts.Icon("heart-love"), 15));
            return base.Begin(visit, target);
        }

        public override void End(GamePersonaVisit visit)
        {
            visit.Think(new GamePersonaVisitThink(null, RichTexts.Icon("male-sign") + " " + RichTexts.Icon("female-sign"), 35));

            if (Common.DI.Dependency.TryGet<GameUniverse>(out var universe))
            {
                // A queue item for one persona of the breeder's race is built, and only the first
                // returned visit is started.
                var visitItem = new global::DataTypes.Story.StoryVisitQueueItem(visit.Race, 1);
                var persona = universe.Migration.NewVisits(visitItem).FirstOrDefault();
                if (persona != null)
                {
                    universe.Migration.StartAcceptedVisit(persona);
                    // The newborn's BORN session targets the partner's visit, not the breeder's.
                    persona.StartSession(new GamePersonaTarget(visit.CurrentTarget.Visit, Goals.BORN));
                }

                // The partner's session is ended whenever the universe exists, even if no new
                // persona was produced.
                visit.CurrentTarget?.Visit?.EndSession(false);
            }

            base.End(visit);
        }

        public override bool IsRelevant(GamePersonaVisit visit)
        {
            var targetVisit = visit.CurrentTarget?.Visit;

            // If another persona in the block already has a session aimed at this one, this
            // persona is acting as a partner, and the goal is refused so the pair do not both run
            // it.
            if (visit.StationBlock != null && visit.StationBlock.FindVisits()
                .Where(personaVisit => personaVisit != visit)
                .Any(personaVisit => personaVisit.Session?.Visit == visit))
            {
                return false;
            }

            return targetVisit?.CurrentTarget?.Goal == Goals.CALL_TO_BREAD;
        }

        public override int GetSessionTimeFor(GamePersonaVisit visit, GamePersonaTarget target)
        {
            // The pairing session lasts 6, 8, 10 or 12 time units.
            return GameRandom.Default.OneOf(6, 8, 10, 12);
        }
    }
}
