/*
 * Global icon lookup over a single IconPacks asset loaded from Resources on first use. It checks
 * group-specific searchers first and then the plain packs.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using UnityEngine;

namespace Common.GFX
{
    public class IconPacks : ScriptableObject
    {
        [SerializeField] private IconPack[] packs;
        [SerializeField] private AbstractIconPackSearcher[] packSearchers;

        public IconPack[] Packs
        {
            get => packs;
            set => packs = value;
        }

        public AbstractIconPackSearcher[] PackSearchers
        {
            get => packSearchers;
            set => packSearchers = value;
        }

        /// <summary>
        /// Loaded lazily by Get and reset at subsystem registration, so each play session reloads
        /// the asset.
        /// </summary>
        private static IconPacks _iconPacks;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ReloadDomain()
        {
            _iconPacks = null;
        }
        
        [PublicAPI]
        public static Sprite Get(string nm, string group = null)
        {
            // A name of the form "group@name" carries its own group: "ui@close" searches group
            // "ui" for "close". Parts after a second '@' are ignored.
            if (group == null && nm != null && nm.Contains("@"))
            {
                var parts = nm.Split("@");
                nm = parts[1];
                group = parts[0];
            }
            if (_iconPacks == null)
            {
                _iconPacks = Resources.Load<IconPacks>("IconPacks");
                if (_iconPacks == null)
                {
                    Debug.LogError($"Failed to load Resources/IconPacks.asset");
                    return null;
                }
            }

            // A searcher whose group matches, ignoring case, takes precedence and its answer is
            // final, even when it is null.
            if (!string.IsNullOrEmpty(@group))
            {
                var searcher = _iconPacks.PackSearchers.FirstOrDefault(pack => string.Equals(pack.Group, @group, StringComparison.OrdinalIgnoreCase));
                if (searcher != null)
                {
                    return searcher.Get(nm);
                }
            }
            // Here the group comparison is case-sensitive. A null group searches every pack, an
            // empty group only packs whose group is empty, and the first non-null sprite wins.
            return _iconPacks.packs
                .Where(pack => @group == null || string.Equals(@group, pack.Group))
                .Select(pack => pack.Get(nm))
                .FirstOrDefault(it=> it!=null);
        }
    }
}
