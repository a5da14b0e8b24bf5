/*
 * Holds color-replacement groups, each pairing input colors with several output lists, and the
 * output index chosen for each group, where -1 means none. Every change of selection clears the
 * cached key. The key joins each group's input hashes with its chosen output hashes, so schemas
 * with equal colors and selections give equal keys. Merge flattens several schemas into one group.
 */
using System.Collections.Generic;
using System.Text;
using Common.Ext;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Common.GFX
{
    public class ColorSchema
    {
        private readonly ColorSchemaVariants[] variants;
        /// <summary>
        /// Parallel to variants: entry i indexes variants[i].Out.
        /// </summary>
        private int[] selectedVariants;

        public ColorSchemaVariants[] Variants { get => variants; }
        public int[] SelectedVariants { get => selectedVariants; }

        private string _cacheKey;
        /// <summary>
        /// Built lazily and reused until cleared. Select, SelectFirst, LoadSelectedVariants and
        /// Randomize clear it.
        /// </summary>
        public string CacheKey
        {
            get
            {
                if (this._cacheKey != null)
                {
                    return this._cacheKey;
                }

                var s = new StringBuilder();
                int i = 0;
                foreach (var v in Variants)
                {
                    if (v.AlphaIgnored)
                    {
                        s.Append("ig.a:");
                    }
                    s.Append("in:");
                    foreach (var c1 in v.In)
                    {
                        s.Append(c1.ToNonCollisionHash()).Append(';');
                    }
                    s.Append("out:");
                    
                    // The counter moves on before the continue below, so later groups still read
                    // their own selection; a group at -1 adds "out:none;" after its inputs.
                    int sel = this.SelectedVariants[i++];
                    if (sel < 0)
                    {
                        s.Append("none;");
                        continue;
                    }
                    var o = v.Out[sel];
                    foreach (var c2 in o.Out)
                    {
                        s.Append(c2.ToNonCollisionHash()).Append(';');
                    }
                }
                return (_cacheKey = s.ToString());
            }
        }

        public ColorSchema(ColorSchemaVariants[] variants)
        {
            this.variants = variants;

            SelectFirst();
        }

        public ColorSchema(List<Color> @in, ColorSchemaVariant @out)
        {
            variants = new ColorSchemaVariants[] {
                new ColorSchemaVariants(@in, @out)
            };
            // A new int array holds 0, so the only group starts on its first output.
            selectedVariants = new int[1];
        }

        /// <summary>
        /// Both arrays are used as given, so selectedVariants needs one entry per group.
        /// </summary>
        public ColorSchema(ColorSchemaVariants[] variants, int[] selectedVariants) {
            this.variants = variants;
            this.selectedVariants = selectedVariants;
        }

        /// <summary>
        /// Joins the inputs of every group of every non-null schema into one list, and each group's
        /// Out[0] into one output list, whatever is currently selected; every group therefore needs
        /// at least one output. Example: A (in [red], Out[0] [blue]) and B (in [green], Out[0]
        /// [white]) give in [red, green] and out [blue, white]. A null array returns null.
        /// </summary>
        public static ColorSchema Merge(params ColorSchema[] schemas)
        {
            if (schemas == null)
            {
                return null;
            }

            var ins = new List<Color>();
            var output = new List<Color>();
            var o = new ColorSchemaVariant(output);
            foreach (var schema in schemas)
            {
                if (schema != null)
                {
                    foreach (var variant in schema.Variants)
                    {
                        ins.AddRange(variant.In);
                        output.AddRange(variant.Out[0].Out);
                    }
                }
            }
            return new ColorSchema(ins, o);
        }

        /// <summary>
        /// An out-of-range group is ignored, and -1 is a valid choice meaning none. An out-of-range
        /// index keeps the current selection but still clears the key.
        /// </summary>
        public void Select(int variant, int outIndex) {
            if (variant >= 0 && variant < variants.Length) {
                if (outIndex >= -1 && outIndex < variants[variant].Out.Count) {
                    selectedVariants[variant] = outIndex;
                }
                this._cacheKey = null;
            }
        }

        public void SelectFirst()
        {
            if (variants != null && variants.Length > 0) {
                var vars = new int[variants.Length];
                for (int i = 0; i < variants.Length; i++) {
                    vars[i] = variants[i].Out.Count > 0 ? 0 : -1;
                }
                selectedVariants = vars;
            }
            this._cacheKey = null;
        }

        /// <summary>
        /// Clamps each entry to its group: with 3 outputs, 5 becomes 2 and -1 becomes 0, so "none"
        /// survives only for groups without outputs. Missing entries get the first output, and
        /// extra entries are ignored.
        /// </summary>
        public void LoadSelectedVariants(int[] newSelected)
        {
            var x = new int[variants.Length];
            for (int i = 0; i < x.Length; i++)
            {
                if (i < newSelected.Length)
                {
                    int vv = newSelected[i];
                    if (vv >= variants[i].Out.Count) {
                        vv = variants[i].Out.Count - 1;
                    }
                    if (vv < 0) {
                        vv = variants[i].Out.Count > 0 ? 0 : -1;
                    }
                    x[i] = vv;
                }
                else {
                    x[i] = variants[i].Out.Count > 0 ? 0 : -1;
                }
            }
            selectedVariants = x;
            this._cacheKey = null;
        }

        public void Randomize() {
            // The seed comes from UnityEngine.Random, so the picks follow that generator's state.
            Randomize(new global::Unity.Mathematics.Random((uint)Random.Range(0, int.MaxValue)));
        }

        /// <summary>
        /// Unity.Mathematics.Random is a struct passed by value, so the caller's copy is not
        /// advanced and passing it again repeats the same picks. With null or no groups, nothing
        /// changes and the key is kept.
        /// </summary>
        public void Randomize(global::Unity.Mathematics.Random random) {
            if (variants != null && variants.Length > 0) {
                var vars = new int[variants.Length];
                for (int i = 0; i < variants.Length; i++) {
                    vars[i] = variants[i].Out.Count > 0 ? random.NextInt(variants[i].Out.Count) : -1;
                }
                selectedVariants = vars;
                this._cacheKey = null;
            }
        }

    }
}
