// Stand-in for the engine's player loop: keeps every live object and runs the frames (Start, Update, coroutines,
// LateUpdate, frame hooks such as tweens, then the destroys that are due). The start program (Player/) drives it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Component> components = new List<Component>();
        private static readonly List<(Object target, float at)> pendingDestroys = new List<(Object, float)>();
        private static readonly List<Action> frameHooks = new List<Action>();
        private static readonly Queue<Action> mainThreadQueue = new Queue<Action>();

        /// <summary>Above 0 while assets are read: their objects stay out of the scene and sleep.</summary>
        internal static int creatingAssets;

        /// <summary>Seconds a frame lasts in <see cref="Run"/>.</summary>
        public const float FrameTime = 1f / 30f;

        internal static void Register(GameObject go) => objects.Add(go);
        internal static void Register(Component component) => components.Add(component);
        internal static void Unregister(GameObject go) => objects.Remove(go);
        internal static void Unregister(Component component) => components.Remove(component);
        internal static IEnumerable<GameObject> AllObjects() => objects.ToArray();

        internal static IEnumerable<Component> AllComponents(bool includeInactive) =>
            components.Where(c => !c.destroyed && c.gameObject != null && (includeInactive || c.gameObject.activeInHierarchy)).ToArray();

        /// <summary>Every live root object, in creation order.</summary>
        public static IEnumerable<GameObject> Roots() => objects.Where(o => !o.destroyed && o.transform.parent == null).ToArray();

        /// <summary>Something to run once each frame after LateUpdate (tweens, async continuations).</summary>
        public static void AddFrameHook(Action hook) => frameHooks.Add(hook);

        /// <summary>Runs an action on the frame loop's thread at the next frame.</summary>
        public static void Post(Action action)
        {
            lock (mainThreadQueue) mainThreadQueue.Enqueue(action);
        }

        /// <summary>Runs what was posted for the next frame (a scene load asked for, work handed over by other threads),
        /// as a frame begins, before its input is handled.</summary>
        public static void RunPosted()
        {
            while (true)
            {
                Action action;
                lock (mainThreadQueue)
                {
                    if (mainThreadQueue.Count == 0) break;
                    action = mainThreadQueue.Dequeue();
                }
                Safe(action);
            }
        }

        internal static void ScheduleDestroy(Object target, float delay) => pendingDestroys.Add((target, Time.time + delay));

        /// <summary>Calls the static methods marked [RuntimeInitializeOnLoadMethod] in the given assemblies, as the engine does at start.</summary>
        public static void RunInitializers(params Assembly[] assemblies)
        {
            var methods = assemblies.SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false))
                .OrderBy(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType == RuntimeInitializeLoadType.AfterSceneLoad ? 1 : 0);
            foreach (var method in methods)
            {
                try { method.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        /// <summary>One frame of <paramref name="seconds"/> of real time.</summary>
        public static void Frame(float seconds = FrameTime)
        {
            Time.unscaledDeltaTime = seconds;
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += seconds;
            Time.realtimeSinceStartup += seconds;
            Time.frameCount++;
            RunPosted();
            var behaviours = components.OfType<MonoBehaviour>().ToArray();
            foreach (var b in behaviours) if (b.isActiveAndEnabled) b.Tick();
            foreach (var b in behaviours) if (!b.destroyed && b.gameObject != null && b.gameObject.activeInHierarchy) b.StepCoroutines();
            foreach (var b in behaviours) if (b.isActiveAndEnabled && b.started) b.Call("LateUpdate");
            foreach (var hook in frameHooks.ToArray()) Safe(hook);
            var due = pendingDestroys.Where(d => d.at <= Time.time).ToArray();
            pendingDestroys.RemoveAll(d => d.at <= Time.time);
            foreach (var (target, _) in due) if (target) target.DestroyNow();
            Input.EndFrame();
        }

        /// <summary>Runs frames for <paramref name="seconds"/> of real time.</summary>
        public static void Run(float seconds)
        {
            for (var elapsed = 0f; elapsed < seconds - 1e-4f; elapsed += FrameTime) Frame(Math.Min(FrameTime, seconds - elapsed));
        }

        private static void Safe(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
