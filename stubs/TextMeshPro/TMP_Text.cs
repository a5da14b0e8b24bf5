// Stand-in for TextMesh Pro's text components (TMP_Text, TextMeshProUGUI, TextMeshPro): the text and its style are kept; a plain monospaced layout (rich-text tags stripped, links recorded) gives the sizes, lines and link boxes.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4 }

    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

    public class TMP_FontAsset : ScriptableObject { }

    public struct TMP_CharacterInfo
    {
        public int lineNumber;
        public int pageNumber;
        public Vector3 bottomLeft;
        public Vector3 topRight;
        public float ascender;
        public float descender;
    }

    public struct TMP_LinkInfo
    {
        internal string linkId;
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;

        public string GetLinkID() => linkId ?? "";
    }

    public class TMP_TextInfo
    {
        public int lineCount;
        public int linkCount;
        public TMP_CharacterInfo[] characterInfo = Array.Empty<TMP_CharacterInfo>();
        public TMP_LinkInfo[] linkInfo = Array.Empty<TMP_LinkInfo>();
    }

    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        /// <summary>Width of a character and height of a line, as parts of the font size.</summary>
        private const float Advance = 0.5f, LineHeight = 1.2f;
        private static readonly Regex Tag = new Regex(@"<(/?)([a-zA-Z#\-]+)(?:=""?([^"">]*)""?)?[^>]*>");

        [SerializeField] private string m_text = "";
        [SerializeField] private TMP_FontAsset m_fontAsset;
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private FontStyles m_fontStyle;
        [SerializeField] private TextOverflowModes m_overflowMode;
        [SerializeField] private bool m_enableWordWrapping = true;
        [SerializeField] private bool m_isRichText = true;
        [SerializeField] private int m_pageToDisplay = 1;
        [SerializeField] private Material m_sharedMaterial;
        [SerializeField] private float m_outlineWidth;
        [SerializeField] private Color32 m_outlineColor = new Color32(0, 0, 0, 255);
        private TMP_TextInfo info;
        private Vector2 infoSize;

        public string text
        {
            get => m_text;
            set
            {
                m_text = value ?? "";
                info = null;
            }
        }

        public TMP_FontAsset font { get => m_fontAsset; set { m_fontAsset = value; info = null; } }
        public float fontSize { get => m_fontSize; set { m_fontSize = value; info = null; } }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
        public TextOverflowModes overflowMode { get => m_overflowMode; set => m_overflowMode = value; }
        public int pageToDisplay { get => m_pageToDisplay; set => m_pageToDisplay = value; }
        public Material fontSharedMaterial { get => m_sharedMaterial; set => m_sharedMaterial = value; }
        public float outlineWidth { get => m_outlineWidth; set => m_outlineWidth = value; }
        public Color32 outlineColor { get => m_outlineColor; set => m_outlineColor = value; }

        public void SetText(string sourceText) => text = sourceText;

        /// <summary>The laid-out characters, lines and links of the current text.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                var size = rectTransform != null ? rectTransform.rect.size : Vector2.zero;
                if (info == null || size != infoSize) ForceMeshUpdate();
                return info;
            }
        }

        /// <summary>
        /// ForceMeshUpdate is private in this stub, unlike TextMesh Pro, where it is public. Here
        /// it is reached only through textInfo, when the text or font size changed or the rectangle
        /// was resized.
        /// </summary>
        private void ForceMeshUpdate()
        {
            infoSize = rectTransform != null ? rectTransform.rect.size : Vector2.zero;
            info = Layout(m_enableWordWrapping && infoSize.x > 0 ? infoSize.x : float.PositiveInfinity);
        }

        /// <summary>The text without its rich-text tags, and its links (tag value, first character, length).</summary>
        private (string plain, List<(string id, int first, int length)> links) Parse()
        {
            if (!m_isRichText) return (m_text, new List<(string, int, int)>());
            var plain = new System.Text.StringBuilder();
            var links = new List<(string id, int first, int length)>();
            int last = 0, linkStart = -1;
            string linkId = null;
            foreach (Match m in Tag.Matches(m_text))
            {
                plain.Append(m_text, last, m.Index - last);
                last = m.Index + m.Length;
                // Every matched tag is cut from the plain text, and only br adds anything (a line
                // break), so styling tags such as b or size change no sizes here, unlike TextMesh
                // Pro. Only link tags are recorded, and a link that is never closed is dropped.
                var name = m.Groups[2].Value.ToLowerInvariant();
                if (name == "br") plain.Append('\n');
                if (name != "link") continue;
                if (m.Groups[1].Value == "")
                {
                    linkId = m.Groups[3].Value;
                    linkStart = plain.Length;
                }
                else if (linkId != null)
                {
                    links.Add((linkId, linkStart, plain.Length - linkStart));
                    linkId = null;
                }
            }
            plain.Append(m_text, last, m_text.Length - last);
            return (plain.ToString(), links);
        }

        /// <summary>Monospaced lines from the top-left of the rectangle, broken at spaces past the width.</summary>
        private TMP_TextInfo Layout(float width)
        {
            var (plain, links) = Parse();
            var advance = m_fontSize * Advance;
            var lineHeight = m_fontSize * LineHeight;
            var origin = rectTransform != null ? new Vector2(rectTransform.rect.xMin, rectTransform.rect.yMax) : Vector2.zero;
            var chars = new TMP_CharacterInfo[plain.Length];
            int line = 0, column = 0;
            for (var i = 0; i < plain.Length; i++)
            {
                var c = plain[i];
                if (c != '\n' && column > 0 && (column + 1) * advance > width)
                {
                    var wordStart = plain.LastIndexOfAny(new[] { ' ', '\n' }, i) + 1;
                    var wordLength = i - wordStart;
                    if (c != ' ' && wordLength > 0 && wordLength < column)
                    {
                        line++;
                        for (var j = wordStart; j < i; j++) Place(ref chars[j], j - wordStart);
                        column = wordLength;
                    }
                    else
                    {
                        line++;
                        column = 0;
                    }
                }
                Place(ref chars[i], column);
                if (c == '\n')
                {
                    line++;
                    column = 0;
                }
                else column++;
            }

            void Place(ref TMP_CharacterInfo ci, int col)
            {
                var top = origin.y - line * lineHeight;
                ci.lineNumber = line;
                // Every character is on page 0 here, whatever overflowMode and pageToDisplay are,
                // whereas TextMesh Pro splits the text into pages in Page overflow mode.
                ci.pageNumber = 0;
                ci.ascender = top;
                ci.descender = top - lineHeight;
                ci.bottomLeft = new Vector3(origin.x + col * advance, top - lineHeight);
                ci.topRight = new Vector3(origin.x + (col + 1) * advance, top);
            }

            var result = new TMP_TextInfo
            {
                characterInfo = chars,
                lineCount = plain.Length == 0 ? 0 : line + 1,
                linkCount = links.Count,
                linkInfo = new TMP_LinkInfo[links.Count]
            };
            for (var i = 0; i < links.Count; i++)
                result.linkInfo[i] = new TMP_LinkInfo { linkId = links[i].id, linkTextfirstCharacterIndex = links[i].first, linkTextLength = links[i].length };
            return result;
        }

        /// <summary>Width of the longest line and height of all lines, without wrapping.</summary>
        public Vector2 GetPreferredValues()
        {
            var plain = Parse().plain;
            if (plain.Length == 0) return Vector2.zero;
            var lines = plain.Split('\n');
            var longest = 0;
            foreach (var l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * m_fontSize * Advance, lines.Length * m_fontSize * LineHeight);
        }

        public float preferredWidth => GetPreferredValues().x;
        public float preferredHeight => m_enableWordWrapping && rectTransform != null && rectTransform.rect.width > 0 ? textInfo.lineCount * m_fontSize * LineHeight : GetPreferredValues().y;
        public float minWidth => 0f;
        public float minHeight => 0f;
        public float flexibleWidth => -1f;
        public float flexibleHeight => -1f;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public static class TMP_TextUtilities
    {
        /// <summary>The point in the plane of the transform that the screen point shows (the screen point itself without a camera).</summary>
        public static bool ScreenPointToWorldPointInRectangle(Transform transform, Vector2 screenPosition, Camera cam, out Vector3 worldPoint)
        {
            // This stub always returns true and passes the transform's z to ScreenToWorldPoint as
            // the camera distance. TextMesh Pro instead casts a ray onto the rectangle's plane and
            // returns false when the ray misses.
            var z = transform.position.z;
            worldPoint = cam == null ? new Vector3(screenPosition.x, screenPosition.y, z) : cam.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, z));
            worldPoint = new Vector3(worldPoint.x, worldPoint.y, z);
            return true;
        }
    }
}
