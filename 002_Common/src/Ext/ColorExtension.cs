using UnityEngine;

namespace Common.Ext {
  public static class ColorExtension {
    public static Color WithAlpha(this Color color, float alpha) {
      return new Color(color.r, color.g, color.b, alpha);
    }

    /// <summary>
    /// Equal as 8-bit RGBA, the precision of texture pixels.
    /// </summary>
    public static bool IsEqualTo(this Color color, Color other) {
      return color.ToNonCollisionHash() == other.ToNonCollisionHash();
    }

    /// <summary>
    /// The 8-bit RGBA channels packed into one number: distinct for every distinct 8-bit colour.
    /// </summary>
    public static uint ToNonCollisionHash(this Color color) {
      Color32 c = color;
      return (uint)c.r << 24 | (uint)c.g << 16 | (uint)c.b << 8 | c.a;
    }

    /// <summary>
    /// The colour of level (0-based) out of levelCount levels: from red for the lowest through
    /// yellow to green for the highest.
    /// </summary>
    public static Color GetColorByLevel(this int level, int levelCount) {
      var t = levelCount > 1 ? Mathf.Clamp01((float)level / (levelCount - 1)) : 1f;
      return Color.HSVToRGB(t / 3f, 1f, 1f);
    }

    /// <summary>
    /// "RRGGBBAA", as rich-text colour tags take it after '#'.
    /// </summary>
    public static string ToHexString(this Color color) {
      return color.ToNonCollisionHash().ToString("X8");
    }
  }
}
