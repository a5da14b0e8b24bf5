// Stand-in for URP's 2D PixelPerfectCamera: its settings, and the pixel ratio they give at the current screen size.
namespace UnityEngine.Experimental.Rendering.Universal
{
    [RequireComponent(typeof(Camera))]
    public class PixelPerfectCamera : MonoBehaviour
    {
        public enum GridSnapping { None, PixelSnapping, UpscaleRenderTexture }

        [SerializeField] private int m_AssetsPPU = 100;
        [SerializeField] private int m_RefResolutionX = 320;
        [SerializeField] private int m_RefResolutionY = 180;
        [SerializeField] private GridSnapping m_GridSnapping;

        public int assetsPPU { get => m_AssetsPPU; set => m_AssetsPPU = value > 0 ? value : 1; }
        public int refResolutionX { get => m_RefResolutionX; set => m_RefResolutionX = value > 0 ? value : 1; }
        public int refResolutionY { get => m_RefResolutionY; set => m_RefResolutionY = value > 0 ? value : 1; }
        public GridSnapping gridSnapping { get => m_GridSnapping; set => m_GridSnapping = value; }

        public bool upscaleRT
        {
            get => m_GridSnapping == GridSnapping.UpscaleRenderTexture;
            set => m_GridSnapping = value ? GridSnapping.UpscaleRenderTexture : GridSnapping.None;
        }

        public bool pixelSnapping
        {
            get => m_GridSnapping == GridSnapping.PixelSnapping;
            set => m_GridSnapping = value ? GridSnapping.PixelSnapping : GridSnapping.None;
        }

        /// <summary>How many screen pixels one reference pixel takes: the whole number the reference resolution fits into the screen.</summary>
        public int pixelRatio => Mathf.Max(1, Mathf.Min(Screen.width / m_RefResolutionX, Screen.height / m_RefResolutionY));
    }
}
