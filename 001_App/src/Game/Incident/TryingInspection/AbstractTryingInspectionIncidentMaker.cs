/*
 * Base asset for trying-inspection incidents: Make decides whether to fire for a visit, and
 * per-visit flags are stored in the visit's data, keyed by the concrete class's full name.
 */
using UnityEngine;

namespace App.Game.Incident.TryingInspection
{
    public abstract class AbstractTryingInspectionIncidentMaker : ScriptableObject
    {
        public abstract bool Make(GamePersonaVisit visit);

        protected void MarkAsUsed(GamePersonaVisit visit)
        {
            // Because the key is the runtime type's full name, each subclass has its own flag.
            string className = GetType().FullName;
            visit.SetData(className, true);
        }

        protected bool IsMarkedAsUsed(GamePersonaVisit visit)
        {
            string className = GetType().FullName;
            return (bool) visit.GetData(className, false);
        }
    }
}
