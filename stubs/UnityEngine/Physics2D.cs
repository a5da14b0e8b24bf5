// Stand-in for Unity's 2D physics: colliders keep their shape in local space, and the queries (points, circles,
// rays, overlaps) test the live colliders' bounds; nothing is simulated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Each collider here reduces to an axis-aligned box built from its position, offset, size and
    /// lossy scale, and the base collider's box has zero size. Every query first keeps the enabled
    /// colliders in the layer mask (OverlapCollider and Raycast take all layers) and then tests
    /// only those boxes.
    /// </summary>
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position + (Vector3)offset, Vector3.zero);
        public bool OverlapPoint(Vector2 point) => enabled && bounds.Contains(new Vector3(point.x, point.y, bounds.center.z));
    }

    public class BoxCollider2D : Collider2D
    {
        /// <summary>Serialized, as the engine's m_Size: a prefab sets it.</summary>
        [SerializeField] private Vector2 m_Size = Vector2.one;
        public Vector2 size { get => m_Size; set => m_Size = value; }
        /// <summary>
        /// Unity tests a rotated box against its turned outline, while here only the centre follows
        /// the transform and the extents stay axis-aligned.
        /// </summary>
        public override Bounds bounds => ScaledBounds(transform, offset, size);

        /// <summary>A flipped (negative) scale mirrors the box but doesn't turn its size inside out.</summary>
        internal static Bounds ScaledBounds(Transform transform, Vector2 offset, Vector2 size)
        {
            var scale = transform.lossyScale;
            return new Bounds(transform.TransformPoint(offset), new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), 0));
        }
    }

    public enum CapsuleDirection2D { Vertical, Horizontal }

    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public CapsuleDirection2D direction { get; set; }
        /// <summary>
        /// The capsule is taken as its whole box, so points in its cut-off corners count as hits,
        /// unlike Unity, which tests the rounded ends.
        /// </summary>
        public override Bounds bounds => BoxCollider2D.ScaledBounds(transform, offset, size);
    }

    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }

    /// <summary>A body's settings; no forces move it here.</summary>
    public class Rigidbody2D : Component
    {
        public RigidbodyConstraints2D constraints { get; set; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
    }

    /// <summary>The filter as the scripts build it (default): it lets every collider through.</summary>
    public struct ContactFilter2D
    {
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        private static IEnumerable<Collider2D> Live(int layerMask) =>
            Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) =>
            Live(layerMask).FirstOrDefault(c => c.OverlapPoint(point));

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) =>
            Live(layerMask).Where(c =>
            {
                var b = c.bounds;
                var nearest = new Vector2(Mathf.Clamp(point.x, b.min.x, b.max.x), Mathf.Clamp(point.y, b.min.y, b.max.y));
                return (nearest - point).sqrMagnitude <= radius * radius;
            }).ToArray();

        /// <summary>The colliders whose bounds overlap the given collider's, that one left out.</summary>
        public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, Collider2D[] results)
        {
            var b = collider.bounds;
            var count = 0;
            foreach (var other in Live(~0))
            {
                if (count == results.Length) break;
                var o = other.bounds;
                if (other != collider && o.min.x <= b.max.x && o.max.x >= b.min.x && o.min.y <= b.max.y && o.max.y >= b.min.y) results[count++] = other;
            }
            return count;
        }

        /// <summary>A 3D ray against the colliders, each in the plane of its z: nearest first.</summary>
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit2D>();
            if (Mathf.Abs(ray.direction.z) < 1e-6f) return hits.ToArray();
            foreach (var c in Live(layerMask))
            {
                var t = (c.bounds.center.z - ray.origin.z) / ray.direction.z;
                var p = ray.GetPoint(t);
                if (t >= 0 && t <= distance && c.OverlapPoint(p)) hits.Add(new RaycastHit2D { collider = c, point = p, distance = t });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = GetRayIntersectionAll(ray, distance, layerMask);
            var count = Math.Min(hits.Length, results.Length);
            Array.Copy(hits, results, count);
            return count;
        }

        /// <summary>A 2D ray against the colliders' boxes: each hit is where the ray enters (its origin when it starts inside).</summary>
        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, List<RaycastHit2D> results, float distance = float.PositiveInfinity)
        {
            results.Clear();
            direction = direction.normalized;
            foreach (var c in Live(~0))
            {
                var b = c.bounds;
                float near = 0f, far = distance;
                if (!Slab(origin.x, direction.x, b.min.x, b.max.x, ref near, ref far) || !Slab(origin.y, direction.y, b.min.y, b.max.y, ref near, ref far)) continue;
                results.Add(new RaycastHit2D { collider = c, point = origin + direction * near, distance = near });
            }
            results.Sort((a, b) => a.distance.CompareTo(b.distance));
            return results.Count;
        }

        private static bool Slab(float origin, float direction, float min, float max, ref float near, ref float far)
        {
            if (Mathf.Abs(direction) < 1e-6f) return origin >= min && origin <= max;
            var t1 = (min - origin) / direction;
            var t2 = (max - origin) / direction;
            near = Mathf.Max(near, Mathf.Min(t1, t2));
            far = Mathf.Min(far, Mathf.Max(t1, t2));
            return near <= far;
        }
    }
}
