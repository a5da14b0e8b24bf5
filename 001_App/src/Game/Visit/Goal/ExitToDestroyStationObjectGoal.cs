/*
 * Exit variant whose End sends the visit out with ToOut(false), and it does not call the base End.
 */
using UnityEngine;

namespace App.Game.Visit.Goal
{
    [CreateAssetMenu(menuName = "Persona/Goals/ExitToDestroy", fileName = "EXIT_TO_DESTROY")]
    public class ExitToDestroyStationObjectGoal : ExitStationObjectGoal
    {
        public override void End(GamePersonaVisit visit)
        {
            visit.ToOut(false);
        }
    }
}
