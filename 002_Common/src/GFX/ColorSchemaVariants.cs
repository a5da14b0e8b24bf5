/*
 * Maps a source palette In to replacement palettes in Out, matched by position, and picked per
 * schema through a selected index. It also holds a flag that lets matching ignore alpha.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Common.GFX
{
    [Serializable]
    public class ColorSchemaVariants
    {
        [SerializeField] private List<Color> @in = new List<Color>();
        [SerializeField] private List<ColorSchemaVariant> @out = new List<ColorSchemaVariant>();

        /// <summary>
        /// When true, matching compares only RGB and the recoloured pixel keeps its own alpha.
        /// </summary>
        [SerializeField]
        private bool alphaIgnored;

        private Color32[] in32;
        public bool AlphaIgnored => alphaIgnored;
        public List<Color> In => @in;
        public List<ColorSchemaVariant> Out => @out;
        public Color32[] In32
        {
            get
            {
                // The cache uses the same count-only check as ColorSchemaVariant.Out32, so
                // in-place edits need ClearCache.
                if (in32 != null && in32.Length == @in.Count)
                {
                    return in32;
                }
                var inCount = In.Count;
                var temp = new Color32[inCount];
                for (var i = 0; i < inCount; i++)
                {
                    temp[i] = In[i];
                }

                return in32 = temp;
            }
        }
        
        public ColorSchemaVariants()
        {
        }

        public ColorSchemaVariants(List<Color> @in, List<ColorSchemaVariant> @out)
        {
            this.@in = @in;
            this.@out = @out;
        }

        /// <summary>
        /// Convenience for a variant set that has a single replacement palette.
        /// </summary>
        public ColorSchemaVariants(List<Color> @in, ColorSchemaVariant @out)
        {
            this.@in = @in;
            this.@out = new List<ColorSchemaVariant>() { @out};
        }

        /// <summary>
        /// Drops the cached In copy and every Out palette's copy; call it after changing colours
        /// without changing the list lengths.
        /// </summary>
        public void ClearCache()
        {
            @in32 = null;
            if (@out != null)
            {
                foreach (var colorSchemaVariant in @out)
                {
                    colorSchemaVariant.ClearCache();
                }
            }
        }
    }
}
