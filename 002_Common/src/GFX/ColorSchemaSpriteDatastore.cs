/*
 * Recolours sprites by palette swap: a pixel whose colour exactly matches an entry in a variant's
 * In list is replaced by the entry at the same position in that variant's selected Out palette.
 * FetchSprites maps FetchSprite over an array, FetchSprite wraps the texture from FetchTexture in
 * a new sprite, and FetchTexture recolours through FastRecolourTexture. Sprites and textures are
 * cached in two static dictionaries keyed by instance ID plus the schema's CacheKey. Both caches
 * are emptied at subsystem registration, so nothing carries over between play sessions when domain
 * reload is off.
 */
using System;
using System.Collections.Generic;
using Common.Ext;
using Common.Unity.Ext;
using UnityEngine;

namespace Common.GFX
{
    public static class ColorSchemaSpriteDatastore
    {
        /// <summary>
        /// Recoloured textures keyed by texture instance ID plus schema key; a null value records
        /// that the texture had no matching pixel.
        /// </summary>
        private static readonly IDictionary<string, Texture2D> recolorTextures = new Dictionary<string, Texture2D>();

        private static readonly IDictionary<string, Sprite> recolorSprites =
            new Dictionary<string, Sprite>();


        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ReloadDomain()
        {
            recolorTextures.Clear();
            recolorSprites.Clear();
        }

        public static Sprite[] FetchSprites(Sprite[] sprites, ColorSchema colorSchema)
        {
            // With no variants there is nothing to remap, so the input array itself is returned
            // rather than a copy.
            if (colorSchema?.Variants == null || colorSchema.Variants.Length == 0)
            {
                return sprites;
            }

            // Each variant needs one selected Out index, so a count mismatch leaves the sprites
            // unchanged.
            if (colorSchema.SelectedVariants == null || colorSchema.Variants.Length != colorSchema.SelectedVariants.Length)
            {
                return sprites;
            }

            // A fresh array leaves the caller's array untouched; null entries stay null because
            // FetchSprite returns them as is.
            var newSprites = new Sprite[sprites.Length];
            for (var i = 0; i < sprites.Length; i++)
            {
                newSprites[i] = FetchSprite(sprites[i], colorSchema);
            }

            return newSprites;
        }
        
        public static Sprite FetchSprite(Sprite sprite, ColorSchema colorSchema)
        {
            if (sprite == null)
            {
                return sprite;
            }
            
            if (colorSchema?.Variants == null || colorSchema.Variants.Length == 0)
            {
                return sprite;
            }

            if (colorSchema.SelectedVariants == null || colorSchema.SelectedVariants.Length != colorSchema.Variants.Length)
            {
                return sprite;
            }

            // The key is the sprite's instance ID followed directly by the schema's CacheKey; for
            // an ID of 1234 it starts with "1234".
            var cacheKey = GetCacheKey(sprite, colorSchema);
            if (recolorSprites.TryGetValue(cacheKey, out var newSprite))
            {
                return newSprite;
            }

            // A null result means no pixel matched. That null stays cached in the texture
            // dictionary but not in the sprite one, so later calls return the original sprite
            // without rescanning.
            var newTexture = FetchTexture(sprite.texture, colorSchema);
            if (newTexture == null)
            {
                return sprite;
            }

            // Sprite.pivot is in pixels while Sprite.Create expects a 0..1 fraction of the rect: a
            // pivot of (16, 8) in a 32x16 rect becomes (0.5, 0.5).
            var newPivot = new Vector2(sprite.pivot.x / sprite.rect.width, sprite.pivot.y / sprite.rect.height);
            // Keeps the mesh shape of the source: tightly packed sprites get a tight mesh, others
            // a full quad.
            var meshType = sprite.packingMode == SpritePackingMode.Tight
                ? SpriteMeshType.Tight
                : SpriteMeshType.FullRect;
            // The same rect is reused because the recoloured texture has the sheet's full size, so
            // a sprite cut from an atlas keeps its region; the extrude is 0 and the nine-slice
            // border is copied.
            newSprite = Sprite.Create(newTexture, sprite.rect, newPivot, sprite.pixelsPerUnit, 0,
                meshType, sprite.border);
            newSprite.name = $"[recolored '{sprite.GetName()}']";
            recolorSprites[cacheKey] = newSprite;
            return newSprite;
        }

        public static Texture2D FetchTexture(Texture2D texture, ColorSchema colorSchema)
        {
            // The key is built from the texture, not the sprite, so every sprite cut from one
            // sheet shares a single recoloured texture.
            var cacheKey = GetCacheKey(texture, colorSchema);
            if (recolorTextures.TryGetValue(cacheKey, out var recoloredTexture))
            {
                return recoloredTexture;
            }

            var newTexture = FastRecolourTexture(texture, colorSchema);
            recolorTextures[cacheKey] = newTexture;
            return newTexture;
        }

        /// <summary>
        /// A null schema throws here; this is the only null check on the public FetchTexture path.
        /// </summary>
        private static string GetCacheKey(UnityEngine.Object texture, ColorSchema colorSchema)
        {
            if (colorSchema == null)
            {
                throw new ArgumentNullException(nameof(colorSchema));
            }

            return $"{texture.GetInstanceID()}{colorSchema.CacheKey}";
        }

        /// <summary>
        /// Works on Color32 bytes, so matches are exact per channel; GetPixels32 needs a
        /// CPU-readable texture.
        /// </summary>
        private static Texture2D FastRecolourTexture(Texture2D texture, ColorSchema colorSchema)
        {
            // With no variants the source texture itself is returned, and FetchTexture caches it
            // as its own recolour.
            if (colorSchema?.Variants == null || colorSchema.Variants.Length == 0)
            {
                return texture;
            }

            // Becomes true once any pixel is rewritten; it decides between a new texture and null.
            var hasOut = false;
            var pixels32 = texture.GetPixels32();
            var variants = colorSchema.Variants;
            for (var i = 0; i < pixels32.Length; i++)
            {
                var color = pixels32[i];
                // index pairs each variant with its entry in SelectedVariants. It is incremented
                // before the skip check, so the positions stay aligned.
                var index = 0;
                foreach (var variant in variants)
                {
                    var alphaIgnored = variant.AlphaIgnored;
                    var selected = colorSchema.SelectedVariants[index++];
                    // A negative selection switches this variant off.
                    if (selected < 0)
                    {
                        continue;
                    }
                    // selected must be a valid index into variant.Out; it picks which replacement
                    // palette this variant uses.
                    var variantOut = variant.Out[selected];
                    var done = false;
                    var variantIn = variant.In32;
                    // The first In entry that matches wins, and its position j selects the
                    // replacement colour.
                    for (var j = 0; j < variantIn.Length; j++)
                    {
                        var colorIn = variantIn[j];
                        if (color.r != colorIn.r || color.g != colorIn.g || color.b != colorIn.b)
                        {
                            continue;
                        }

                        // Alpha must also match unless the variant ignores alpha.
                        if (!alphaIgnored && color.a != colorIn.a)
                        {
                            continue;
                        }
                                
                        var variantOutList = variantOut.Out32;
                        // When the Out palette is shorter than In, a match at position j has no
                        // replacement, so this variant gives up and the next one is tried.
                        if (j >= variantOutList.Length)
                        {
                            break;
                        }

                        // Keeps the source alpha: an Out colour of (0,0,255,255) applied to a
                        // pixel (255,0,0,128) gives (0,0,255,128).
                        if (alphaIgnored)
                        {
                            var newColor = variantOutList[j];
                            newColor.a = pixels32[i].a;
                            pixels32[i] = newColor;
                        }
                        else
                        {
                            pixels32[i] = variantOutList[j];
                        }
                                
                        hasOut = true;
                        done = true;
                        break;
                    }
                            
                    // The first variant that recolours a pixel ends the search, so later variants
                    // never overwrite it.
                    if (done)
                    {
                        break;
                    }
                }
            }

            // Null tells FetchSprite to keep the original sprite instead of a needless copy.
            if (!hasOut)
            {
                return null;
            }
                    
            // Size, filter and wrap modes are copied from the source; all pixels are written at
            // once and Apply uploads them to the GPU.
            var newTexture = new Texture2D(texture.width, texture.height);
            newTexture.filterMode = texture.filterMode;
            newTexture.wrapMode = texture.wrapMode;
            newTexture.SetPixels32(0, 0, newTexture.width, newTexture.height, pixels32);
            newTexture.Apply();
            return newTexture;
        }
         
        /// <summary>
        /// Same mapping as FastRecolourTexture but on float Color values compared through
        /// IsEqualTo, with no AlphaIgnored handling, and the output texture is created before it is
        /// known whether anything matched.
        /// </summary>
        private static Texture2D RecolourTexture(Texture2D texture, ColorSchema colorSchema)
        {
            if (colorSchema?.Variants == null || colorSchema.Variants.Length == 0)
            {
                return texture;
            }

            var pixels = texture.GetPixels(0, 0, texture.width, texture.height);
            var newTexture = new Texture2D(texture.width, texture.height)
            {
                filterMode = texture.filterMode,
                wrapMode = texture.wrapMode
            };
            var hasOut = false;
            var pixelIndex = 0;
            foreach (var color in pixels)
            {
                pixels[pixelIndex] = color;

                var index = 0;
                foreach (var variant in colorSchema.Variants)
                {
                    var selected = colorSchema.SelectedVariants[index++];
                    if (selected < 0)
                    {
                        continue;
                    }
                    var variantOut = variant.Out[selected];
                    var done = false;
                    for (var colorIndex = 0; colorIndex < variant.In.Count; colorIndex++)
                    {
                        if (!color.IsEqualTo(variant.In[colorIndex]))
                        {
                            continue;
                        }

                        // As in the fast path, a match with no Out entry at its position makes
                        // this variant give up.
                        if (colorIndex >= variantOut.Out.Count)
                        {
                            break;
                        }

                        pixels[pixelIndex] = variantOut.Out[colorIndex];
                        hasOut = true;
                        done = true;
                        break;
                    }

                    if (done)
                    {
                        break;
                    }
                }

                pixelIndex++;
            }

            // Null again means no pixel changed.
            if (!hasOut)
            {
                return null;
            }

            newTexture.SetPixels(0, 0, newTexture.width, newTexture.height, pixels);
            newTexture.Apply();
            
            return newTexture;
        }
    }
}
