/*
 * One replacement palette: a serialized colour list read by position, plus a lazily built Color32
 * copy for the byte-exact recolour path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Common.GFX
{
    [Serializable]
    public class ColorSchemaVariant
    {
        [SerializeField] private List<Color> @out = new List<Color>();
        private Color32[] out32;
        public List<Color> Out => @out;
        public Color32[] Out32
        {
            get
            {
                // The copy is rebuilt only when the count differs, so a colour edited in place
                // keeps its stale cached value until ClearCache is called.
                if (out32 != null && out32.Length == @out.Count)
                {
                    return out32;
                }
                var outCount = Out.Count;
                var temp = new Color32[outCount];
                for (var i = 0; i < outCount; i++)
                {
                    // The implicit Color-to-Color32 conversion turns each 0..1 float channel into
                    // a byte.
                    temp[i] = Out[i];
                }

                return out32 = temp;
            }
        }
        
        public ColorSchemaVariant()
        {
        }

        public ColorSchemaVariant(List<Color> @out)
        {
            this.@out = @out;
        }

        public void ClearCache()
        {
            out32 = null;
        }
    }
}
