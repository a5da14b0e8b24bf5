namespace Common.Ext {
  public static class TextExtension {
    public static bool IsEmpty(this string text) => string.IsNullOrEmpty(text);

    /// <summary>
    /// The text cut to maxLength characters, with the ending appended when something was cut.
    /// </summary>
    public static string Truncate(this string text, int maxLength, string ending = "...") {
      if (string.IsNullOrEmpty(text) || text.Length <= maxLength) return text;
      return text.Substring(0, maxLength) + ending;
    }
  }
}
