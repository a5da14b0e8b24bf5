/*
 * Subclass of the worker visit controller that adds no members of its own.
 */
namespace App.Game.AI
{
    public class PoliceStationVisitController : WorkerStationVisitController
    {
        public PoliceStationVisitController(GamePersonaVisit visit) : base(visit)
        {
        }
    }
}
