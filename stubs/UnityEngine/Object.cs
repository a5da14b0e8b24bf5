// Stand-in for UnityEngine.Object: names, Unity's null check (a destroyed object equals null), Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        private static int nextInstanceId = 1;
        private readonly int instanceId = nextInstanceId++;
        private string objectName = "";
        internal bool destroyed;

        public virtual string name
        {
            get => objectName;
            set => objectName = value ?? "";
        }

        public int GetInstanceID() => instanceId;
        public override string ToString() => $"{name} ({GetType().Name})";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => instanceId;

        public static bool operator ==(Object x, Object y)
        {
            var xNull = x is null || x.destroyed;
            var yNull = y is null || y.destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!obj) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            // allowDestroyingAssets is ignored and any object is destroyed. Unity refuses to
            // destroy an asset through DestroyImmediate unless that flag is true.
            if (!obj) return;
            obj.DestroyNow();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // Here a child's whole root is marked. Unity accepts only a root GameObject or a
            // component on one, and warns for a child.
            if (go) go.transform.root.gameObject.sceneHandle = SceneManager.DontDestroyOnLoadHandle;
        }

        internal virtual void DestroyNow() => destroyed = true;

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        /// <summary>
        /// worldPositionStays is ignored: the clone always keeps the original's local position,
        /// rotation and scale under the new parent. Unity does that only when the flag is false;
        /// with true it keeps the world placement.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var clone = (T)Clone(original, parent);
            return clone;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, position, rotation, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var clone = (T)Clone(original, parent, t => { t.position = position; t.rotation = rotation; });
            return clone;
        }

        public static Object Instantiate(Object original) => Clone(original, null);

        public static T FindObjectOfType<T>() where T : class => FindObjectOfType<T>(false);

        public static T FindObjectOfType<T>(bool includeInactive) where T : class
        {
            foreach (var c in EngineLoop.AllComponents(includeInactive)) if (c is T t) return t;
            return null;
        }

        public static Object FindObjectOfType(Type type, bool includeInactive = false) => EngineLoop.AllComponents(includeInactive).FirstOrDefault(type.IsInstanceOfType);

        public static T[] FindObjectsOfType<T>() where T : class => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : class => EngineLoop.AllComponents(includeInactive).OfType<T>().ToArray();

        private static Object Clone(Object original, Transform parent, Action<Transform> place = null)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            switch (original)
            {
                case GameObject go:
                {
                    var copy = CloneTree(go, parent, place);
                    return copy;
                }
                case Component component:
                {
                    var map = new Dictionary<Object, Object>();
                    var copy = CloneTree(component.gameObject, parent, place, map);
                    return map[component];
                }
                default:
                {
                    var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                    CopySerializedFields(original, copy, new Dictionary<Object, Object>());
                    copy.name = original.name + "(Clone)";
                    return copy;
                }
            }
        }

        private static GameObject CloneTree(GameObject original, Transform parent, Action<Transform> place, Dictionary<Object, Object> map = null)
        {
            map ??= new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            var root = CopyObject(original, map, pairs);
            root.name = original.name + "(Clone)";
            foreach (var (from, to) in pairs) CopySerializedFields(from, to, map);
            var transform = root.transform;
            transform.localPosition = original.transform.localPosition;
            transform.localRotation = original.transform.localRotation;
            transform.localScale = original.transform.localScale;
            if (parent) transform.SetParent(parent, false);
            place?.Invoke(transform);
            root.Activate();
            return root;
        }

        private static GameObject CopyObject(GameObject original, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(original.name, original.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes) { dormant = true };
            copy.SetActiveSilently(original.activeSelf);
            copy.layer = original.layer;
            copy.tag = original.tag;
            map[original] = copy;
            map[original.transform] = copy.transform;
            pairs.Add((original.transform, copy.transform));
            foreach (var component in original.components)
            {
                if (component is Transform) continue;
                var c = copy.AttachComponent(component.GetType());
                map[component] = c;
                pairs.Add((component, c));
            }
            foreach (Transform child in original.transform)
            {
                var childCopy = CopyObject(child.gameObject, map, pairs);
                childCopy.transform.SetParent(copy.transform, false);
                childCopy.transform.localPosition = child.localPosition;
                childCopy.transform.localRotation = child.localRotation;
                childCopy.transform.localScale = child.localScale;
            }
            return copy;
        }

        /// <summary>
        /// Auto-property backing fields are always skipped here, even with [field: SerializeField].
        /// Unity serializes such a field.
        /// </summary>
        internal static bool IsSerialized(FieldInfo field) =>
            !field.IsStatic && !field.IsInitOnly && !field.IsNotSerialized && !field.Name.Contains("k__BackingField")
            && (field.IsPublic || field.IsDefined(typeof(SerializeField), true) || field.IsDefined(typeof(SerializeReference), true));

        /// <summary>A [Serializable] type of the game's or the engine's, which the engine copies and fills field by field.</summary>
        internal static bool IsSerializableClass(Type type) =>
            type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && type.Namespace?.StartsWith("System") != true && !typeof(Object).IsAssignableFrom(type);

        /// <summary>As the engine does for a new component or asset: serialized fields of lists, arrays, strings and serializable classes are never null.</summary>
        internal static void FillSerializedFields(object target, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var field in SerializedFields(target.GetType()))
            {
                if (field.GetValue(target) != null) continue;
                var type = field.FieldType;
                object value = null;
                if (type == typeof(string)) value = "";
                else if (type.IsArray) value = Array.CreateInstance(type.GetElementType()!, 0);
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(type);
                else if (!type.IsValueType && IsSerializableClass(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    value = Activator.CreateInstance(type, true);
                    FillSerializedFields(value, depth + 1);
                }
                if (value != null) field.SetValue(target, value);
            }
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(field)) yield return field;
        }

        /// <summary>As the engine's serializer makes a serializable class: a class without a parameterless constructor is made without running any.</summary>
        internal static object NewSerializable(Type type) =>
            type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);

        private static void CopySerializedFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var field in SerializedFields(from.GetType())) field.SetValue(to, CopyValue(field.GetValue(from), map));
            if (from is Transform ft && to is Transform tt) ft.CopyLayoutTo(tt);
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                case string:
                    return value;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array array:
                {
                    var copy = Array.CreateInstance(array.GetType().GetElementType()!, array.Length);
                    for (var i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return copy;
                }
                case IList list when value.GetType().IsGenericType:
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(CopyValue(item, map));
                    return copy;
                }
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || !IsSerializableClass(type)) return value;
            // Each reference is copied on its own, so two [SerializeReference] fields of one
            // component that point at one object get separate copies. Unity keeps them sharing one
            // instance in the clone.
            var clone = type.IsValueType ? value : NewSerializable(type);
            foreach (var field in SerializedFields(type)) field.SetValue(clone, CopyValue(field.GetValue(value), map));
            return clone;
        }
    }
}
