using UnityEngine;

namespace Common.Ext {
  public static class TextureExtension {
    /// <summary>
    /// The pixels of the rect (e.g. a sprite's rect in its atlas), row by row from the bottom.
    /// </summary>
    public static Color32[] GetRegionPixels32(this Texture2D texture, Rect rect) {
      var pixels = texture.GetPixels((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height);
      var result = new Color32[pixels.Length];
      for (var i = 0; i < pixels.Length; i++) result[i] = pixels[i];
      return result;
    }

    /// <summary>
    /// Copies the size.x by size.y block at offset out of what the render texture holds.
    /// </summary>
    public static Texture2D ToTexture2D(this RenderTexture renderTexture, Vector2Int offset, Vector2Int size) {
      var previous = RenderTexture.active;
      RenderTexture.active = renderTexture;
      var texture = new Texture2D(size.x, size.y, TextureFormat.RGBA32, false);
      texture.ReadPixels(new Rect(offset.x, offset.y, size.x, size.y), 0, 0);
      texture.Apply();
      RenderTexture.active = previous;
      return texture;
    }
  }
}
