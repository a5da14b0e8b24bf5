// Stand-in for UnityEngine.GameObject: a node of the object tree with its components and active flags.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal int sceneHandle;
        internal bool dormant;
        private bool activeSelfFlag = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneHandle = SceneManager.GetActiveScene().handle;
            dormant = true;
            var transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (var type in components) if (type != typeof(RectTransform) && type != typeof(Transform)) AddComponent(type);
            if (EngineLoop.creatingAssets > 0) return;
            EngineLoop.Register(this);
            dormant = false;
            Activate();
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored here. Unity accepts only layers 0 to 31 and reports an error for any
        /// other value.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, and CompareTag is a plain string comparison. Unity throws
        /// when a tag that is not defined in its tag manager is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => !destroyed && !dormant && activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => new Scene(transform.root.gameObject.sceneHandle);
        public bool CompareTag(string value) => tag == value;

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            var wasActive = activeInHierarchy;
            activeSelfFlag = value;
            if (wasActive && !activeInHierarchy) Deactivate();
            else if (!wasActive && activeInHierarchy) Activate();
        }

        internal void SetActiveSilently(bool value) => activeSelfFlag = value;

        /// <summary>Wakes what became active in this subtree: Awake, then OnEnable of enabled behaviours.</summary>
        internal void Activate()
        {
            // As the engine's Instantiate: the whole copied tree is in place before the first Awake.
            if (dormant) Waken(transform);
            if (!activeInHierarchy) return;
            foreach (var component in components.ToArray()) component.OnObjectActivated();
            foreach (Transform child in transform.Children()) child.gameObject.Activate();
        }

        private static void Waken(Transform node)
        {
            node.gameObject.dormant = false;
            foreach (Transform child in node.Children()) Waken(child);
        }

        internal void Deactivate()
        {
            foreach (var component in components.ToArray()) component.OnObjectDeactivated();
            foreach (Transform child in transform.Children()) if (child.gameObject.activeSelf) child.gameObject.Deactivate();
        }

        internal void Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
        }

        internal Component AttachComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform)) return transform;
            var component = (Component)Activator.CreateInstance(type, true);
            FillSerializedFields(component);
            Attach(component);
            if (!dormant || EngineLoop.creatingAssets == 0) EngineLoop.Register(component);
            return component;
        }

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(transform is RectTransform)) transform.BecomeRect(this);
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var required in require.types)
                    if (required != null && GetComponent(required) == null && !required.IsAbstract) AddComponent(required);
            var component = AttachComponent(type);
            if (activeInHierarchy) component.OnObjectActivated();
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => transform.GetComponent<T>();
        public Component GetComponent(Type type) => transform.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => transform.TryGetComponent(out component);
        public T[] GetComponents<T>() => transform.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => transform.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => transform.GetComponentsInParent<T>(includeInactive);

        public static GameObject Find(string name)
        {
            foreach (var go in EngineLoop.AllObjects())
            {
                if (!go.activeInHierarchy || go.transform.parent != null) continue;
                if (go.name == name) return go;
                if (name.Contains('/') && name.StartsWith(go.name + "/"))
                {
                    var found = go.transform.Find(name.Substring(go.name.Length + 1));
                    if (found && found.gameObject.activeInHierarchy) return found.gameObject;
                }
            }
            foreach (var go in EngineLoop.AllObjects()) if (go.activeInHierarchy && go.name == name) return go;
            return null;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) Deactivate();
            foreach (Transform child in transform.Children().ToArray()) child.gameObject.DestroyNow();
            foreach (var component in components.ToArray()) component.DestroyNow();
            transform.DetachFromParent();
            base.DestroyNow();
            EngineLoop.Unregister(this);
        }
    }
}
