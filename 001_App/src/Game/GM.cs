/*
 * Static helpers that let game code play story movies, fire and await named triggers, run
 * callbacks after a delay and post notifications. Delays run as coroutines on one hidden
 * CoroutineObject that survives scene loads, is created on first use and is dropped again when a
 * play session's subsystems register. The movie director, story universe and notification list are
 * looked up through Dependency, and triggers go through GameUniverse.Triggers, so each helper
 * quietly falls back when its service is not registered.
 */
using Common.Ext;
using Steamworks;
using System;
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks;
using App.BehaviourX;
using App.DataTypes;
using App.DataTypes.Story;
using App.Game.Notification;
using App.Systems;
using App.Support;
using Common;
using Common.DI;
using Game;
using UnityEngine;

namespace App.Game
{
    /// <summary>
    /// Empty component whose only job is to host the coroutines GM starts.
    /// </summary>
    public class CoroutineObject : MonoBehaviour { }

    public static class GM
    {
        private static CoroutineObject _coroutineObject;
        public static CoroutineObject CoroutineObject
        {
            get
            {
                if (_coroutineObject == null)
                {
                    var go = new GameObject("[CoroutineObject]");
                    GameObject.DontDestroyOnLoad(go);
                    _coroutineObject = go.AddComponent<CoroutineObject>();
                }
                return _coroutineObject;
            }
        }

        /// <summary>
        /// Runs at subsystem registration, before the first scene loads, so a reference left from
        /// an earlier play session is not reused; the finally clears the field even if destroying
        /// the component throws.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ReloadDomain()
        {
            try
            {
                GameObject.DestroyImmediate(_coroutineObject);
            }
            finally
            {
                _coroutineObject = null;
            }
        }

        /// <summary>
        /// The returned task completes when the director reports the movie finished, after
        /// onFinished has run; when the movie is not found, or the director or story universe is
        /// missing, the task completes at once and onFinished still runs.
        /// </summary>
        public static UniTask Movie(string name, Action onFinished = null)
        {
            var task = new UniTaskCompletionSource();
            void OnAny()
            {
                try
                {
                    // The finally completes the task even if the callback fails, so awaiting
                    // callers are not left waiting.
                    onFinished?.InvokeSafe();
                }
                finally
                {
                    task.TrySetResult();
                }
            }
            if (Dependency.TryGet(out MovieDirector director) && Dependency.TryGet(out StoryUniverse universe))
            {
                StoryMovie movie = universe.GetMovie(name);
                if (movie == null)
                {
                    Debug.LogError($"Failed to show movie: '{name}', not found");
                    task.TrySetResult();
                    OnAny();
                    return task.Task;
                }
                director.Show(movie, OnAny);
            }
            else
            {
                task.TrySetResult();
                OnAny();
            }
            return task.Task;
        }

        public static void Trigger(string triggerName, object arg = null)
        {
            GameUniverse.Triggers.Invoke(triggerName, arg);
        }

        public static void AfterSeconds(float seconds, Action action = null)
        {
            void OnCoroutine() => action?.InvokeSafe();
            
            // Delays under a millisecond run the action synchronously, before this method returns.
            if (seconds < 0.001f)
            {
                OnCoroutine();
                return;
            }
            
            // Reading the property creates the host object on demand, so a missing or destroyed
            // host is replaced before the coroutine starts.
            if (CoroutineObject)
            {
                CoroutineObject.StartCoroutine(Utils.SetTimeout(
                    OnCoroutine, 
                    seconds));
            }
        }

        public static void AfterFrame(Action action)
        {
            // Waits a fixed 0.1 seconds, which is above the synchronous threshold, so the action
            // runs later on the coroutine host rather than at once.
            AfterSeconds(0.1f, action);
        }

        /// <summary>
        /// Resolves with the argument of the next firing of the trigger, and the optional action
        /// receives that argument first; nothing completes the task if the trigger never fires.
        /// </summary>
        public static async UniTask<object> AfterTrigger(string triggerName, Action<object> action = null)
        {
            var task = new UniTaskCompletionSource<object>();
            void Callback(string _, object o)
            {
                if (action == null)
                {
                    task.TrySetResult(o);
                }
                else
                {
                    action.InvokeSafe(o);
                    task.TrySetResult(o);
                }
            }
            GameUniverse.Triggers.Once(triggerName, Callback);
            return await task.Task;
        }

        /// <summary>
        /// A null notification throws, and without a registered GameNotifications the notification
        /// is dropped.
        /// </summary>
        public static void Notify(GameNotification notification)
        {
            if (notification == null)
            {
                throw new ArgumentNullException(nameof(notification));
            }

            if (Dependency.TryGet(out GameNotifications notifications))
            {
                notifications.Add(notification);
            }
        }
    }
}
