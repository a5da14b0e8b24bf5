/*
 * Outlines this object's rectangle with an animated LineAnimation. It adds a LineRenderer and a
 * LineAnimation in Start when they are missing. Size comes from the Collider2D bounds, else from
 * the RectTransform size passed through PixelToRelative, else 1x1. Draw and Clear need Start, and
 * LineAnimation's own Start, to have run.
 */
using System.Linq;
using Common.Unity.Ext;
using UnityEngine;

namespace Common.GFX
{
    public class LineBorder : MonoBehaviour
    {
        [SerializeField] private string sortingLayerName = "UI";
        [SerializeField] private Material material;
        [SerializeField] private int sortingOrder;
        private LineRenderer lineRenderer;
        private LineAnimation lineAnimation;
        private Collider2D collider2D;
        private RectTransform rectTransform;
        private Vector2 lastPos;

        public Material Material
        {
            get => material;
            set => material = value;
        }

        public string SortingLayerName
        {
            get => sortingLayerName;
            set => sortingLayerName = value;
        }

        public int SortingOrder
        {
            get => sortingOrder;
            set => sortingOrder = value;
        }

        private void Start()
        {
            collider2D = GetComponent<Collider2D>();
            rectTransform = GetComponent<RectTransform>();
            
            // An existing LineRenderer keeps its own settings; the serialized layer, order and
            // material are applied only to one created here.
            if (!TryGetComponent(out lineRenderer))
            {
                InitLineRenderer();
            }

            // The LineRenderer is set up first so that LineAnimation finds it as its template
            // instead of adding a plain one.
            if (!TryGetComponent(out lineAnimation))
            {
                lineAnimation = gameObject.AddComponent<LineAnimation>();
                // Duration covers the whole outline, so the four edges share 0.7 s in proportion
                // to their length.
                lineAnimation.Duration = 0.7f;
            }
        }

        private void InitLineRenderer()
        {
            lineRenderer = gameObject.AddComponent<LineRenderer>();
            lineRenderer.sortingLayerID = SortingLayer.NameToID(sortingLayerName);
            lineRenderer.sortingOrder = sortingOrder;
            if (material)
            {
                // Uses sharedMaterials so the asset material is used without a per-renderer
                // instance.
                lineRenderer.sharedMaterials = new[] {material};
            }

            lineRenderer.alignment = LineAlignment.View;
            lineRenderer.textureMode = LineTextureMode.Tile;
            // Constant width of 0.065 along the line.
            lineRenderer.widthCurve = AnimationCurve.Linear(0, 0.065f, 1, 0.065f);
        }

        public void Draw()
        {
            var size = Vector2.one;
            if (collider2D)
            {
                // Collider bounds are in world units; the RectTransform size is converted from
                // pixels.
                size = collider2D.bounds.size;
            }
            else if (rectTransform)
            {
                size = rectTransform.rect.size.PixelToRelative();
            }

            var offset = Vector2.zero;
            if (collider2D)
            {
                // The collider's local offset is added unscaled to the world position.
                offset = collider2D.offset;
            }

            var pos = transform.position;
            // Five corners close the loop, starting and ending bottom-left and going
            // counter-clockwise. With pos (0,0) and size (2,1) they are (-1,-0.5), (1,-0.5),
            // (1,0.5), (-1,0.5), (-1,-0.5).
            var vertices = new[]
            {
                new Vector2(pos.x - size.x / 2, pos.y - size.y / 2) + offset,
                new Vector2(pos.x + size.x / 2, pos.y - size.y / 2) + offset,
                new Vector2(pos.x + size.x / 2, pos.y + size.y / 2) + offset,
                new Vector2(pos.x - size.x / 2, pos.y + size.y / 2) + offset,
                new Vector2(pos.x - size.x / 2, pos.y - size.y / 2) + offset,
            };
            // Each corner is snapped to the pixel grid; Reverse makes the outline draw clockwise
            // from bottom-left.
            lineAnimation.Points = vertices.Select(VectorExtension.SnapToPixel).Reverse().ToArray();
            lineAnimation.Animate();
            lastPos = pos;
        }

        public void Clear()
        {
            lineAnimation.StopAnimation();
        }
    }
}
