using System.Collections.Generic;
using Common.Types;
using UnityEngine;

namespace Common.UX {
  /// <summary>
  /// RichTexts helpers called on the text or the linkable itself: "title".Bolded(), trait.Link().
  /// </summary>
  public static class RichTextExtension {
    public static string Bolded(this string text) => RichTexts.Bolded(text);

    public static string Bolded(this int number) => RichTexts.Bolded(number);

    public static string Colored(this string text, Color color) => RichTexts.Colored(text, color);

    /// <summary>
    /// Colored, in cyan unless a colour is given.
    /// </summary>
    public static string Clrd(this string text, Color? color = null) => RichTexts.Colored(text, color ?? Color.cyan);

    public static string Sized(this string text, int size) => RichTexts.Sized(text, size);

    public static string Link(this ILinkable linkable) => RichTexts.Link(linkable);

    public static string Links(this IEnumerable<ILinkable> linkables, string sep = "  ", bool sign = false,
      string emptyString = "", string before = "") =>
      RichTexts.Links(linkables, sep, sign, emptyString, before: before);
  }
}
