// Stand-in for Unity's Time, Random, Application and PlayerPrefs: the values the scripts read, kept for real.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the engine's clock, random numbers, application facts and player preferences in plain
    /// static state, and the frame loop sets the clock. Preferences live in a JSON file under
    /// persistentDataPath, which is loaded on first use and written by Save or Quit.
    /// </summary>
    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Random
    {
        private static System.Random random = new System.Random();

        public static float value => (float)random.NextDouble();
        /// <summary>
        /// The result never reaches maxInclusive, because NextDouble stays below 1, unlike Unity,
        /// where the float maximum can be returned.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : random.Next(minInclusive, maxExclusive);

        public static Vector2 insideUnitCircle
        {
            get
            {
                var angle = value * MathF.PI * 2;
                var radius = MathF.Sqrt(value);
                return new Vector2(MathF.Cos(angle) * radius, MathF.Sin(angle) * radius);
            }
        }
    }

    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, WindowsEditor, OSXEditor, LinuxEditor }

    public enum SystemLanguage { Arabic, Belarusian, Chinese, ChineseSimplified, ChineseTraditional, Czech, English, French, German, Italian, Japanese, Korean, Polish, Portuguese, Russian, Spanish, Turkish, Ukrainian, Unknown }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static bool isPlaying { get; internal set; } = true;
        public static bool isEditor => false;
        public static string version => "1.0";
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        /// <summary>The system's language: the process's UI culture (on Linux, LANG), Unknown where none fits.</summary>
        public static SystemLanguage systemLanguage =>
            Enum.TryParse<SystemLanguage>(CultureInfo.CurrentUICulture.EnglishName.Split(' ')[0], out var language) ? language : SystemLanguage.Unknown;
        public static event Action quitting;

        /// <summary>The game's folder: where 001_App/ lies (the working folder or one of its parents).</summary>
        public static string dataPath { get; } = FindDataPath();

        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "game-persistent-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Only logs the address, unlike Unity, which opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        /// <summary>As the engine quits: the quitting event, then the preferences written to disk.</summary>
        public static void Quit()
        {
            quitting?.Invoke();
            PlayerPrefs.Save();
            // Quit only clears isPlaying and never ends the process, unlike Unity's player.
            isPlaying = false;
        }

        private static string FindDataPath()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var candidate = Path.Combine(dir.FullName, "001_App");
                if (Directory.Exists(candidate)) return candidate;
            }
            for (var dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
            {
                var candidate = Path.Combine(dir.FullName, "001_App");
                if (Directory.Exists(candidate)) return candidate;
            }
            return Directory.GetCurrentDirectory();
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                    : new Dictionary<string, object>();
                return values;
            }
        }

        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? Convert.ToInt32(v) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) ? Convert.ToSingle(v) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? Convert.ToString(v) : defaultValue;
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));

        /// <summary>Forgets what was read, so the next read loads the file again.</summary>
        internal static void Reload() => values = null;
    }
}
