// Stand-in for Unity's ParticleSystem and the small engine helpers the scripts call (layers, sorting layers,
// colour strings, rect tests): settings kept, nothing drawn.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the particle system and small engine helpers: Play and Stop only flip the playing
    /// flag, and nothing is emitted or drawn, while the module structs read and write one shared
    /// Settings object.
    /// </summary>
    public class ParticleSystem : Component
    {
        private readonly Settings settings = new Settings();
        private bool playing;

        public MainModule main => new MainModule(settings);
        public EmissionModule emission => new EmissionModule(settings);
        public ShapeModule shape => new ShapeModule(settings);
        public ForceOverLifetimeModule forceOverLifetime => new ForceOverLifetimeModule(settings);
        public bool isPlaying => playing;
        public void Play() => playing = true;
        public void Stop() => playing = false;

        internal class Settings
        {
            public float simulationSpeed = 1f;
            public bool emissionEnabled = true;
            public MinMaxCurve rateOverTime = new MinMaxCurve(10f);
            public Vector3 shapeScale = Vector3.one;
            public bool forceEnabled;
            public MinMaxCurve forceX;
        }

        /// <summary>The modules are views on the system's settings: a copy of the struct still writes through, as in the engine.</summary>
        public struct MainModule
        {
            private readonly Settings settings;
            internal MainModule(Settings settings) { this.settings = settings; }
            public float simulationSpeed { get => settings.simulationSpeed; set => settings.simulationSpeed = value; }
        }

        public struct EmissionModule
        {
            private readonly Settings settings;
            internal EmissionModule(Settings settings) { this.settings = settings; }
            public bool enabled { get => settings.emissionEnabled; set => settings.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => settings.rateOverTime; set => settings.rateOverTime = value; }
        }

        public struct ShapeModule
        {
            private readonly Settings settings;
            internal ShapeModule(Settings settings) { this.settings = settings; }
            public Vector3 scale { get => settings.shapeScale; set => settings.shapeScale = value; }
        }

        public struct ForceOverLifetimeModule
        {
            private readonly Settings settings;
            internal ForceOverLifetimeModule(Settings settings) { this.settings = settings; }
            public bool enabled { get => settings.forceEnabled; set => settings.forceEnabled = value; }
            public MinMaxCurve x { get => settings.forceX; set => settings.forceX = value; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }
            public float constant { get; set; }
        }
    }

    public struct LayerMask
    {
        // The engine's layers, then the project's own (its tag manager's, from 8).
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "TableBorder" };
        public int value { get; set; }
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
        public static int GetMask(params string[] layerNames) { var mask = 0; foreach (var n in layerNames) { var l = NameToLayer(n); if (l >= 0) mask |= 1 << l; } return mask; }
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct SortingLayer
    {
        /// <summary>
        /// IDs come from the name's string hash, which .NET varies from one run to the next, unlike
        /// Unity's IDs, which come from the project's sorting layers.
        /// </summary>
        public static int NameToID(string name) => string.IsNullOrEmpty(name) || name == "Default" ? 0 : name.GetHashCode();
    }

    public enum LineAlignment { View, TransformZ }
    public enum SpriteTileMode { Continuous, Adaptive }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color) { Color32 c = color; return $"{c.r:X2}{c.g:X2}{c.b:X2}"; }
        public static string ToHtmlStringRGBA(Color color) { Color32 c = color; return $"{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}"; }

        /// <summary>Reads #RGB, #RRGGBB or #RRGGBBAA.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = Color.white;
            if (string.IsNullOrEmpty(htmlString)) return false;
            var hex = htmlString.TrimStart('#');
            if (hex.Length == 3) hex = $"{hex[0]}{hex[0]}{hex[1]}{hex[1]}{hex[2]}{hex[2]}";
            if (hex.Length == 6) hex += "FF";
            // Only hex is read, so colour names such as red give false here, unlike Unity, which
            // accepts them.
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v)) return false;
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null)
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            if (cam != null) for (var i = 0; i < 4; i++) corners[i] = cam.WorldToScreenPoint(corners[i]);
            return screenPoint.x >= corners[0].x && screenPoint.x <= corners[2].x && screenPoint.y >= corners[0].y && screenPoint.y <= corners[2].y;
        }
    }
}
