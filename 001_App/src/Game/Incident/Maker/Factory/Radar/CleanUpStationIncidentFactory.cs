/*
 * Builds a radar incident that clears away scattered trash on the station and restores the bins.
 * Produce needs a current radar cycle, a configured resource, non-empty type lists and at least
 * five trash objects. The begin action then destroys that trash and sets the Strength of each
 * working bin to its maximum.
 */
using System.Linq;
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using App.Game.Act;
using Common.Ext;
using Common.Types;
using Common.UX;
using UnityEngine;

namespace App.Game.Incident.Maker.Factory.Radar
{
    [CreateAssetMenu(fileName = "CleanUpStationIncidentFactory",
        menuName = "Game/IncidentFactory/CleanUpStationIncidentFactory")]
    public class CleanUpStationIncidentFactory : AbstractIncidentFactory
    {
        /// <summary>
        /// These asset-configured values say which resource marks an object as trash, which object
        /// types count as trash and which types count as bins; an empty list or a missing resource
        /// stops production.
        /// </summary>
        [SerializeField]
        private StoryResource garbageResource = default!;

        [SerializeField]
        private StoryStationObject[] trashObjects = default!;

        [SerializeField]
        private StoryStationObject[] trashBins = default!;

        public override Category[] Categories { get; } = {
            Category.ALL_STATION_OBJECTS
        };

        public override int AmountPer100 { get; } = 10;

        public override IncidentProductionResult Produce()
        {
            if (Deps.Radar.GetOrDefault?.CurrentCycle == null)
            {
                return IncidentProductionResult.NotMade();
            }

            if (trashBins.Length == 0 || trashObjects.Length == 0 || garbageResource == null)
            {
                return IncidentProductionResult.NotMade();
            }

            var trashStationObjects = Deps.SpaceStation.GetOrDefault
                ?.AllObjects
                .Where(obj => obj.Resources.Has(garbageResource))
                .Where(obj => trashObjects.Contains(obj.Type))
                .ToArray();

            // Fewer than five trash objects, for example four, produces no incident; a null result
            // means no station was available.
            if (trashStationObjects == null || trashStationObjects.Length < 5)
            {
                return IncidentProductionResult.NotMade();
            }

            // Only bins in NORMAL state are refilled; finding none still lets the incident be
            // made, because only the trash count gates it.
            var trashBinsObjects = Deps.SpaceStation.GetOrDefault
                ?.AllObjects
                .Where(obj => trashBins.Contains(obj.Type))
                .Where(obj => obj.State == GameSpaceStation.StationObjectInfoState.NORMAL)
                .ToArray();
            
            return IncidentProductionResult.Made(new GameIncident
            {
                Icon = "ui@broom-condensed",
                Title = L18N.T("gm.incident.clean.up.station.title"),
                SubTitle = L18N.T("gm.incident.clean.up.station.subtitle"),
                BeginAction = new GameAction
                {
                    CustomAction = () =>
                    {
                        trashStationObjects.ForEach(info =>
                        {
                            // Each trash object goes through the full destroy sequence, start then
                            // end, with withoutProfit set to true on the end step.
                            info.StartDestroy();
                            info.EndDestroy(withoutProfit: true);
                        });
                        
                        trashBinsObjects.ForEach(info =>
                        {
                            if (info.Resources.TryGet(StoryResource.Strength, out var resource))
                            {
                                resource.Set(
                                    info.Resources.GetMax(StoryResource.Strength)
                                );
                            }
                        });
                    }
                }
            });
        }
    }
}
