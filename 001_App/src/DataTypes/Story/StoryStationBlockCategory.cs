/*
 * A ScriptableObject asset for a station block category: a localized title, a description, an icon
 * and an ordered list of station objects. GetSortingOrderOf turns an object's position in that
 * list into a sort key and remembers each answer.
 */
using System.Collections.Generic;
using Common.Types;
using UnityEngine;
using App.DataTypes.Story.StationObject;

namespace App.DataTypes.Story {
    [CreateAssetMenu(fileName = "Category", menuName = "Story/Station Block Category", order = 22)]
    public class StoryStationBlockCategory : ScriptableObject {
        [SerializeField] private string title;
        [SerializeField, TextArea] private string description;
        [SerializeField] private Sprite icon;
        [SerializeField] private StoryStationObject[] objects;

        /// <summary>
        /// Filled lazily by GetSortingOrderOf and never cleared here. Answers stay as first
        /// computed even if the objects array is edited later.
        /// </summary>
        private IDictionary<StoryStationObject, int> sortingOrderCache = new Dictionary<StoryStationObject, int>();

        public string Title => L18N.T(string.IsNullOrEmpty(title) ? name : title);

        public string Description => description;

        public Sprite Icon => icon;

        public StoryStationObject[] Objects => objects;

        /// <summary>
        /// An asset named "Power Units" gets the key "station.block.category.power.units" when its
        /// title is blank.
        /// </summary>
        private void OnValidate() {
            if (string.IsNullOrWhiteSpace(title)) {
                title = "station.block.category." + name.ToLowerInvariant().Replace(" ", ".").Replace("(", "").Replace(")", "");
            }
        }

        /// <summary>
        /// With objects [A, B, C], B returns 1 and that is cached. An object not in the list
        /// returns def, and that def is cached too, so a later call for the same object with a
        /// different def still returns the first one.
        /// </summary>
        public int GetSortingOrderOf(StoryStationObject obj, int def = 0) {
            if (sortingOrderCache.TryGetValue(obj, out int cache)) {
                return cache;
            }
            for (var i = 0; i < objects.Length; i++) {
                if (objects[i] == obj) {
                    sortingOrderCache[obj] = i;
                    return i;
                }
            }
            sortingOrderCache[obj] = def;
            return def;
        }
    }
}
