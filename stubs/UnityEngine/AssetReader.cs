// Stand-in for the engine's asset deserialisation: reads an asset's JSON (its serialized fields by name) into a
// ScriptableObject, a prefab (an object tree: "name", "active", "rect", "position", "layer", "components" with "type", "children"; a child
// may be another prefab, "prefab": its Resources path) or any other Object, and a scene (a folder of root objects).
// A reference to another asset is its Resources path; "m_Script" names an asset's own class; "#child/path" points inside the prefab, "/Root/child/path" to
// an object of the scene being loaded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class AssetReader
    {
        [ThreadStatic] private static GameObject prefabRoot;
        [ThreadStatic] private static List<GameObject> sceneRoots;

        /// <summary>An asset that is not a prefab is handed to <paramref name="created"/> before its fields are read, so
        /// assets that refer to one another (a category and its objects) meet the same instance, as in the engine.</summary>
        public static Object Read(string json, Type type, string path, Action<Object> created = null)
        {
            var token = JToken.Parse(json);
            var asset = typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type)
                ? ReadPrefab((JObject)token, type)
                : ReadObject(token, type, System.IO.Path.GetFileName(path), created);
            if (asset) asset.name = System.IO.Path.GetFileName(path);
            return asset;
        }

        /// <summary>As the engine loads an asset: named and filled in before its Awake and OnEnable.</summary>
        private static Object ReadObject(JToken token, Type type, string name = "", Action<Object> created = null)
        {
            // As the engine's asset file names its script: an asset may be of a subclass of the type asked for.
            if ((string)(token as JObject)?["m_Script"] is { } script && FindType(script) is { } scriptType && type.IsAssignableFrom(scriptType)) type = scriptType;
            var obj = (Object)Activator.CreateInstance(type, true);
            obj.name = name;
            created?.Invoke(obj);
            if (obj is ScriptableObject) Object.FillSerializedFields(obj);
            Populate(token, obj);
            if (obj is ScriptableObject)
                foreach (var hook in new[] { "Awake", "OnEnable" }) MonoBehaviour.FindMethod(type, hook)?.Invoke(obj, null);
            return obj;
        }

        private static Object ReadPrefab(JObject token, Type type)
        {
            var outer = prefabRoot;
            EngineLoop.creatingAssets++;
            try
            {
                var fields = new List<(JObject, Component, GameObject)>();
                var root = Build(token, fields, null, false);
                PopulateAll(fields);
                return type == typeof(GameObject) ? root : root.GetComponent(type);
            }
            finally
            {
                EngineLoop.creatingAssets--;
                prefabRoot = outer;
            }
        }

        private static void PopulateAll(List<(JObject, Component, GameObject)> fields)
        {
            foreach (var (json, component, root) in fields)
            {
                prefabRoot = root;
                Populate(json, component);
            }
        }

        /// <summary>Builds an object tree; a node naming a "prefab" is that prefab's tree, with the node's name and active flag.</summary>
        private static GameObject Build(JObject token, List<(JObject, Component, GameObject)> fields, GameObject root, bool dormant)
        {
            var nested = (string)token["prefab"];
            var source = nested == null ? token : JObject.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(Resources.Root, nested + ".json")));
            var go = new GameObject((string)token["name"] ?? (string)source["name"] ?? "GameObject", source.Value<bool?>("rect") == true ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            if (dormant) go.dormant = true;
            go.SetActiveSilently(token.Value<bool?>("active") ?? source.Value<bool?>("active") ?? true);
            go.layer = source.Value<int?>("layer") ?? 0;
            if ((token["position"] ?? source["position"]) is JObject position)
                go.transform.localPosition = new Vector3((float?)position["x"] ?? 0, (float?)position["y"] ?? 0, (float?)position["z"] ?? 0);
            if (root == null || nested != null) root = go;
            foreach (var json in source["components"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
            {
                var componentType = FindType((string)json["type"]) ?? throw new JsonException("Unknown component type " + json["type"]);
                fields.Add((json, go.AddComponent(componentType), root));
            }
            foreach (var child in source["children"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                Build(child, fields, root, dormant).transform.SetParent(go.transform, false);
            return go;
        }

        /// <summary>
        /// Loads a scene as the engine does: every root object of the folder (a JSON prefab each, named after its file, in
        /// name order) is built and has its fields filled, references between them included, before the first Awake.
        /// </summary>
        public static void BuildScene(string folder)
        {
            var files = System.IO.Directory.GetFiles(System.IO.Path.Combine(Resources.Root, folder), "*.json").OrderBy(f => f, StringComparer.Ordinal);
            var fields = new List<(JObject, Component, GameObject)>();
            var (outer, outerRoot) = (sceneRoots, prefabRoot);
            sceneRoots = new List<GameObject>();
            try
            {
                foreach (var file in files)
                {
                    var root = Build(JObject.Parse(System.IO.File.ReadAllText(file)), fields, null, true);
                    root.name = System.IO.Path.GetFileNameWithoutExtension(file);
                    sceneRoots.Add(root);
                }
                PopulateAll(fields);
                foreach (var root in sceneRoots) root.Activate();
            }
            finally
            {
                (sceneRoots, prefabRoot) = (outer, outerRoot);
            }
        }

        public static Type FindType(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
            ?? AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .FirstOrDefault(t => t.Name == name);

        private static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new FieldsResolver(),
            Converters = { new ReferenceConverter() },
        });

        public static void Populate(JToken token, object target)
        {
            if (!(token is JObject json)) return;
            foreach (var field in Object.SerializedFields(target.GetType()))
                if (json.TryGetValue(field.Name, out var value))
                    field.SetValue(target, value.ToObject(field.FieldType, serializer));
        }

        /// <summary>Serializes the fields Unity serializes: public ones and [SerializeField] ones.</summary>
        private class FieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                objectType.IsPrimitive || objectType.Namespace?.StartsWith("System") == true
                    ? base.GetSerializableMembers(objectType)
                    : Object.SerializedFields(objectType).Cast<MemberInfo>().ToList();

            /// <summary>As Unity's serializer: a serializable class is its fields even when it is a collection, and
            /// Newtonsoft's [JsonConverter] (the save files' format, which needs a loaded universe) does not apply.</summary>
            protected override JsonContract CreateContract(Type objectType) =>
                objectType.IsClass && !objectType.IsArray && objectType.Namespace?.StartsWith("System") != true && typeof(System.Collections.IEnumerable).IsAssignableFrom(objectType)
                    ? CreateObjectContract(objectType) : base.CreateContract(objectType);

            protected override JsonConverter ResolveContractConverter(Type objectType) => null;

            /// <summary>As Unity's serializer, a nested serializable object has no null arrays, lists or strings, and one
            /// without a parameterless constructor is made without running any.</summary>
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                // Nor does it need a parameterless constructor.
                if (contract.DefaultCreator == null && !objectType.IsAbstract)
                    contract.DefaultCreator = () => Object.NewSerializable(objectType);
                contract.OnDeserializedCallbacks.Add((o, _) => Object.FillSerializedFields(o));
                return contract;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Writable = property.Readable = true;
                return property;
            }
        }

        private class ReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer s)
            {
                var token = JToken.Load(reader);
                if (token.Type == JTokenType.Null) return null;
                if (token.Type == JTokenType.Object) return ReadObject(token, objectType);
                var path = (string)token;
                if (path.StartsWith("/")) return Find(sceneRoots?.FirstOrDefault(r => path.Substring(1).Split('/')[0] == r.name), path.Substring(1).Split('/', 2).ElementAtOrDefault(1), objectType);
                if (!path.StartsWith("#")) return Resources.Load(path, objectType);
                return Find(prefabRoot, path.Length == 1 ? null : path.Substring(1), objectType);
            }

            private static object Find(GameObject root, string path, Type objectType)
            {
                var node = root == null ? null : path == null ? root.transform : root.transform.Find(path);
                if (node == null) return null;
                return objectType == typeof(GameObject) ? node.gameObject : (object)node.GetComponent(objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer s) => writer.WriteValue(((Object)value).name);
        }
    }
}
