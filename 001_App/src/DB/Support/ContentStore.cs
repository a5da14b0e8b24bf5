/*
 * Keeps game content ScriptableObjects in memory, indexed per type by exact name and by
 * lower-cased name, and reads or writes JSON with per-type serializer settings. Loading runs
 * LoadContents, then LoadFromDirectory for each file, then LoadFromFile, LoadFromJson and finally
 * LoadFromObject. The last step stores the object and records its type in a static set. Settings
 * built for a type add a SimpleContentType converter for every type in that set, and those
 * settings are cached. A type recorded after a cached entry was built is therefore missing from
 * that entry. Register or load content types before the first JSON read or write that needs them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using App.DB.Custom;
using App.DataTypes.Content;
using App.DataTypes.Story;
using Common;
using Common.Ext;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace App.DB.Support {
    public class ContentStore {
        /// <summary>
        /// Both maps hold the same objects per type. The first is keyed by exact name and the
        /// second by the lower-invariant name. LoadFromObject fills both, and RemoveContents clears
        /// both.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<string, ScriptableObject>> loaded = new Dictionary<Type, Dictionary<string, ScriptableObject>>();
        private readonly Dictionary<Type, Dictionary<string, ScriptableObject>> loadedIgnoredCase = new Dictionary<Type, Dictionary<string, ScriptableObject>>();

        /// <summary>
        /// This is static, so it is shared by every ContentStore instance. It holds the types whose
        /// references are converted by SimpleContentType, and RegisterType and LoadFromObject add
        /// to it.
        /// </summary>
        private static readonly ISet<Type> serializeConverterTypes = new HashSet<Type>();
        /// <summary>
        /// Serializer settings are cached per root type, meaning the T passed to ReadJson or
        /// WriteJson. They are also static and shared.
        /// </summary>
        private static readonly IDictionary<Type, JsonSerializerSettings> serializerSettingsMap = new Dictionary<Type, JsonSerializerSettings>();

        /// <summary>
        /// Settings are built on the first request for each T and reused afterwards. Later
        /// additions to serializeConverterTypes never reach an entry that was already cached.
        /// </summary>
        private static JsonSerializerSettings FetchSerializerSettingsFor<T>() {
            if (serializerSettingsMap.TryGetValue(typeof(T), out var result)) {
                return result;
            }

            // The invariant culture keeps number and date text identical on every machine locale.
            // For example, 1.5 is never written or parsed as "1,5".
            var settings = new JsonSerializerSettings {
                Formatting = Formatting.Indented,
                Culture = CultureInfo.InvariantCulture,
            };
            settings.Converters.Add(new ColorCustomType());
            settings.Converters.Add(new StringEnumConverter());

            settings.Converters.Add(new GameResourcesCustomType());
            settings.Converters.Add(new GameResourceRangesCustomType());
            settings.Converters.Add(new GameDateCustomType());

            settings.Converters.Add(new StationObjectGoalCustomType());

            settings.Converters.Add(new Vector2CustomType());
            settings.Converters.Add(new Vector2IntCustomType());
            settings.Converters.Add(new Vector3CustomType());
            settings.Converters.Add(new SpriteCustomType());

            settings.Converters.Add(new StoryDocumentCustomType());
            settings.Converters.Add(new AlienRaceCustomType());
            settings.Converters.Add(new PersonaTraitCustomType());
            settings.Converters.Add(new StoryCharacterCustomType());
            settings.Converters.Add(new StoryPlanetCustomType());
            settings.Converters.Add(new StoryTechSpecCustomType());
            settings.Converters.Add(new StoryStationObjectCustomType());
            settings.Converters.Add(new StoryStationBlockCustomType());
            settings.Converters.Add(new StoryResourceCustomType());
            settings.Converters.Add(new StoryElementCustomType());
            settings.Converters.Add(new StoryCustomType());
            settings.Converters.Add(new StoryEventCustomType());
            settings.Converters.Add(new WorkSpecCustomType());
            settings.Converters.Add(new StoryStationBlockColorCustomType());
            settings.Converters.Add(new GameWorldEntityCustomType());

            // Each registered content type gets a SimpleContentType converter except T itself.
            // Excluding T means objects of type T, including the root being read or written, are
            // handled by Json.NET's default serialization rather than by that converter.
            serializeConverterTypes.Where(it => it != typeof(T)).ForEach(it => { settings.Converters.Add(new SimpleContentType(it)); });

            serializerSettingsMap[typeof(T)] = settings;

            return settings;
        }

        /// <summary>
        /// Runs when play starts. Clearing the static caches here keeps stale types and settings
        /// from surviving between editor play sessions when domain reload is off.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ReloadDomain() {
            serializeConverterTypes.Clear();
            serializerSettingsMap.Clear();
        }

        /// <summary>
        /// Adding a type twice has no effect because the set ignores duplicates. Settings that are
        /// already cached are not rebuilt.
        /// </summary>
        public static void RegisterType<T>()
        {
            Debug.Log("Register content type: " + typeof(T).FullName);
            serializeConverterTypes.Add(typeof(T));
        }

        public T ReadJson<T>(string json) {
            return JsonConvert.DeserializeObject<T>(json, FetchSerializerSettingsFor<T>());
        }

        public string WriteJson<T>(T obj) {
            return JsonConvert.SerializeObject(obj, FetchSerializerSettingsFor<T>());
        }

        private Dictionary<string, ScriptableObject> FetchAll<T>() {
            return FetchAll(typeof(T));
        }

        private Dictionary<string, ScriptableObject> FetchAllIgnoredCase<T>() {
            return FetchAllIgnoredCase(typeof(T));
        }

        /// <summary>
        /// An unseen type gets a new empty map that is stored immediately. Even a failed lookup
        /// therefore adds the type to the keys that GetContentTypes reports.
        /// </summary>
        private Dictionary<string, ScriptableObject> FetchAll(Type type) {
            if (loaded.TryGetValue(type, out var result)) {
                return result;
            }

            return loaded[type] = new Dictionary<string, ScriptableObject>();
        }

        private Dictionary<string, ScriptableObject> FetchAllIgnoredCase(Type type) {
            if (loadedIgnoredCase.TryGetValue(type, out var result)) {
                return result;
            }

            return loadedIgnoredCase[type] = new Dictionary<string, ScriptableObject>();
        }

        /// <summary>
        /// Returns the live key collection, not a copy. Types that were only queried, or whose
        /// contents were removed, are included with empty maps. Loading a new type while this is
        /// being enumerated changes the collection underneath it.
        /// </summary>
        public IEnumerable<Type> GetContentTypes() {
            return loaded.Keys.AsEnumerable();
        }

        /** Извлекает объекты из хранилища. Для загрузки объектов используйте LoadFromDirectory или LoadFromFile */
        public IEnumerable<ScriptableObject> FindAll(Type type, string subFolder = null) {
            var data = FetchAll(type);

            // Objects from subfolders carry dot-joined prefixes. For example, subFolder "ships"
            // matches both "ships.Cargo" and "ships.small.Scout", while "ships.small" matches only
            // the second.
            if (string.IsNullOrWhiteSpace(subFolder)) {
                return data.Values;
            }

            return data.Values.Where(it => it.name.StartsWith(subFolder + "."));
        }

        public IEnumerable<T> FindAll<T>(string subFolder = null) where T : ScriptableObject {
            return FindAll(typeof(T), subFolder).Select(o => (T)o);
        }

        [CanBeNull]
        public T Find<T>(string name, bool ignoreCase = true) where T : ScriptableObject {
            if (name == null) {
                return null;
            }
                
            var data = FetchAll<T>();
            
            if (data.TryGetValue(name, out var result)) {
                return (T)result;
            }

            if (ignoreCase) {
                var ignoreCaseData = FetchAllIgnoredCase<T>();
                if (ignoreCaseData.TryGetValue(name.ToLowerInvariant(), out var caseResult)) {
                    return (T)caseResult;
                }
            }

            return default;
        }

        [CanBeNull]
        public ScriptableObject Find(Type type, string name, bool ignoreCase = true) {
            if (name == null) {
                return null;
            }
                
            var data = FetchAll(type);

            if (data.TryGetValue(name, out var result)) {
                return result;
            }

            if (ignoreCase) {
                var ignoreCaseData = FetchAllIgnoredCase(type);
                if (ignoreCaseData.TryGetValue(name.ToLowerInvariant(), out var caseResult)) {
                    return caseResult;
                }
            }

            return null;
        }

        /// <summary>
        /// The folder is "Content/" plus the type's short name; for example, StoryPlanet is read
        /// from "Content/StoryPlanet". The returned file count is discarded.
        /// </summary>
        public void LoadContents<T>() where T : ScriptableObject {
            var typeName = typeof(T).Name;
            LoadFromDirectory<T>("Content/" + typeName);
        }

        /** Очищает хранилище от загруженных объектов */
        public void RemoveContents<T>() where T : ScriptableObject {
            FetchAll<T>().Clear();
            FetchAllIgnoredCase<T>().Clear();
        }

        /// <summary>
        /// File paths become dotted names. For example, "Content/StoryPlanet/outer/ring/Mars.json"
        /// has the relative folder "outer/ring", which gives the name "outer.ring.Mars", while a
        /// top-level "Mars.json" has the relative folder "." and gives "Mars". Files whose full
        /// name starts with "-" are skipped, so "-draft.json" at the top is ignored but
        /// "a/-draft.json", named "a.-draft", is loaded. The count includes files that failed to
        /// load, because LoadFromFile's result is not checked.
        /// </summary>
        private int LoadFromDirectory<T>(string pathToDirectory, string searchPattern = "*.json") where T : ScriptableObject {
            var result = 0;

            foreach (var filePath in StreamingAssetsLoader.ListFilesInFolderRecursive(pathToDirectory, searchPattern)) {
                // Backslashes are normalized before slashes become dots, so Windows-style and
                // forward-slash paths produce the same name.
                var subFolder = Path.GetRelativePath(pathToDirectory, Path.GetDirectoryName(filePath)).Replace("\\", "/").Replace("/", ".");
                var name = (string.IsNullOrWhiteSpace(subFolder) || subFolder == "." ? "" : subFolder + ".") + Path.GetFileNameWithoutExtension(filePath);
                if (!name.StartsWith("-")) {
                    LoadFromFile<T>(filePath, name);
                    result++;
                }
            }

            Debug.Log($"Loaded content ({typeof(T).Name}, count = {result}) from directory: {pathToDirectory} ({searchPattern})");

            return result;
        }

        /// <summary>
        /// A read or parse failure is logged and returns null, so one bad file does not stop the
        /// rest of the directory from loading.
        /// </summary>
        private T LoadFromFile<T>(string pathToFile, string customName = null) where T : ScriptableObject {
            var name = string.IsNullOrWhiteSpace(customName) ? Path.GetFileNameWithoutExtension(pathToFile) : customName;
            Debug.Log($"Load content '{name}' from file '{pathToFile}'");
            try {
                return LoadFromJson<T>(StreamingAssetsLoader.LoadString(pathToFile), name);
            }
            catch (Exception ex) {
                Debug.LogError("Failed to load json from file: " + pathToFile + ", " + ex.Message);

                Debug.LogException(ex);
                return default;
            }
        }

        /// <summary>
        /// The given name replaces the object's own name and becomes its lookup key. A null result,
        /// for example from JSON "null", is neither renamed nor stored.
        /// </summary>
        private T LoadFromJson<T>(string jsonString, string name = null) where T : ScriptableObject {
            var result = JsonConvert.DeserializeObject<T>(jsonString, FetchSerializerSettingsFor<T>());
            if (result != null) {
                if (name != null) result.name = name;
                LoadFromObject(result);
            }

            return result;
        }

        /// <summary>
        /// Registers T for the reference converters and stores the object under both its exact and
        /// its lower-cased name. An existing entry with the same name is replaced. If two names
        /// differ only in case, the case-insensitive map keeps the last one loaded. A null name
        /// makes the dictionary store throw.
        /// </summary>
        public T LoadFromObject<T>(T scriptableObject) where T : ScriptableObject {
            serializeConverterTypes.Add(typeof(T));
            FetchAll<T>()[scriptableObject.name] = scriptableObject;
            FetchAllIgnoredCase<T>()[scriptableObject.name.ToLowerInvariant()] = scriptableObject;
            return scriptableObject;
        }

        /// <summary>
        /// A null sequence is ignored, and each element goes through LoadFromObject in order.
        /// </summary>
        public void LoadFromObjects<T>([CanBeNull] IEnumerable<T> scriptableObjects) where T : ScriptableObject {
            if (scriptableObjects != null) {
                foreach (var scriptableObject in scriptableObjects) {
                    LoadFromObject(scriptableObject);
                }
            }
        }
    }
}
