using UnityEngine;

namespace Common.Unity.Ext {
  /// <summary>
  /// Conversions between sprite pixels and world units, and snapping onto the pixel grid.
  /// </summary>
  public static class VectorExtension {
    /// <summary>
    /// Pixels per world unit of the game's sprites.
    /// </summary>
    public const int PixelPerUnit = 16;

    public static Vector2 PixelToRelative(this Vector2 pixels) => pixels / PixelPerUnit;

    public static Vector3 PixelToRelative(this Vector3 pixels) => pixels / PixelPerUnit;

    public static Vector2 RelativeToPixel(this Vector2 relative) => relative * PixelPerUnit;

    public static Vector2 ToRelative(this Vector2Int pixels) => new Vector2(pixels.x, pixels.y) / PixelPerUnit;

    public static Vector2Int RoundToInt(this Vector2 v) => Vector2Int.RoundToInt(v);

    /// <summary>
    /// Rounds x and y to the nearest multiple of 1 / pixelPerUnit.
    /// </summary>
    public static Vector2 SnapTo(this Vector2 v, int pixelPerUnit) {
      return new Vector2(Snap(v.x, pixelPerUnit), Snap(v.y, pixelPerUnit));
    }

    /// <summary>
    /// Rounds x and y to the nearest multiple of 1 / pixelPerUnit; z is kept as it is.
    /// </summary>
    public static Vector3 SnapTo(this Vector3 v, int pixelPerUnit) {
      return new Vector3(Snap(v.x, pixelPerUnit), Snap(v.y, pixelPerUnit), v.z);
    }

    public static Vector2 SnapToPixel(this Vector2 v) => v.SnapTo(PixelPerUnit);

    public static Vector3 SnapToPixel(this Vector3 v) => v.SnapTo(PixelPerUnit);

    public static Vector3 WithX(this Vector3 v, float x) => new Vector3(x, v.y, v.z);

    public static Vector3 WithY(this Vector3 v, float y) => new Vector3(v.x, y, v.z);

    public static Vector3 WithZ(this Vector3 v, float z) => new Vector3(v.x, v.y, z);

    public static Vector3 WithXY(this Vector3 v, Vector2 xy) => new Vector3(xy.x, xy.y, v.z);

    public static Vector3 WithXY(this Vector3 v, float x, float y) => new Vector3(x, y, v.z);

    public static void Deconstruct(this Vector2 v, out float x, out float y) {
      x = v.x;
      y = v.y;
    }

    private static float Snap(float value, int pixelPerUnit) => Mathf.Round(value * pixelPerUnit) / pixelPerUnit;
  }
}
