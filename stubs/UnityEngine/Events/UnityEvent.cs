// Stand-in for UnityEngine.Events: events that call the persistent calls a scene lists (as the engine's inspector
// sets them), then their runtime listeners, in order on Invoke.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    /// <summary>
    /// A call the inspector sets: a public method of a component of the target object (or of the object itself when
    /// no type is named), with the static argument, or else the event's own arguments.
    /// </summary>
    [Serializable]
    public class PersistentCall
    {
        public GameObject target;
        public string type;
        public string method;
        public string argument;

        internal void Invoke(object[] args)
        {
            if (!target) return;
            object receiver = string.IsNullOrEmpty(type) ? target
                : target.GetComponents<Component>().FirstOrDefault(c => c.GetType().FullName == type || c.GetType().Name == type);
            if (receiver == null)
            {
                Debug.LogError($"Persistent call {method}: no {type} on {target.name}");
                return;
            }
            // An empty argument is none (the serializer leaves no string null).
            var parameters = !string.IsNullOrEmpty(argument) ? 1 : args.Length;
            var info = receiver.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                           .FirstOrDefault(m => m.Name == method && m.GetParameters().Count(p => !p.IsOptional) <= parameters && m.GetParameters().Length >= parameters)
                       ?? receiver.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public).FirstOrDefault(m => m.Name == method && m.GetParameters().All(p => p.IsOptional));
            if (info == null)
            {
                Debug.LogError($"Persistent call: {receiver.GetType().Name} has no method {method}");
                return;
            }
            var values = info.GetParameters().Select((p, i) => i >= parameters ? p.DefaultValue
                : !string.IsNullOrEmpty(argument) ? Convert(argument, p.ParameterType) : args[i]).ToArray();
            try { info.Invoke(receiver, values); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw(); }
        }

        private static object Convert(string value, Type type) =>
            type.IsEnum ? Enum.Parse(type, value, true) : System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] private List<Delegate> listeners;

        private List<Delegate> Listeners => listeners ??= new List<Delegate>();

        protected void Add(Delegate call)
        {
            if (call != null) Listeners.Add(call);
        }

        protected void Remove(Delegate call) => Listeners.Remove(call);

        public void RemoveAllListeners() => Listeners.Clear();

        /// <summary>Runs the persistent calls; then the listeners as they stand when Invoke starts, so a listener may add or remove others.</summary>
        protected Delegate[] Snapshot(params object[] args)
        {
            foreach (var call in m_PersistentCalls.ToArray()) call.Invoke(args);
            return Listeners.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (UnityAction call in Snapshot()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Snapshot(arg0)) call(arg0);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> call in Snapshot(arg0, arg1)) call(arg0, arg1);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (UnityAction<T0, T1, T2> call in Snapshot(arg0, arg1, arg2)) call(arg0, arg1, arg2);
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => Remove(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (UnityAction<T0, T1, T2, T3> call in Snapshot(arg0, arg1, arg2, arg3)) call(arg0, arg1, arg2, arg3);
        }
    }
}
