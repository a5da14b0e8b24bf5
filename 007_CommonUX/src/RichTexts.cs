/*
 * Static helpers that build rich-text strings: size, bold, colour, nobr and strikethrough
 * wrappers, sprite icons, emoticon replacement, and clickable links for ILinkable objects. The
 * wrappers return "" for null or empty input, so their results can be concatenated without leaving
 * empty tags. Link builds a single tag with the object's ID, icon, name and optional colour, and
 * the Links overloads join many Link results with a separator and fall back to an empty-case
 * string. The icon constants and the emoticon table are built once, during type initialization, by
 * calling Icon.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Ext;
using Common.Types;
using UnityEngine;

namespace Common.UX
{
    public static class RichTexts
    {
        /// <summary>
        /// Each constant is Icon(name); for example, ICON_SMILE is &lt;size=11&gt;&lt;sprite
        /// name="mood-good"&gt;&lt;/size&gt;.
        /// </summary>
        public static readonly string ICON_SMILE = Icon("mood-good");
        public static readonly string ICON_LOVE = Icon("heart-love");
        public static readonly string ICON_LIKE = Icon("like-classic");
        public static readonly string ICON_DISLIKE = Icon("dislike-classic");
        public static readonly string ICON_PERCENT = Icon("golden-percent");
        public static readonly string ICON_QUESTION = Icon("question-mark");
        public static readonly string ICON_EXCLAMATION = Icon("exclamation-mark");
        public static readonly string ICON_BAD_MOOD = Icon("mood-bad");
        public static readonly string ICON_POKER_FACE = Icon("mood-meh");

        /// <summary>
        /// Keys are replaced one after another in the dictionary's enumeration order. A key that
        /// contains another key ("&gt;:(" contains ":(") is replaced whole only if it is reached
        /// first.
        /// </summary>
        private static IDictionary<string, string> quoteSymbols = new Dictionary<string, string>
        {
            { ">=(", Icon("mood-angry") },
            { ">:(", Icon("mood-angry") },
            { "=)", Icon("mood-good") },
            { ":)", Icon("mood-good") },
            { "=(", Icon("mood-bad") },
            { ":(", Icon("mood-bad") },
            { "=O", Icon("mood-surprised") },
            { "=o", Icon("mood-surprised") },
            { "D=", Icon("mood-sick") },
            { "=|", Icon("mood-meh") },
            { ":|", Icon("mood-meh") },
            { ":D", Icon("mood-laugh") },
            { "=D", Icon("mood-laugh") },
            { "%", Icon("golden-percent") },
            { "!!!", Icon("exclamation-mark") },
            { "???", Icon("question-mark") },
            { "<3", Icon("heart-love") },
            { "$", Icon("currency-spheres") },
            { ":like", Icon("like-classic") },
            { ":dislike", Icon("dislike-classic") },
        };
        
        /// <summary>
        /// Example: "ok :)" becomes "ok &lt;size=11&gt;&lt;sprite
        /// name="mood-good"&gt;&lt;/size&gt;". text must not be null, because Replace is called on
        /// it.
        /// </summary>
        public static string Quote(string text)
        {
            foreach (var (old, @new) in quoteSymbols)
            {
                text = text.Replace(old, @new);
            }
            return text;
        }
        
        public static string Sized(string text, int size)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            return $"<size={size}>{text}</size>";
        }
        
        public static string Strikethrough(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            return "<s>" + text + "</s>";
        }
        
        public static string Bolded(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            return "<b>" + text + "</b>";
        }

        public static string Bolded(int number)
        {
            return Bolded(number.ToString());
        }

        public static string Colored(string text, Color color)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            var colorCode = color.ToHexString();
            return "<color=#" + colorCode + ">" + text + "</color>";
        }
        
        public static string NoBr(string text)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            return "<nobr>" + text + "</nobr>";
        }

        public static string Icon(string name)
        {
            if (string.IsNullOrEmpty(name))
                return "";
            return "<size=11><sprite name=\"" + name + "\"></size>";
        }
        
        public static string Icon(Sprite sprite)
        {
            if (sprite == null)
                return "";
            return "<size=11><sprite name=\"" + sprite.name + "\"></size>";
        }
        
        /// <summary>
        /// The linkable must not be null; GetLinkIcon is called once for the check and once more
        /// for the name.
        /// </summary>
        public static string Icon(ILinkable linkable)
        {
            if (linkable.GetLinkIcon() == null)
                return "";
            return "<size=11><sprite name=\"" + linkable.GetLinkIcon().name + "\"></size>";
        }

        public static string Icons(IEnumerable<ILinkable> linkable, string sep = " ", string emptyString = "")
        {
            if (linkable == null)
                return emptyString;
            
            // Each element goes through Icon(ILinkable). Elements without an icon add "" but still
            // get separators, so two such elements with sep " " give " ", which is not "" and is
            // returned instead of emptyString.
            var str = string.Join(sep, linkable.Select(Icon));
            if (str == "")
                return emptyString;
            
            return str;
        }

        /// <param name="emptyOr">when given, shown for an empty dictionary instead of emptyString</param>
        public static string Links<T>(IDictionary<T, string> linkables, string sep = "  ", string emptyString = "",
                                         System.Func<string, string> textGetter = null, bool colored = true,
                                         string emptyOr = null)
            where T : ILinkable
        {
            // A null dictionary gives "" even when emptyString or emptyOr is set; only an empty
            // one uses them.
            if(linkables == null)
                return "";

            if (linkables.Count == 0)
                return emptyOr ?? emptyString;

            // Each key is the linkable and each value is the text shown for it.
            return string.Join(sep, linkables.Select(it => Link(it, textGetter, colored)));
        }
        
        /// <param name="onlyFirst">shows the first linkable only</param>
        /// <param name="seeValue">false shows plain values: no sign, even with sign or isScale set</param>
        /// <param name="isScale">the values are steps on a scale, shown signed like sign</param>
        /// <param name="linkClassify">a label of each linkable's class put after it, when additionalTextGetter is not given</param>
        /// <param name="converter">the text of each link from its linkable, before textGetter</param>
        /// <param name="doubleSpace">a space on both sides, so the line can break before and after the non-breaking links</param>
        /// <param name="delimiter">when given, put between links instead of sep</param>
        /// <param name="before">put before each link</param>
        public static string Links(IEnumerable<ILinkable> linkables, string sep = "  ", bool sign = false, string emptyString = "",
                                   System.Func<string, string> textGetter = null,
                                   System.Func<ILinkable, string> additionalTextGetter = null, bool colored = true,
                                   bool onlyFirst = false, bool seeValue = true, bool isScale = false,
                                   System.Func<ILinkable, string> linkClassify = null,
                                   System.Func<ILinkable, string> converter = null,
                                   bool doubleSpace = false, string delimiter = null, string before = "")
        {
            if(linkables == null)
                return "";

            // seeValue overrides both flags; for example, sign true with seeValue false uses
            // GetLinkName.
            var signed = (sign || isScale) && seeValue;
            // With a converter, the name that Link passes in is ignored: the text becomes
            // converter(linkable), and then textGetter applied to it if given.
            // additionalTextGetter takes precedence over linkClassify.
            var links = string.Join(delimiter ?? sep, (onlyFirst ? linkables.Take(1) : linkables).Select(linkable =>
                before + Link(linkable, signed,
                    converter == null ? textGetter : text => textGetter != null ? textGetter(converter(linkable)) : converter(linkable),
                    additionalTextGetter ?? linkClassify, colored)));
            if (links == "")
                return emptyString;
            // A null input returns "", while a non-null input that joins to "" returns
            // emptyString.
            return doubleSpace ? " " + links + " " : links;
        }
        
        /// <summary>
        /// Only sep and sign are passed on; every other option keeps its default.
        /// </summary>
        public static string Links(ILinkables linkables, string sep = "  ", bool sign = false)
        {
            if(linkables == null)
                return "";
            
            return Links(linkables.GetLinkables(), sep, sign);
        }

        public static string Link<T>(KeyValuePair<T, string> linkablePair, System.Func<string, string> textGetter = null, bool colored = true)
            where T : ILinkable
        {
            var icon = "";
            var (linkable, content) = linkablePair;
            if (linkable.GetLinkIcon() != null)
                icon = Icon(linkable.GetLinkIcon().name) + " ";
            if(textGetter != null)
                content = textGetter(content);
            // Here the icon sits inside the link tag and the nobr sits inside the link, unlike
            // Link(ILinkable).
            var link = "<link=\"" + linkable.GetLinkID() + "\"><nobr>" + icon + content + "</nobr></link>";
            if (colored && linkable.GetLinkColor() != null)
            {
                var colorCode = linkable.GetLinkColor()?.ToHexString();
                link = "<color=#" + colorCode + ">" + link + "</color>";
            }

            return link;

        }
        
        public static string Link(ILinkable linkable, bool sign = false,
                                  System.Func<string, string> textGetter = null,
                                  System.Func<ILinkable, string> additionalTextGetter = null, bool colored = true)
        {
            if(linkable == null)
                return "";
            
            var icon = "";
            if (linkable.GetLinkIcon() != null)
                icon = Icon(linkable.GetLinkIcon().name) + " ";
            // sign chooses GetLinkSignName over GetLinkName.
            var text = sign ? linkable.GetLinkSignName() : linkable.GetLinkName();
            if(textGetter != null)
                text = textGetter(text);
            
            if (additionalTextGetter != null)
                text = text + " " +  additionalTextGetter(linkable);
            
            // Example: ID "x", name "Gold", no icon and no colour give <nobr><link="x">
            // Gold</link></nobr>, with a space before the text inside the link. A colour wraps the
            // whole string in a <color> tag.
            var link = "<nobr>" + icon +  "<link=\"" + linkable.GetLinkID() + "\"> " + text + "</link></nobr>";
            if (colored && linkable.GetLinkColor() != null)
            {
                var colorCode = linkable.GetLinkColor()?.ToHexString();
                link = "<color=#" + colorCode + ">" + link + "</color>";
            }

            return link;
        }
    }
}
