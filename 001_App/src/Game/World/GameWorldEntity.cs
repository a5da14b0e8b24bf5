/*
 * Holds the components of one world entity in a list, and keeps a count for each runtime type so
 * that Has can answer without scanning. Additions go straight into the list. A removal made while
 * the entity is iterating is queued instead, and the outermost EachComponent calls CleanUp when it
 * finishes to take queued components out of the list. Type counts drop as soon as a component is
 * queued, so Has and IsEmpty already treat it as gone. List and count changes take a shared lock,
 * but EachComponent and Has read without it, and Destroy only sets a flag that EachComponent
 * checks after each callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Ext;
using UnityEngine;

namespace App.Game.World {
    [Serializable]
    public class GameWorldEntity {
        public ulong Id => id;
        public bool IsDestroyed => destroyed;

        /// <summary>
        /// Queued removals count as already gone: an entity with 3 components, all 3 queued for
        /// removal, is empty before CleanUp runs.
        /// </summary>
        public bool IsEmpty => components.Count - (removedComponents?.Count ?? 0) == 0;

        /// <summary>
        /// Can be set from outside. While it is true, Remove and Remove&lt;T&gt; only queue
        /// components and leave them in the list.
        /// </summary>
        public bool Iterating {
            get => iterating;
            set => iterating = value;
        }

        public IReadOnlyList<IGameWorldComponent> Components => components;
        public IReadOnlyList<IGameWorldComponent> RemovedComponents => removedComponents;

        private readonly ulong id;
        private volatile bool destroyed = false;
        private volatile bool iterating = false;

        /// <summary>
        /// Keys come from each added component's GetType(), so Has&lt;T&gt; matches only when T is
        /// that exact runtime type, not a base class or interface.
        /// </summary>
        private readonly IDictionary<Type, int> componentTypes = new Dictionary<Type, int>();
        private readonly List<IGameWorldComponent> components = new();
        /// <summary>
        /// Created on the first queued removal and null until then; IsEmpty and the Remove methods
        /// allow for that.
        /// </summary>
        private List<IGameWorldComponent> removedComponents;

        private readonly object mutex = new();

        public GameWorldEntity(ulong id) {
            if (id == 0) {
                throw new Exception("Entity id cannot be 0");
            }

            this.id = id;
        }

        /// <summary>
        /// These components are added to the list and registered in the type counts, so Has sees
        /// them.
        /// </summary>
        public GameWorldEntity(ulong id, params IGameWorldComponent[] components) {
            if (id == 0) {
                throw new Exception("Entity id cannot be 0");
            }

            this.id = id;
            foreach (IGameWorldComponent component in components) {
                Add(component);
            }
        }

        /// <summary>
        /// Starts with the same component instances as origin, which are shared and not cloned, and
        /// builds the type counts from them.
        /// </summary>
        public GameWorldEntity(ulong id, GameWorldEntity origin) {
            if (id == 0) {
                throw new Exception("Entity id cannot be 0");
            }

            this.id = id;
            Add(origin);
        }

        // copy components
        public void Add(GameWorldEntity origin) {
            if (origin == null) {
                return;
            }

            lock (mutex) {
                foreach (var component in origin.components) {
                    components.Add(component);

                    var type = component.GetType();
                    if (componentTypes.TryGetValue(type, out var amount)) {
                        componentTypes[type] = amount + 1;
                    } else {
                        componentTypes[type] = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Calls the callback on each component that is a T, in list order. It returns false as
        /// soon as a callback returns false, and true early once the entity is destroyed. The
        /// previous Iterating value is saved and put back, so in nested calls only the outermost
        /// one runs CleanUp, and callbacks can remove components without shifting indexes under the
        /// running loop.
        /// </summary>
        public bool EachComponent<T>(EachComponentCallback<T> callback) where T : IGameWorldComponent {
            var wasIterating = iterating;
            iterating = true;
            try {
                // Count is read again on every pass, so a component that a callback adds is
                // visited in the same loop.
                for (var index = 0; index < components.Count; index++) {
                    var component = components[index];
                    if (component is T tComponent) {
                        if (!callback.Invoke(tComponent, this)) {
                            return false;
                        }

                        if (destroyed) {
                            return true;
                        }
                    }
                }
            } finally {
                iterating = wasIterating;
                if (!wasIterating) {
                    CleanUp();
                }
            }
            return true;
        }

        /// <summary>
        /// Empties the queue after taking its components out of the list. The counts were already
        /// lowered when the components were queued, so they are left unchanged here.
        /// </summary>
        public void CleanUp() {
            if (removedComponents != null && removedComponents.Count > 0) {
                lock (mutex) {
                    for (var index = 0; index < removedComponents.Count; index++) {
                        var removedComponent = removedComponents[index];
                        components.Remove(removedComponent);
                    }
                    removedComponents.Clear();
                }
            }
        }

        public bool Has<T>() where T : IGameWorldComponent {
            // A type keeps its key after its count reaches 0, which is why the amount is also
            // checked.
            return componentTypes.TryGetValue(typeof(T), out var amount) && amount != 0;
        }

        public void Add<T>(T component) where T : IGameWorldComponent {
            lock (mutex) {
                components.Add(component);
                var type = component.GetType();
                if (componentTypes.TryGetValue(type, out var amount)) {
                    componentTypes[type] = amount + 1;
                } else {
                    componentTypes[type] = 1;
                }
            }
        }

        /// <summary>
        /// Any earlier T components are removed first. While the entity is iterating they stay in
        /// the list until CleanUp, next to the new one.
        /// </summary>
        public void AddSingleton<T>(T component) where T : IGameWorldComponent {
            Remove<T>();
            Add(component);
        }

        public void Remove(IGameWorldComponent component) {
            var type = component.GetType();
            // While iterating, a component that is still in the list is queued once, and a second
            // Remove of it does not lower the count again. A component not in the list falls
            // through to the direct removal below, which finds nothing.
            if (iterating) {
                lock (mutex) {
                    if (components.Contains(component)) {
                        if (removedComponents == null) {
                            removedComponents = new();
                        }

                        if (!removedComponents.Contains(component)) {
                            removedComponents.Add(component);
                            if (componentTypes.TryGetValue(type, out var amount)) {
                                componentTypes[type] = amount - 1;
                            }
                        }
                        return;
                    }
                }
            }

            lock (mutex) {
                if (components.Remove(component)) {
                    if (componentTypes.TryGetValue(type, out var amount)) {
                        componentTypes[type] = amount - 1;
                    }
                }
            }
        }

        public void Remove<T>() where T : IGameWorldComponent {
            var type = typeof(T);

            // Queues each T that is not already queued and lowers the typeof(T) count by that
            // number, never below 0. Example: with 2 T components, one of them already queued,
            // applied is 1 and a count of 2 becomes 1.
            if (iterating) {
                lock (mutex) {
                    var applied = 0;
                    if (removedComponents == null) {
                        removedComponents = new();
                    }

                    components.Where(it => it is T).Where(component => !removedComponents.Contains(component))
                        .ForEach(component => {
                                applied++;
                                removedComponents.Add(component);
                            }
                        );
                    if (componentTypes.TryGetValue(type, out var amount)) {
                        componentTypes[type] = Mathf.Max(amount - applied, 0);
                    }
                }
                return;
            }

            lock (mutex) {
                // RemoveAll returns how many it removed. That number comes off the typeof(T)
                // count, which is never taken below 0.
                var count = components.RemoveAll(it => it is T);
                if (componentTypes.TryGetValue(type, out var amount)) {
                    componentTypes[type] = Mathf.Max(amount - count, 0);
                }
            }
        }

        public void RemoveAndDestroyIfEmpty(IGameWorldComponent component) {
            Remove(component);
            DestroyIfEmpty();
        }

        /// <summary>
        /// Returns the first component whose runtime type equals type exactly. If there is none, it
        /// creates one with the parameterless constructor, appends it and counts it. A type that is
        /// not a component throws.
        /// </summary>
        public object GetOrCreateComponent(Type type) {
            if (!typeof(IGameWorldComponent).IsAssignableFrom(type)) {
                throw new Exception($"Type {type} is not assignable to IGameWorldComponent");
            }

            lock (mutex) {
                var component = default(IGameWorldComponent);
                foreach (var it in components) {
                    if (it.GetType() == type) {
                        component = it;
                        break;
                    }
                }

                if (component != null) {
                    return component;
                }

                component = (IGameWorldComponent) Activator.CreateInstance(type);
                components.Add(component);
                componentTypes[type] = componentTypes.TryGetValue(type, out var amount) ? amount + 1 : 1;
                return component;
            }
        }

        /// <summary>
        /// Only sets the flag read by IsDestroyed and EachComponent; the components are left as
        /// they are.
        /// </summary>
        public void Destroy() {
            destroyed = true;
        }

        public void DestroyIfEmpty() {
            if (IsEmpty) {
                Destroy();
            }
        }
    }
}
