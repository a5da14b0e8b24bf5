/*
 * Named sprite lookup over a serialized icon array, with a per-instance cache filled on first use.
 * An exact name match comes from the cache; otherwise a case-insensitive scan runs and its result
 * is cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Unity.Ext;
using JetBrains.Annotations;
using UnityEngine;

namespace Common.GFX
{
    [CreateAssetMenu(menuName = "Create IconPack", fileName = "IconPack", order = 0)]
    [PublicAPI]
    public class IconPack : ScriptableObject
    {
        private readonly IDictionary<string, Sprite> _cache = new Dictionary<string, Sprite>();

        [SerializeField] private string group = "common";
        [SerializeField] private string assetDirectory = "Sprites/Icons";

        [Space]
        [SerializeField] private Sprite[] icons;

        public string Group => group;

        public Sprite[] Icons => icons;

        public bool Has(string nm)
        {
            return Get(nm) != null;
        }

        public Sprite Get(string nm)
        {
            if (nm == null)
                return null;
            // Filled once from icons while the cache is empty; with duplicate names the later
            // sprite wins. Icons added after that are found only through the fallback scan.
            if (_cache.Count == 0)
            {
                foreach (var sprite in icons)
                {
                    if (sprite != null)
                    {
                        _cache[sprite.GetName()] = sprite;
                    }
                }
            }

            if (_cache.TryGetValue(nm, out var res))
                return res;

            // Fallback ignores case. Its result, null included, is stored under the requested
            // name, so repeated misses do not rescan.
            res = icons.Where(it => it != null).FirstOrDefault(it => string.Equals(it.GetName(), nm, StringComparison.OrdinalIgnoreCase));
            _cache[nm] = res;

            return res;
        }
    }
}
