using UnityEngine;

namespace Common.Unity.Ext {
  public static class RectTransformExtension {
    /// <summary>
    /// The world-space rect that the corners of the RectTransform span.
    /// </summary>
    public static Rect GetWorldRect(this RectTransform rectTransform) {
      var corners = new Vector3[4];
      rectTransform.GetWorldCorners(corners);
      float minX = corners[0].x, minY = corners[0].y, maxX = minX, maxY = minY;
      foreach (var corner in corners) {
        minX = Mathf.Min(minX, corner.x);
        minY = Mathf.Min(minY, corner.y);
        maxX = Mathf.Max(maxX, corner.x);
        maxY = Mathf.Max(maxY, corner.y);
      }
      return new Rect(minX, minY, maxX - minX, maxY - minY);
    }

    /// <summary>
    /// Sets the left and right insets from the anchors, as the inspector's Left and Right.
    /// </summary>
    public static void SetLeftRight(this RectTransform rectTransform, float inset) {
      rectTransform.offsetMin = new Vector2(inset, rectTransform.offsetMin.y);
      rectTransform.offsetMax = new Vector2(-inset, rectTransform.offsetMax.y);
    }

    /// <summary>
    /// Sets the top and bottom insets from the anchors, as the inspector's Top and Bottom.
    /// </summary>
    public static void SetTopBottom(this RectTransform rectTransform, float inset) {
      rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, inset);
      rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, -inset);
    }

    /// <summary>
    /// True when the whole rect lies on the screen; for overlay canvases, whose world space is in
    /// screen pixels.
    /// </summary>
    public static bool IsRectTransformInsideScreen(this RectTransform rectTransform) {
      var rect = rectTransform.GetWorldRect();
      return rect.xMin >= 0 && rect.yMin >= 0 && rect.xMax <= Screen.width && rect.yMax <= Screen.height;
    }
  }
}
