// Stand-in for UnityEngine.UI's graphics (Graphic, MaskableGraphic, Image, RawImage): what they show, kept as plain values; nothing is drawn. An enabled graphic of a canvas with a GraphicRaycaster can be hit by the EventSystem's raycast.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static readonly List<Graphic> active = new List<Graphic>();
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        [SerializeField] private Material m_Material;

        /// <summary>The enabled graphics, in the order they were enabled.</summary>
        internal static IEnumerable<Graphic> Active => active.ToArray();

        public Color color { get => m_Color; set => m_Color = value; }
        public bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public Material material { get => m_Material; set => m_Material = value; }
        public RectTransform rectTransform => transform as RectTransform;

        protected override void OnEnable()
        {
            base.OnEnable();
            active.Add(this);
        }

        protected override void OnDisable()
        {
            active.Remove(this);
            base.OnDisable();
        }

        /// <summary>Whether the screen point falls inside this graphic's rectangle.</summary>
        internal bool Contains(Vector2 point)
        {
            var rect = rectTransform;
            if (rect == null) return false;
            var canvas = GetComponentInParent<Canvas>();
            if (!canvas || !canvas.TryGetComponent(out GraphicRaycaster raycaster) || !raycaster.isActiveAndEnabled) return false;
            point = canvas.rootCanvas.FromScreen(point);
            foreach (var group in GetComponentsInParent<CanvasGroup>())
            {
                if (!group.blocksRaycasts) return false;
                if (group.ignoreParentGroups) break;
            }
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return point.x >= Mathf.Min(corners[0].x, corners[2].x) && point.x <= Mathf.Max(corners[0].x, corners[2].x)
                && point.y >= Mathf.Min(corners[0].y, corners[2].y) && point.y <= Mathf.Max(corners[0].y, corners[2].y);
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    /// <summary>What lets the event system's pointer hit the graphics of its canvas.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour { }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }

        /// <summary>Sizes the rectangle to the sprite's pixels (at the canvas' 100 reference pixels per unit).</summary>
        public void SetNativeSize()
        {
            if (m_Sprite == null || rectTransform == null) return;
            var scale = m_Sprite.pixelsPerUnit / 100f;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(m_Sprite.rect.width / scale, m_Sprite.rect.height / scale);
        }
    }

    public class RawImage : MaskableGraphic { }
}
