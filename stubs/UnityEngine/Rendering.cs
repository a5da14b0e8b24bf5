// Stand-in for Unity's rendering types (Sprite, Texture, Material, renderers, Camera, Canvas), Screen and Cursor:
// plain holders of their settings; nothing renders here.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum SpriteAlignment { Center, TopLeft, TopCenter, TopRight, LeftCenter, RightCenter, BottomLeft, BottomCenter, BottomRight, Custom }
    public enum SpriteDrawMode { Simple, Sliced, Tiled }
    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }
    public enum SpriteMeshType { FullRect, Tight }
    public enum SpritePackingMode { Tight, Rectangle }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 center { get; set; }
        public Vector3 size { get; set; }
        public Vector3 extents => size * 0.5f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public bool Contains(Vector3 point) => point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y && point.z >= min.z && point.z <= max.z;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>A texture in memory: its pixels are kept, so reading back what was written works.</summary>
    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        /// <summary>
        /// The format and mipChain arguments are ignored here, and every texture holds one Color
        /// per pixel.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>
        /// Coordinates outside the texture are always clamped to the nearest edge pixel and
        /// wrapMode is never consulted, whereas Unity repeats them when the wrap mode is Repeat.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color; }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public Color32[] GetPixels32() => Array.ConvertAll(pixels, c => (Color32)c);
        public void SetPixels32(Color32[] colors) => SetPixels(Array.ConvertAll(colors, c => (Color)c));
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors) => SetPixels(x, y, blockWidth, blockHeight, Array.ConvertAll(colors, c => (Color)c));
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (var j = 0; j < blockHeight; j++) for (var i = 0; i < blockWidth; i++) result[j * blockWidth + i] = GetPixel(x + i, y + j);
            return result;
        }
        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (var j = 0; j < blockHeight; j++) for (var i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        /// <summary>
        /// Does nothing here, whereas Unity uploads the pixel changes to the GPU; in this stub a
        /// SetPixel write is readable straight away without it.
        /// </summary>
        public void Apply() { }

        /// <summary>Copies the block out of the active render texture into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var from = RenderTexture.active;
            if (from == null) return;
            for (var j = 0; j < (int)source.height; j++)
                for (var i = 0; i < (int)source.width; i++)
                    SetPixel(destX + i, destY + j, from.GetPixel((int)source.x + i, (int)source.y + j));
        }
        /// <summary>
        /// Any non-empty array returns true without decoding, so the texture keeps its size and its
        /// pixels, whereas Unity decodes PNG or JPG data and resizes the texture to match the
        /// image.
        /// </summary>
        public bool LoadImage(byte[] data) => data != null && data.Length > 0;
    }

    /// <summary>A camera's target: pixels kept in memory (blank, as nothing renders).</summary>
    public class RenderTexture : Texture2D
    {
        /// <summary>
        /// The depth argument is ignored, and unlike Unity this RenderTexture derives from
        /// Texture2D, which is how ReadPixels can call GetPixel on it.
        /// </summary>
        public RenderTexture(int width, int height, int depth) : base(width, height) { }
        public static RenderTexture active { get; set; }
        public bool Create() => true;
        public void Release() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public SpritePackingMode packingMode => SpritePackingMode.Rectangle;
        public Bounds bounds => new Bounds(new Vector3((rect.width / 2 - pivot.x) / pixelsPerUnit, (rect.height / 2 - pivot.y) / pixelsPerUnit), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border };

        /// <summary>A blank placeholder sprite for art the project doesn't ship.</summary>
        public static Sprite Blank(string name) => new Sprite { name = name, texture = new Texture2D(1, 1), rect = new Rect(0, 0, 1, 1) };
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader with the given name, whereas Unity returns null for a name
        /// it doesn't know.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }
        /// <summary>
        /// Unlike Unity's copy constructor, this one does not copy the enabled keywords.
        /// </summary>
        public Material(Material source) { shader = source.shader; color = source.color; foreach (var p in source.properties) properties[p.Key] = p.Value; }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public void SetFloat(string property, float value) => properties[property] = value;
        public float GetFloat(string property) => properties.TryGetValue(property, out var v) ? (float)v : 0f;
        public void SetInt(string property, int value) => properties[property] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }

    public class Renderer : Component
    {
        private Material[] materialArray = Array.Empty<Material>();
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public uint renderingLayerMask { get; set; } = 1;
        /// <summary>
        /// A zero-size box at the transform's position, whereas Unity gives the world bounds of the
        /// drawn geometry.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
        /// <summary>
        /// The getter returns the very object stored in the array, whereas Unity's material getter
        /// gives this renderer its own copy of the shared material. Setting it replaces the whole
        /// array with a one-element array.
        /// </summary>
        public Material material { get => materialArray.Length > 0 ? materialArray[0] : null; set => materialArray = new[] { value }; }
        public Material sharedMaterial { get => material; set => material = value; }
        public Material[] materials { get => materialArray; set => materialArray = value ?? Array.Empty<Material>(); }
        public Material[] sharedMaterials { get => materials; set => materials = value; }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
        public SpriteDrawMode drawMode { get; set; }
        public SpriteTileMode tileMode { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }
    }

    /// <summary>A mask's sprite and the sorting range it covers; nothing is masked here.</summary>
    public class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
        public bool isCustomRangeActive { get; set; }
        public int frontSortingLayerID { get; set; }
        public int frontSortingOrder { get; set; }
        public int backSortingLayerID { get; set; }
        public int backSortingOrder { get; set; }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] points = Array.Empty<Vector3>();
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve();
        public bool loop { get; set; }
        public LineTextureMode textureMode { get; set; }
        public LineAlignment alignment { get; set; }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
    }

    public struct Keyframe
    {
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
        public float time { get; set; }
        public float value { get; set; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = Array.Empty<Keyframe>();

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        /// <summary>Linear interpolation between the keys.</summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (var i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, time));
            return keys[keys.Length - 1].value;
        }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Returns whatever Camera is found first, whereas Unity returns the first enabled camera
        /// tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectOfType<Camera>();
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }
        public void Render() { }
        /// <summary>
        /// These always report the screen size, whereas Unity reports the targetTexture size when
        /// one is set.
        /// </summary>
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        /// <summary>
        /// For example, an orthographicSize of 5 on a 1080-pixel-high screen gives 10/1080, about
        /// 0.00926 units per pixel. A point one unit to the right of the camera then lands at 108 +
        /// 960 = 1068 on a 1920-pixel-wide screen.
        /// </summary>
        private float UnitsPerPixel => orthographicSize * 2f / Screen.height;

        /// <summary>
        /// This always projects orthographically from the camera's position, and both the
        /// orthographic flag and the camera's rotation are ignored.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = position - transform.position;
            return new Vector3(local.x / UnitsPerPixel + Screen.width / 2f, local.y / UnitsPerPixel + Screen.height / 2f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var p = transform.position;
            // The input z is returned as the world z. In Unity, z is a distance in front of the
            // camera, so the world z would be the camera's z plus position.z.
            return new Vector3(p.x + (position.x - Screen.width / 2f) * UnitsPerPixel, p.y + (position.y - Screen.height / 2f) * UnitsPerPixel, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        public Vector3 WorldToViewportPoint(Vector3 position) => ScreenToViewportPoint(WorldToScreenPoint(position));
        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);

        /// <summary>From the camera's plane straight into the scene, as an orthographic camera casts.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            var world = ScreenToWorldPoint(position);
            return new Ray(new Vector3(world.x, world.y, transform.position.z), Vector3.forward);
        }
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    /// <summary>
    /// A canvas. Here a screen-space canvas has its origin at the screen's bottom-left corner, a unit a pixel: an overlay
    /// one in world units, a root one in ScreenSpaceCamera mode stands in front of its camera (placed each frame), so
    /// its elements are seen through that camera where an overlay one would show them.
    /// </summary>
    public class Canvas : Behaviour
    {
        [SerializeField] private RenderMode m_RenderMode;
        [SerializeField] private Camera m_Camera;

        static Canvas() => EngineLoop.AddFrameHook(() => { foreach (var canvas in FindObjectsOfType<Canvas>()) canvas.Place(); });

        public Camera worldCamera { get => m_Camera; set => m_Camera = value; }
        public RenderMode renderMode { get => m_RenderMode; set => m_RenderMode = value; }

        internal override void OnObjectActivated() => Place();

        private void Place()
        {
            if (m_RenderMode != RenderMode.ScreenSpaceCamera || !m_Camera || transform.parent != null) return;
            var unit = m_Camera.orthographicSize * 2f / Screen.height;
            // Unity places a ScreenSpaceCamera canvas at its planeDistance in front of the camera,
            // whereas this stub always places it 1 unit in front, with its origin at the screen's
            // bottom-left corner. For scale, an orthographicSize of 5 at a height of 1080 gives
            // about 0.00926 per unit.
            transform.position = m_Camera.ScreenToWorldPoint(new Vector3(0, 0, m_Camera.transform.position.z + 1f));
            transform.localScale = new Vector3(unit, unit, unit);
        }

        /// <summary>The point in this canvas' world units under a screen point.</summary>
        internal Vector2 FromScreen(Vector2 point) => m_RenderMode == RenderMode.ScreenSpaceCamera && m_Camera ? (Vector2)m_Camera.ScreenToWorldPoint(point) : point;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Canvas rootCanvas { get { var c = this; foreach (var p in GetComponentsInParent<Canvas>(true)) c = p; return c; } }
        /// <summary>
        /// Does nothing here, whereas Unity runs pending canvas layout updates at once.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    /// <summary>Alpha and raycast flags of a UI subtree.</summary>
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public struct DrivenRectTransformTracker
    {
        private List<RectTransform> driven;
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) => (driven ??= new List<RectTransform>()).Add(rectTransform);
        public void Clear() => driven?.Clear();
    }

    [Flags]
    public enum DrivenTransformProperties { None = 0, All = -1, AnchoredPositionX = 2, AnchoredPositionY = 4, AnchorMinX = 256, AnchorMinY = 512, AnchorMaxX = 1024, AnchorMaxY = 2048, SizeDeltaX = 4096, SizeDeltaY = 8192, PivotX = 16384, PivotY = 32768, SizeDelta = 12288, AnchoredPosition = 6, Anchors = 3840 }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }
        public int refreshRate => (int)Math.Round(refreshRateRatio.value);
        public override string ToString() => $"{width} x {height}";
    }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
        public double value => denominator == 0 ? 0 : (double)numerator / denominator;
    }

    /// <summary>The window: its size and mode are kept as set, and across a restart in the preferences, as the engine keeps them.</summary>
    public static class Screen
    {
        private const string WidthKey = "Screenmanager Resolution Width", HeightKey = "Screenmanager Resolution Height", ModeKey = "Screenmanager Fullscreen mode";
        private static FullScreenMode mode = (FullScreenMode)PlayerPrefs.GetInt(ModeKey, (int)FullScreenMode.Windowed);

        public static int width { get; private set; } = PlayerPrefs.GetInt(WidthKey, 1920);
        public static int height { get; private set; } = PlayerPrefs.GetInt(HeightKey, 1080);
        public static FullScreenMode fullScreenMode { get => mode; set => PlayerPrefs.SetInt(ModeKey, (int)(mode = value)); }
        public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        private static RefreshRate refreshRate = new RefreshRate { numerator = 60, denominator = 1 };
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRateRatio = refreshRate };

        public static Resolution[] resolutions { get; } =
        {
            new Resolution { width = 1280, height = 720, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } },
            new Resolution { width = 1920, height = 1080, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } },
            new Resolution { width = 2560, height = 1440, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } },
        };

        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            // The new size takes effect immediately in this stub, whereas Unity applies a
            // resolution change only once the current frame has finished.
            PlayerPrefs.SetInt(WidthKey, width = w);
            PlayerPrefs.SetInt(HeightKey, height = h);
            fullScreenMode = mode;
        }
        public static void SetResolution(int w, int h, bool fullscreen) => SetResolution(w, h, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);

        public static void SetResolution(int w, int h, bool fullscreen, int preferredRefreshRate)
        {
            SetResolution(w, h, fullscreen);
            if (preferredRefreshRate > 0) refreshRate = new RefreshRate { numerator = (uint)preferredRefreshRate, denominator = 1 };
        }

        public static void SetResolution(int w, int h, FullScreenMode mode, RefreshRate preferredRefreshRate)
        {
            SetResolution(w, h, mode);
            if (preferredRefreshRate.value > 0) refreshRate = preferredRefreshRate;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    /// <summary>The one monitor of the headless run; activating it only marks it active.</summary>
    public class Display
    {
        public static Display[] displays { get; } = { new Display() };
        /// <summary>
        /// These follow the size last set through Screen, whereas Unity reports the monitor's
        /// native resolution, which SetResolution does not change.
        /// </summary>
        public int systemWidth => Screen.currentResolution.width;
        public int systemHeight => Screen.currentResolution.height;
        public bool active { get; private set; } = true;
        public void Activate() => active = true;
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }
}
