using UnityEngine;

namespace App.View.Space
{
    public partial class SpaceStationView
    {
        /// <summary>
        /// Fits the camera's movement limits to the area the rendered blocks cover, so the camera
        /// can pan over the whole station and no further. Without blocks or a camera the limits
        /// stay as they are.
        /// </summary>
        private void UpdateViewSize()
        {
            if (!cameraMovement.Try(out var movement)) return;

            var min = new Vector2(float.MaxValue, float.MaxValue);
            var max = new Vector2(float.MinValue, float.MinValue);
            foreach (var blockView in GetComponentsInChildren<SpaceStationBlockView>())
            {
                if (!blockView.Collider2D) continue;
                var bounds = blockView.Collider2D.bounds;
                min = Vector2.Min(min, bounds.min);
                max = Vector2.Max(max, bounds.max);
            }

            if (min.x > max.x) return;

            movement.LimitMinMoving = min;
            movement.LimitMaxMoving = max;
        }
    }
}
