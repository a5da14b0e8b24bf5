// Stand-in for UnityEngine.UI's graphics (Graphic, MaskableGraphic, Image, RawImage): what they show, kept as plain
// values; nothing is drawn. An enabled graphic can be hit by the EventSystem's raycast.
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

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material material { get => m_Material; set => m_Material = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();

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

        /// <summary>Whether the point, in world units, falls inside this graphic's rectangle.</summary>
        internal bool Contains(Vector2 point)
        {
            var rect = rectTransform;
            if (rect == null) return false;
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

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] private bool m_Maskable = true;
        public bool maskable { get => m_Maskable; set => m_Maskable = value; }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type;
        [SerializeField] private float m_FillAmount = 1f;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private bool m_PreserveAspect;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Type type { get => m_Type; set => m_Type = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public FillMethod fillMethod { get => m_FillMethod; set => m_FillMethod = value; }
        public bool preserveAspect { get => m_PreserveAspect; set => m_PreserveAspect = value; }

        /// <summary>Sizes the rectangle to the sprite's pixels (at the canvas' 100 reference pixels per unit).</summary>
        public void SetNativeSize()
        {
            if (m_Sprite == null || rectTransform == null) return;
            var scale = m_Sprite.pixelsPerUnit / 100f;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(m_Sprite.rect.width / scale, m_Sprite.rect.height / scale);
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture { get => m_Texture; set => m_Texture = value; }
        public Rect uvRect { get => m_UVRect; set => m_UVRect = value; }
    }
}
