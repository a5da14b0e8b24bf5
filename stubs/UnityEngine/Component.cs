// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the lifecycle (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), called by reflection as the engine does, and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public string tag { get => owner.tag; set => owner.tag = value; }

        public override string name
        {
            get => owner != null ? owner.name : base.name;
            set { if (owner != null) owner.name = value; else base.name = value; }
        }

        public bool CompareTag(string value) => owner.tag == value;

        internal virtual void OnObjectActivated() { }
        internal virtual void OnObjectDeactivated() { }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (owner != null && !(this is Transform)) owner.components.Remove(this);
            base.DestroyNow();
            EngineLoop.Unregister(this);
        }

        private static bool Is<T>(Component c) => c is T;

        public T GetComponent<T>()
        {
            foreach (var c in owner.components) if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type) => owner.components.FirstOrDefault(type.IsInstanceOfType);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => owner.components.OfType<T>().ToArray();
        public void GetComponents<T>(List<T> result) { result.Clear(); result.AddRange(owner.components.OfType<T>()); }
        public Component[] GetComponents(Type type) => Typed(owner.components.Where(type.IsInstanceOfType), type);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Typed(GetComponentsInChildren<Component>(includeInactive).Where(type.IsInstanceOfType), type);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => GetComponentsInParent(type, includeInactive).FirstOrDefault();
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false) => Typed(GetComponentsInParent<Component>(includeInactive).Where(type.IsInstanceOfType), type);

        /// <summary>An array of the asked type, as the engine returns, so it can be assigned to a field of that array type.</summary>
        private static Component[] Typed(IEnumerable<Component> found, Type type)
        {
            var list = found.ToList();
            var array = Array.CreateInstance(type, list.Count);
            for (var i = 0; i < list.Count; i++) array.SetValue(list[i], i);
            return (Component[])array;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(transform, includeInactive, result);
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Collect(transform, includeInactive, result);
        }

        private static void Collect<T>(Transform node, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !node.gameObject.activeInHierarchy) return;
            result.AddRange(node.gameObject.components.OfType<T>());
            foreach (var child in node.Children()) Collect(child, includeInactive, result);
        }

        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) result.AddRange(t.gameObject.components.OfType<T>());
            return result.ToArray();
        }
    }

    public class Behaviour : Component
    {
        private bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (owner == null || !owner.activeInHierarchy) return;
                if (value) OnBecameEnabled(); else OnBecameDisabled();
            }
        }

        public bool isActiveAndEnabled => enabledFlag && owner != null && owner.activeInHierarchy && !destroyed;

        internal virtual void OnBecameEnabled() { }
        internal virtual void OnBecameDisabled() { }
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private readonly List<Coroutine> coroutines = new List<Coroutine>();
        private readonly List<(string method, float at, float repeat)> invokes = new List<(string, float, float)>();
        internal bool awoken;
        internal bool started;
        private bool enabledCalled;

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            return methods[(type, name)] = found;
        }

        internal void Call(string method)
        {
            var info = FindMethod(GetType(), method);
            // A message the behaviour lacks is skipped without a word. For a name passed to Invoke
            // or InvokeRepeating, Unity instead logs an error that the method couldn't be called.
            if (info == null) return;
            try
            {
                var result = info.Invoke(this, null);
                if (result is IEnumerator routine) StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        internal override void OnObjectActivated()
        {
            if (!awoken)
            {
                awoken = true;
                Call("Awake");
                if (destroyed || !owner.activeInHierarchy) return;
            }
            if (enabled && !enabledCalled) OnBecameEnabled();
        }

        internal override void OnObjectDeactivated()
        {
            if (enabledCalled) OnBecameDisabled();
            StopAllCoroutines();
        }

        internal override void OnBecameEnabled()
        {
            if (!awoken) { OnObjectActivated(); return; }
            enabledCalled = true;
            Call("OnEnable");
        }

        internal override void OnBecameDisabled()
        {
            if (!enabledCalled) return;
            enabledCalled = false;
            Call("OnDisable");
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (enabledCalled) OnBecameDisabled();
            StopAllCoroutines();
            if (awoken) Call("OnDestroy");
            base.DestroyNow();
        }

        /// <summary>One frame of this behaviour: Start before the first Update, then Update; then due Invoke calls.</summary>
        internal void Tick()
        {
            if (!started)
            {
                started = true;
                Call("Start");
                if (!isActiveAndEnabled) return;
            }
            Call("Update");
            for (var i = 0; i < invokes.Count; i++)
            {
                var (method, at, repeat) = invokes[i];
                if (Time.time < at) continue;
                if (repeat > 0) invokes[i] = (method, at + repeat, repeat); else invokes.RemoveAt(i--);
                Call(method);
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // This stub starts a coroutine even when the GameObject is inactive. Unity logs an
            // error in that case and does not start it.
            var coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var result = FindMethod(GetType(), methodName)?.Invoke(this, null) as IEnumerator;
            return result != null ? StartCoroutine(result) : null;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine == null) return;
            coroutine.Stop();
            coroutines.Remove(coroutine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in coroutines.Where(c => c.Routine == routine).ToArray()) StopCoroutine(c);
        }

        public void StopAllCoroutines()
        {
            foreach (var c in coroutines.ToArray()) c.Stop();
            coroutines.Clear();
        }

        internal void StepCoroutines()
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.Done) { coroutines.Remove(c); continue; }
                c.Step();
                if (c.Done) coroutines.Remove(c);
            }
        }

        public void Invoke(string methodName, float time) => invokes.Add((methodName, Time.time + time, 0));
        public void InvokeRepeating(string methodName, float time, float repeatRate) => invokes.Add((methodName, Time.time + time, Math.Max(repeatRate, 0.0001f)));
        public void CancelInvoke() => invokes.Clear();
        public void CancelInvoke(string methodName) => invokes.RemoveAll(i => i.method == methodName);
        public static void print(object message) => Debug.Log(message);
    }
}
