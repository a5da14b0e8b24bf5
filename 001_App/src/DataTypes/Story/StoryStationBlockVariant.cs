/*
 * A serializable variant of a station block: a pattern, an optional title, description and icon,
 * its own build and session specs, and the objects it starts with. The build, tax, production and
 * session specs are computed on each read by feeding every initial object's spec to the matching
 * Create factory. The build and session specs also get the variant's own spec appended.
 * MaxCapacity adds up the capacity of the initial objects whose session spec is not a modificator.
 */
using System;
using System.Linq;
using App.DataTypes.Story.StationObject;
using App.View.Space;
using UnityEngine;

namespace App.DataTypes.Story {
    [System.Serializable]
    public class StoryStationBlockVariant {
        [SerializeField] private string title;
        [SerializeField] private string description;
        [SerializeField] private Sprite icon;
        [SerializeField, Space] private StoryStationBlockPattern pattern;
        [SerializeField] private StoryStationObjectSessionSpec sessionModificatorSpec;
        [SerializeField] private StoryStationObjectBuildSpec buildSpec;
        [SerializeField] private StoryStationObjectInitial[] initialObjects;

        /// <summary>
        /// An empty title falls back to the pattern asset's name.
        /// </summary>
        public string Title => String.IsNullOrEmpty(title) ? pattern.name : title;

        /// <summary>
        /// An empty string is turned into null, so callers only need a null check.
        /// </summary>
        public string Description {
            get {
                if (String.IsNullOrEmpty(description)) {
                    return null;
                }
                return description;
            }
        }

        public Sprite Icon => icon;

        public StoryStationBlockPattern Pattern => pattern;

        public StoryStationObjectSessionSpec SessionModificatorSpec => sessionModificatorSpec;

        public StoryStationObjectInitial[] InitialObjects => initialObjects;

        /// <summary>
        /// Rebuilt on every read from all initial objects' build specs plus this variant's own
        /// buildSpec at the end.
        /// </summary>
        public StoryStationObjectBuildSpec BuildSpec => StoryStationObjectBuildSpec.Create(
            initialObjects
                .Select(initial => initial.StationObject.BuildSpec)
                .Append(buildSpec)
        );
        
        public StoryStationObjectTaxSpec TaxSpec => StoryStationObjectTaxSpec.Create(
            initialObjects.Select(initial => initial.StationObject.TaxSpec)
        );

        public StoryStationObjectProductionSpec ProductionSpec => StoryStationObjectProductionSpec.Create(
            initialObjects.Select(it => it.StationObject.ProductionSpec)
        );

        /// <summary>
        /// Only the session spec gets the variant's sessionModificatorSpec appended; the tax and
        /// production specs come from initial objects alone.
        /// </summary>
        public StoryStationObjectSessionSpec SessionSpec => StoryStationObjectSessionSpec.Create(
            initialObjects.Select(it => it.StationObject.SessionSpec)
                .Append(sessionModificatorSpec)
        );

        /// <summary>
        /// Example: two regular initial objects with MaxCapacity 2 and 3 plus one modificator give
        /// 5, because the modificator is filtered out.
        /// </summary>
        public int MaxCapacity => initialObjects.Where(it => !it.StationObject.SessionSpec.Modificator).Sum(it => it.StationObject.MaxCapacity);
    }
}
