using UnityEngine;

namespace Common.Unity.Ext {
  public static class Collider2DExtension {
    /// <summary>
    /// The world-space rect of the collider's bounds.
    /// </summary>
    public static Rect GetWorldRect(this Collider2D collider) {
      var bounds = collider.bounds;
      return new Rect(bounds.min.x, bounds.min.y, bounds.size.x, bounds.size.y);
    }

    /// <summary>
    /// True when the world point lies inside the box; worked out from the box's own geometry, so it
    /// also answers for inactive objects and before physics has run.
    /// </summary>
    public static bool IsPointWithinCollider(this BoxCollider2D collider, Vector2 point) {
      var local = (Vector2)collider.transform.InverseTransformPoint(point) - collider.offset;
      return Mathf.Abs(local.x) <= collider.size.x / 2 && Mathf.Abs(local.y) <= collider.size.y / 2;
    }
  }
}
