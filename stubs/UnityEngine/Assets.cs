// Stand-in for Unity's assets: a ScriptableObject or prefab is a JSON file of its serialized fields under
// 001_App/Resources/ (Resources.Load) and a reference to another asset is that asset's path; a missing sprite or
// audio clip is a blank one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>By the class's name (or full name); as in the engine, an unknown name logs an error and gives null.</summary>
        public static ScriptableObject CreateInstance(string className)
        {
            var type = AssetReader.FindType(className);
            if (type != null && typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) return CreateInstance(type);
            Debug.LogError($"Instance of {className} couldn't be created because there is no script with that name.");
            return null;
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            FillSerializedFields(instance);
            MonoBehaviour.FindMethod(type, "Awake")?.Invoke(instance, null);
            MonoBehaviour.FindMethod(type, "OnEnable")?.Invoke(instance, null);
            return instance;
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>The folder Resources.Load reads.</summary>
        public static string Root => Path.Combine(Application.dataPath, "Resources");

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            if (loaded.TryGetValue(path, out var cached) && cached && type.IsInstanceOfType(cached)) return cached;
            var file = Path.Combine(Root, path + ".json");
            Object asset = null;
            if (File.Exists(file)) asset = AssetReader.Read(File.ReadAllText(file), type, path, it => loaded[path] = it);
            else if (type == typeof(Sprite)) asset = Sprite.Blank(Path.GetFileName(path));
            else if (type == typeof(AudioClip)) asset = AudioClip.Create(Path.GetFileName(path), 1, 1, 44100, false);
            else if (type == typeof(TextAsset) && File.Exists(Path.Combine(Root, path + ".txt")))
                asset = new TextAsset(File.ReadAllText(Path.Combine(Root, path + ".txt"))) { name = Path.GetFileName(path) };
            if (asset) loaded[path] = asset;
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var folder = Path.Combine(Root, path);
            if (!Directory.Exists(folder)) return Array.Empty<T>();
            return Directory.GetFiles(folder, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load<T>(Path.GetRelativePath(Root, f)[..^5].Replace('\\', '/'))).Where(a => a).ToArray();
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);
    }
}
