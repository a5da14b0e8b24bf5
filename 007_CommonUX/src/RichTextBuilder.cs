/*
 * Builds rich-text strings through chained calls. Each Append method writes into one StringBuilder
 * and returns the same builder, and ToString returns the text collected so far. Styled methods
 * wrap their argument in bold, italic, colour, size, strikethrough, underline or sprite tags.
 */
using System.Text;
using Common.Types;
using UnityEngine;

namespace Common.UX
{
    public class RichTextBuilder
    {
        private readonly StringBuilder builder = new();
        
        public RichTextBuilder Append(IToRichText toRichText)
        {
            // Overload resolution picks this method only when the argument's static type is
            // IToRichText; anything else goes to Append(object), which uses ToString.
            builder.Append(toRichText.ToRichText());
            return this;
        }
        
        public RichTextBuilder Append(object text)
        {
            builder.Append(text);
            return this;
        }

        public RichTextBuilder AppendLine()
        {
            builder.AppendLine();
            return this;
        }
        
        /// <summary>
        /// Writes only a newline, never what itself: a line break is added when what is non-blank,
        /// and null or whitespace adds nothing.
        /// </summary>
        public RichTextBuilder AppendLineIfNotBlank(string what)
        {
            if(!string.IsNullOrWhiteSpace(what))
                builder.AppendLine();
            return this;
        }

        public RichTextBuilder AppendBolded(object text)
        {
            builder.Append("<b>").Append(text).Append("</b>");
            return this;
        }
        
        public RichTextBuilder AppendItalic(object text)
        {
            builder.Append("<i>").Append(text).Append("</i>");
            return this;
        }
        
        public RichTextBuilder AppendColored(object text, Color color)
        {
            // ToHtmlStringRGBA gives eight hex digits including alpha, so Color.red produces
            // <color=#FF0000FF>.
            builder.Append("<color=#").Append(ColorUtility.ToHtmlStringRGBA(color)).Append(">")
                .Append(text).Append("</color>");
            return this;
        }
        
        public RichTextBuilder AppendSized(object text, int size)
        {
            builder.Append("<size=").Append(size).Append(">")
                .Append(text).Append("</size>");
            return this;
        }
        
        public RichTextBuilder AppendStrikethrough(object text)
        {
            builder.Append("<s>").Append(text).Append("</s>");
            return this;
        }
        
        public RichTextBuilder AppendUnderline(object text)
        {
            builder.Append("<u>").Append(text).Append("</u>");
            return this;
        }

        /// <summary>
        /// Adds the sprite at the text's current size; AppendIcon wraps it in &lt;size=11&gt;.
        /// </summary>
        public RichTextBuilder AppendImage(string image)
        {
            builder.Append("<sprite name=\"").Append(image).Append("\">");
            return this;
        }

        public RichTextBuilder AppendIcon(string icon)
        {
            // Uses the same markup as RichTexts.Icon(string), so icons from either source match.
            builder.Append("<size=11><sprite name=\"").Append(icon).Append("\"></size>");
            return this;
        }

        public RichTextBuilder AppendIcon(ILinkable linkable)
        {
            // Like RichTexts.Icon, a linkable without an icon adds nothing.
            var icon = linkable.GetLinkIcon();
            if (icon == null)
                return this;
            return AppendIcon(icon.name);
        }

        public RichTextBuilder AppendIcon(Sprite icon)
        {
            return AppendIcon(icon.name);
        }

        public override string ToString()
        {
            return builder.ToString();
        }
    }
}
