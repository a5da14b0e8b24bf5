// Stand-in for UnityEngine.UI.CanvasScaler: sets its canvas' scale factor from the screen size each frame.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : EventSystems.UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

        [SerializeField] private ScaleMode m_UiScaleMode;
        [SerializeField] private ScreenMatchMode m_ScreenMatchMode;
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] private float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] private float m_MatchWidthOrHeight;
        [SerializeField] private float m_ScaleFactor = 1f;

        public ScaleMode uiScaleMode { get => m_UiScaleMode; set => m_UiScaleMode = value; }
        public ScreenMatchMode screenMatchMode { get => m_ScreenMatchMode; set => m_ScreenMatchMode = value; }
        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
        public float referencePixelsPerUnit { get => m_ReferencePixelsPerUnit; set => m_ReferencePixelsPerUnit = value; }

        protected virtual void Update()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas != null) canvas.scaleFactor = CurrentScale();
        }

        private float CurrentScale()
        {
            // ConstantPhysicalSize keeps the fixed scale factor here; Unity's scaler computes it
            // from the screen's DPI.
            if (m_UiScaleMode != ScaleMode.ScaleWithScreenSize || m_ReferenceResolution.x <= 0 || m_ReferenceResolution.y <= 0) return m_ScaleFactor;
            var w = Screen.width / m_ReferenceResolution.x;
            var h = Screen.height / m_ReferenceResolution.y;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand: return Mathf.Min(w, h);
                case ScreenMatchMode.Shrink: return Mathf.Max(w, h);
                default: return Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(w, 2f), Mathf.Log(h, 2f), m_MatchWidthOrHeight));
            }
        }
    }
}
