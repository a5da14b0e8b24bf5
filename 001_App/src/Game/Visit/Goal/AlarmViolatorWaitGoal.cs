/*
 * Manual goal for a persona that waits beside a target still on the station while that target
 * pursues ALARM_CRIME. When the wait ends, the persona gets an "Arrested" trait and the violator
 * manager marks the violator found, but only if a wanted record exists. Its session lasts one time
 * unit.
 */
using App.BehaviourX;
using App.Game.Violation;
using Common;
using App.Game.Visit.Support;
using Common.DI;
using Common.Unity;
using UnityEngine;

namespace App.Game.Visit.Goal
{
    [CreateAssetMenu(fileName = "ALARM_VIOLATOR_WAIT", menuName = "Persona/Goals/AlarmViolatorWait")]
    public class AlarmViolatorWaitGoal : AbstractStationGoal
    {
        public override bool Manually => true;

        public override bool IsRelevant(GamePersonaVisit visit)
        {
            // Both conditions read the target's visit, so a target without a visit or without its
            // own current target yields false.
            return visit.CurrentTarget?.Visit?.State == GamePersonaVisitState.ON_STATION && visit.CurrentTarget?.Visit?.CurrentTarget?.Goal == Goals.ALARM_CRIME;
        }

        public override void End(GamePersonaVisit visit)
        {
            // The lookup runs through the violator manager dependency, and a null result skips
            // both the trait and the marking step.
            var wanted = Deps.ViolatorManager.Apply(de => de.FindWanted(visit));
            if (wanted != null)
            {
                visit.Nature.AddTrait("Arrested", visit, 0);
                Deps.ViolatorManager.OnExists(instance =>
                {
                    instance.MarkAsFoundViolator(wanted);
                });
            }

            base.End(visit);
        }

        public override int GetSessionTimeFor(GamePersonaVisit visit, GamePersonaTarget target)
        {
            return 1;
        }
    }
}
