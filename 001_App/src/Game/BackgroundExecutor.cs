using System;
using System.Collections.Generic;
using System.Threading;
using Common.Unity;
using UnityEngine;

namespace App.Game
{
    /// <summary>
    /// Runs actions one after another on its own background thread, in the order they were queued.
    /// The thread starts with the first action and stays for the life of the process.
    /// </summary>
    public class BackgroundExecutor
    {
        public static BackgroundExecutor Default { get; } = new("Background", ThreadPriority.BelowNormal);

        private readonly string name;
        private readonly ThreadPriority priority;
        private readonly Queue<(Action action, Action<Exception> onError)> queue = new();
        private readonly object mutex = new();
        private Thread thread;

        public BackgroundExecutor(string name, ThreadPriority priority)
        {
            this.name = name;
            this.priority = priority;
        }

        /// <summary>
        /// Queues the action. An exception it throws goes to onError, or to the log when onError is
        /// null.
        /// </summary>
        public void Execute(Action action, Action<Exception> onError)
        {
            if (action == null) return;
            lock (mutex)
            {
                queue.Enqueue((action, onError));
                if (thread == null)
                {
                    thread = new Thread(Loop) { Name = name, Priority = priority, IsBackground = true };
                    thread.Start();
                }

                Monitor.Pulse(mutex);
            }
        }

        /// <summary>
        /// Runs func in the background and hands its result to onDone, or its exception to onError,
        /// through the dispatcher, so both callbacks run on the main thread.
        /// </summary>
        public void Apply<T>(Func<T> func, Action<Exception> onError, Action<T> onDone)
        {
            Execute(() =>
            {
                var result = func();
                Dispatcher.InvokeAsync(() => onDone?.Invoke(result));
            }, exception =>
            {
                if (onError != null) Dispatcher.InvokeAsync(() => onError(exception));
                else Debug.LogException(exception);
            });
        }

        /// <summary>
        /// Interrupts the background thread: an action that sleeps, waits or blocks gets a
        /// ThreadInterruptedException, which ends it through its error handler. Queued actions
        /// still run.
        /// </summary>
        public void Interrupt()
        {
            Thread current;
            lock (mutex)
            {
                current = thread;
            }

            current?.Interrupt();
        }

        private void Loop()
        {
            while (true)
            {
                (Action action, Action<Exception> onError) next;
                try
                {
                    lock (mutex)
                    {
                        while (queue.Count == 0) Monitor.Wait(mutex);
                        next = queue.Dequeue();
                    }
                }
                catch (ThreadInterruptedException)
                {
                    // Interrupted while idle: nothing to stop, keep serving.
                    continue;
                }

                try
                {
                    next.action();
                }
                catch (Exception exception)
                {
                    // A failing error handler must not end the thread.
                    try
                    {
                        if (next.onError != null) next.onError(exception);
                        else Debug.LogException(exception);
                    }
                    catch (Exception handlerException)
                    {
                        Debug.LogException(handlerException);
                    }
                }
            }
        }
    }
}
