/*
 * Exposes the trying-inspection incident makers configured on the current Story dependency, and
 * falls back to an empty array through the Apply default argument.
 */
using App.DataTypes.Story;
using Common.DI;
using System;

namespace App.Game.Incident
{
    public static class GameTryingInspectionIncidentMakers
    {
        /// <summary>
        /// Evaluated on every access rather than cached, so it reflects whichever Story is current
        /// at that moment.
        /// </summary>
        public static Incident.TryingInspection.AbstractTryingInspectionIncidentMaker[] All =>
            Deps.Story.Apply(
                new DependencyExistsApplyHandle<Incident.TryingInspection.AbstractTryingInspectionIncidentMaker[], DataTypes.Story.Story>(
                    story => story.TryingInspectionIncidentMakers),
                Array.Empty<Incident.TryingInspection.AbstractTryingInspectionIncidentMaker>());
    }
}
