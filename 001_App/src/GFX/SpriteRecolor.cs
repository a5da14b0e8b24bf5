/*
 * Recolours a sprite by exact pixel colour matching: each pixel equal to one of the In colours
 * becomes its Out colour, or, in HSV mode, takes the hue of one target colour while keeping its
 * own saturation and brightness. The result is a new Texture2D and Sprite built from the source
 * sprite's rect, and nothing is created when no pixel changes. While enabled, a SpriteRecolor
 * shows the recoloured sprite on the SpriteRenderer or UI Image of its own GameObject, and it puts
 * the original back when disabled. Other components call TryRecolor to recolour any sprite without
 * touching this object's display.
 */
using System.Collections.Generic;
using Common.Ext;
using UnityEngine;
using UnityEngine.UI;

namespace App.GFX
{
    /// <summary>
    /// One replacement rule in float colour, as edited in the Inspector.
    /// </summary>
    [System.Serializable]
    public struct SpriteRecolorInOut
    {
        public Color In;
        public Color Out;

        public SpriteRecolorInOut(Color @in, Color @out)
        {
            In = @in;
            Out = @out;
        }

        public SpriteRecolorInOut32 To32()
        {
            return new SpriteRecolorInOut32(In, Out);
        }
    }

    /// <summary>
    /// Byte-precision form of a rule. The Color constructor relies on the implicit Color to Color32
    /// conversion, which turns each channel into a 0–255 byte, so matching is done on those byte
    /// values.
    /// </summary>
    [System.Serializable]
    public struct SpriteRecolorInOut32
    {
        public Color32 In;
        public Color32 Out;

        public SpriteRecolorInOut32(Color32 @in, Color32 @out)
        {
            In = @in;
            Out = @out;
        }

        public SpriteRecolorInOut32(Color @in, Color @out)
        {
            In = @in;
            Out = @out;
        }

        public SpriteRecolorInOut32(SpriteRecolorInOut other)
        {
            In = other.In;
            Out = other.Out;
        }
    }

    public class SpriteRecolor : MonoBehaviour
    {
        /// <summary>
        /// Ordered rule list: when a pixel matches several In colours, only the first rule applies.
        /// A null or empty list turns recolouring off.
        /// </summary>
        [SerializeField]
        private List<SpriteRecolorInOut> colors = new List<SpriteRecolorInOut>();

        /// <summary>
        /// When true, the Out colours are ignored and every matched pixel takes its hue from
        /// replaceHSVColor.
        /// </summary>
        [SerializeField]
        private bool replaceColorFromHSV;

        [SerializeField]
        private Color replaceHSVColor;

        public List<SpriteRecolorInOut> Colors
        {
            get => colors;
            set => SetColors(value);
        }
        
        public bool ReplaceColorFromHSV
        {
            get => replaceColorFromHSV;
            set => replaceColorFromHSV = value;
        }
        
        public Color ReplaceHSVColor
        {
            get => replaceHSVColor;
            set => replaceHSVColor = value;
        }

        [SerializeField]
        private bool cached;

        public bool Cached { get => cached; set => cached = value; }

        /// <summary>
        /// Unmodified sprite, kept so that re-rendering starts from the source pixels and OnDisable
        /// can restore it.
        /// </summary>
        private Sprite _originSprite;
        /// <summary>
        /// Generated sprite whose texture FastRecolourSprite created.
        /// </summary>
        private Sprite _recolorSprite;
        private SpriteRenderer _spriteRenderer;
        private Image _image;

        /// <summary>
        /// Rebuilds the recoloured sprite, destroying the previous generated texture and sprite
        /// first. The original is read again from the renderer or Image only when none is stored or
        /// noCache is true; otherwise the stored original is reused, so an earlier recolouring is
        /// not fed back in.
        /// </summary>
        public void Render(bool noCache = false)
        {
            if (_recolorSprite)
            {
                DestroyImmediate(_recolorSprite.texture);
                DestroyImmediate(_recolorSprite);
            }

            if (!_originSprite | noCache)
            {
                _spriteRenderer = GetComponent<SpriteRenderer>();
                if (_spriteRenderer == null)
                {
                    _image = GetComponent<Image>();
                    _originSprite = _image ? _image.sprite : null;
                }
                else
                {
                    _originSprite = _spriteRenderer.sprite;
                }
            }

            _recolorSprite = FastRecolourSprite(_originSprite);

            if (_spriteRenderer)
            {
                // Falls back to the original when no pixel matched, because FastRecolourSprite
                // then returns null.
                _spriteRenderer.sprite = (_recolorSprite != null) ? _recolorSprite : _originSprite;
            } 
            else if (_image)
            {
                _image.sprite = (_recolorSprite != null) ? _recolorSprite : _originSprite;
            }
        }

        private void SetColors(List<SpriteRecolorInOut> recolorInOuts)
        {
            colors = recolorInOuts;
        }

        /// <summary>
        /// Captures the original before OnEnable, which Unity calls after Awake, swaps in the
        /// recoloured sprite. Without a SpriteRenderer, it reads from an Image on the same object.
        /// </summary>
        void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            if (_spriteRenderer == null)
            {
                _image = GetComponent<Image>();
                _originSprite = _image.sprite;
            } else
            {
                _originSprite = _spriteRenderer.sprite;
            }
        }

        /// <summary>
        /// Unity calls OnEnable after Awake and before Start, so this second pass finds
        /// _recolorSprite already built and only assigns it again.
        /// </summary>
        private void Start()
        {
            OnEnable();
        }

        /// <summary>
        /// Takes the sprite now displayed as the new original and recolours it from that sprite's
        /// own pixels.
        /// </summary>
        public void Recolor()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            if (_spriteRenderer == null)
            {
                _image = GetComponent<Image>();
            }

            _originSprite = _spriteRenderer ? _spriteRenderer.sprite : (_image ? _image.sprite : null);
            if (_originSprite != null)
            {
                _recolorSprite = FastRecolourSprite(_originSprite);
                if (_spriteRenderer)
                {
                    _spriteRenderer.sprite = (_recolorSprite != null) ? _recolorSprite : _originSprite;
                }
                if (_image)
                {
                    _image.sprite = (_recolorSprite != null) ? _recolorSprite : _originSprite;
                }
            }
        }

        /// <summary>
        /// Applies this component's rules to any sprite without changing this object's display.
        /// Returns the input itself when nothing matched, so comparing references shows whether a
        /// new sprite was made; that new sprite's texture is the caller's to destroy.
        /// </summary>
        public Sprite TryRecolor(Sprite sprite)
        {
            var recolored = FastRecolourSprite(sprite);
            if (ReferenceEquals(recolored, null))
                return sprite;
            
            return recolored;
        }

        /// <summary>
        /// Builds the recoloured sprite only the first time, then shows it, or the original if no
        /// pixel matched.
        /// </summary>
        private void OnEnable()
        {
            if (!_recolorSprite)
            {
                _recolorSprite = FastRecolourSprite(_originSprite);
            }

            var spr = (_recolorSprite != null) ? _recolorSprite : _originSprite;
            if (_spriteRenderer)
            {
                _spriteRenderer.sprite = spr;
            }
            if (_image)
            {
                _image.sprite = spr;
            }
        }

        /// <summary>
        /// Puts the unmodified sprite back while disabled; the generated sprite is kept for the
        /// next OnEnable.
        /// </summary>
        private void OnDisable()
        {
            if (_spriteRenderer)
            {
                _spriteRenderer.sprite = _originSprite;
            }
            if (_image)
            {
                _image.sprite = _originSprite;
            }
        }

        /// <summary>
        /// Recolours the sprite's rect region at Color32 precision and returns a new sprite, or
        /// null when there are no rules, no sprite or texture, or no pixel actually changed.
        /// </summary>
        Sprite FastRecolourSprite(Sprite sprite)
        {
            // Get the texture and rect out of the sprite.
            if (colors == null || colors.Count == 0 || sprite == null || sprite.texture == null) return null;

            Texture2D texture = sprite.texture;
            Rect rect = sprite.rect;
            bool didRecolor = false;

            // Convert colors to 32-bit.
            SpriteRecolorInOut32[] colours32 = new SpriteRecolorInOut32[colors.Count];
            for (var i = 0; i < colors.Count; i++)
            {
                colours32[i] = colors[i].To32();
            }

            // Copy all the original pixel data to an array.
            var output = texture.GetRegionPixels32(rect);

            // Modify pixels.
            for (int i = 0; i < output.Length; i++)
            {
                // Each pixel is checked against the rules in order, and a match ends the rule loop
                // whether or not the pixel changes.
                var c2 = output[i];
                // Loop through the color replacements.
                for (int j = 0; j < colours32.Length; j++)
                {
                    // Get the original color and the color we want to replace it with.
                    var c1In = colours32[j].In;
                    // Exact equality on all four bytes, alpha included, so a pixel that differs by
                    // one unit in any channel is left alone.
                    if (c1In.r == c2.r && c1In.g == c2.g && c1In.b == c2.b && c1In.a == c2.a)
                    {
                        Color32 replaceColor;
                        if (replaceColorFromHSV)
                        {
                            // The pixel keeps its saturation and value and takes only the hue of
                            // replaceHSVColor; for example, a dark red pixel with a pure blue
                            // target becomes a dark blue of the same saturation. HSVToRGB returns
                            // alpha 1, so the replaced pixel becomes opaque.
                            Color.RGBToHSV(output[i], out float sh, out float ss, out float sv);
                            Color.RGBToHSV(replaceHSVColor, out float rh, out float rs, out float rv);
                            replaceColor = Color.HSVToRGB(rh, ss, sv);
                        }
                        else
                        {
                            replaceColor = colours32[j].Out;
                        }
                        
                        // A replacement equal to the pixel does not count as a change, so a rule
                        // mapping a colour to itself does not force a new texture.
                        if (replaceColor.r == c2.r && replaceColor.g == c2.g && replaceColor.b == c2.b && replaceColor.a == c2.a)
                        {
                            break;
                        }

                        output[i] = replaceColor;
                        didRecolor = true;
                        break;
                    }
                }
            }

            // Returning null here avoids allocating a texture identical to the source.
            if (!didRecolor)
            {
                return null;
            }

            // The size comes from the sprite rect, so an atlas sprite yields a texture of just its
            // own region.
            var outTex = new Texture2D((int)rect.width, (int)rect.height)
            {
                filterMode = texture.filterMode,
                wrapMode = texture.wrapMode,
            };
            outTex.SetPixels32(0, 0, outTex.width, outTex.height, output);
            outTex.Apply();

            // The pivot is turned from pixels into the normalised form Sprite.Create expects: a
            // pivot at (16, 8) in a 32 by 16 rect becomes (0.5, 0.5). Pixels per unit and border
            // are carried over, so the new sprite draws at the same size.
            var recoloredSprite = Sprite.Create(
                outTex,
                new Rect(0f, 0f, outTex.width, outTex.height),
                new Vector2(sprite.pivot.x / outTex.width, sprite.pivot.y / outTex.height),
                sprite.pixelsPerUnit,
                0,
                (sprite.packingMode == SpritePackingMode.Tight) ? SpriteMeshType.Tight : SpriteMeshType.FullRect,
                sprite.border
            );
            recoloredSprite.name = "[fs-recolored '" + sprite.name + "']";
            return recoloredSprite;
        }

        /// <summary>
        /// Same algorithm as FastRecolourSprite, but on float Color values from GetPixels, which
        /// needs a readable texture, and with comparison through IsEqualTo.
        /// </summary>
        Sprite RecolourSprite(Sprite sprite)
        {
            // Get the texture and rect out of the sprite.
            if (colors == null || colors.Count == 0 || sprite == null || sprite.texture == null) return null;

            Texture2D texture = sprite.texture;
            Rect rect = sprite.rect;

            // Copy all the original pixel data to an array.
            Color[] pixels = texture.GetPixels(
                (int)rect.x,
                (int)rect.y,
                (int)rect.width,
                (int)rect.height
                );

            var copyTex = new Texture2D((int)rect.width, (int)rect.height)
            {
                filterMode = texture.filterMode,
                wrapMode = texture.wrapMode,
            };
            var outTex = copyTex;

            var didRecolor = false;

            var pInd = 0;
            foreach (var pixel in pixels)
            {
                pixels[pInd] = pixel;

                foreach (var c in colors)
                {
                    if (pixel.IsEqualTo(c.In))
                    {
                        Color replaceColor;
                        if (replaceColorFromHSV)
                        {
                            Color.RGBToHSV(pixels[pInd], out float sh, out float ss, out float sv);
                            Color.RGBToHSV(replaceHSVColor, out float rh, out float rs, out float rv);
                            replaceColor = Color.HSVToRGB(rh, ss, sv);
                        }
                        else
                        {
                            replaceColor = c.Out;
                        }

                        if (replaceColor.IsEqualTo(pixel))
                        {
                            break;
                        }
                        
                        pixels[pInd] = replaceColor;
                        didRecolor = true;
                        break;
                    }
                }

                pInd++;
            }

            if (!didRecolor)
            {
                return null;
            }

            outTex.SetPixels(0, 0, outTex.width, outTex.height, pixels);
            outTex.Apply();

            var recoloredSprite = Sprite.Create(
                outTex,
                new Rect(0f, 0f, outTex.width, outTex.height),
                new Vector2(sprite.pivot.x / outTex.width, sprite.pivot.y / outTex.height),
                sprite.pixelsPerUnit,
                0,
                (sprite.packingMode == SpritePackingMode.Tight) ? SpriteMeshType.Tight : SpriteMeshType.FullRect,
                sprite.border
            );
            recoloredSprite.name = "[recolored '" + sprite.name + "']";
            return recoloredSprite;
        }
    }
}
