/*
 * Turns names in the "station-object" group into sprites by asking the story universe, reached
 * through Deps, for the station object with that name.
 */
using App.DataTypes.Story;
using App.DataTypes.Story.StationObject;
using Common.GFX;
using Common.Unity;
using Common.Unity.Attributes;
using UnityEngine;
using Deps = App.Deps;

namespace App.GFX.IconPackSearchers {
    [CreateAssetMenu(menuName = "GFX/IconPackSearcher/StationObjectPackSearcher", fileName = "StationObjectPackSearcher")]
    public class StationObjectPackSearcher : AbstractIconPackSearcher {
        public override string Group => "station-object";

        public override Sprite Get(string nm) {
            // The story universe must be available through Deps when Get runs. An unknown name
            // returns null instead of a sprite.
            var stationObject = Deps.StoryUniverse.Get.GetStationObject(nm);

            return (stationObject != null) ? stationObject.Sprite : null;
        }
    }
}
