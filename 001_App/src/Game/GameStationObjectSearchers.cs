/*
 * Extension queries that pick station objects near a visit to serve as producers or storages of a
 * resource, filtering the nearby items lazily.
 */
using System.Collections.Generic;
using System.Linq;
using App.BehaviourX;

namespace App.Game {
    public static class GameStationObjectSearchers {
        
        /// <summary>
        /// Keeps enabled producers of the resource that do not also store it and are idle or more
        /// than 15 away. When needResourceToCharge is 0.001 or more, each must also satisfy Has for
        /// the resource sized to the visit's maximum, or report a value factor of at least 0.75.
        /// </summary>
        public static IEnumerable<GameSpaceStation.StationObjectInfoItem> FindNearProducersFor(this GameSpaceStation.StationBlockInfo context, GamePersonaVisit visit, GameResource needResourceToProduce , float needResourceToCharge = 0 ) {
            var chargeResource = new GameResource(needResourceToProduce.Type, visit.Resources.GetMax(needResourceToProduce.Type));

            return context.FindNearObjectItemsFor( visit )
                .Where( info => !info.ObjectInfo.Disabled && (!info.ObjectInfo.IsBusy || info.Distance > 15) && !info.ObjectInfo.IsStorageFor(needResourceToProduce.Type) )
                .Where( info => needResourceToCharge < 0.001f || (info.ObjectInfo.Resources.Has(chargeResource, needResourceToCharge) || info.ObjectInfo.Resources.GetValueFactor(chargeResource) >= 0.75f ) )
                .Where(info => info.ObjectInfo.IsProducerFor(needResourceToProduce));
        }
        
        /// <summary>
        /// Same filters for storages of the type, without the 0.75 fallback.
        /// </summary>
        public static IEnumerable<GameSpaceStation.StationObjectInfoItem> FindNearStoragesFor(this GameSpaceStation.StationBlockInfo context, GamePersonaVisit visit, GameResource needResourceToStorage , float needResourceToCharge = 0 ) {
            var chargeResource = new GameResource(needResourceToStorage.Type, visit.Resources.GetMax(needResourceToStorage.Type));

            return context.FindNearObjectItemsFor( visit )
                .Where( info => !info.ObjectInfo.Disabled && (!info.ObjectInfo.IsBusy || info.Distance > 15) && info.ObjectInfo.IsStorageFor(needResourceToStorage.Type) )
                .Where( info => needResourceToCharge < 0.001f || info.ObjectInfo.Resources.Has(chargeResource, needResourceToCharge) );
        }
    }
}
