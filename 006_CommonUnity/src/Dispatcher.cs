/*
 * Runs actions on Unity's main thread for callers on other threads. The single Dispatcher in the
 * scene records the main thread in Awake. Worker threads enqueue actions under a lock, and Update
 * drains the queue each frame. Invoke and Apply block the caller until their action has run. Calls
 * made on the main thread, or when no Dispatcher exists, run at once on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Common.Unity {
  /// <summary>
  /// 统一处理线程转换
  /// 目前缺陷：只处理Update方法的，其他生命周期的需要等待下一帧才执行
  /// </summary>
  [AddComponentMenu("Common/Unity/Dispatcher")]
  public class Dispatcher : MonoBehaviour {
    private static Dispatcher _instance;
    private static bool _instanceExists;
    private static Thread _mainThread;
    private bool initialized;

    private static object _lockObject = new object();
    private static readonly Queue<Action> _actions = new Queue<Action>();

    public static bool IsMainThread => Thread.CurrentThread == _mainThread;

    /// <summary>
    /// Resets static state at subsystem registration, so entering play mode without a domain reload
    /// does not reuse the previous session's instance, thread or queued actions.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ReloadDomain() {
      _instanceExists = false;
      _instance = null;
      _mainThread = null;
      _lockObject = new object();
      _actions.Clear();
    }

    public static void InvokeAsync(Action action) {
      if (!_instanceExists) {
        action?.Invoke();
        Debug.LogWarning($"No {nameof(Dispatcher)} exists in the scene. Actions will be invoked in Main thread!");
        return;
      }
      if (IsMainThread && action != null) {
        // 如果是主线程，执行完才返回
        action.Invoke();
        return;
      }
      lock (_lockObject) {
        if (action != null)
          _actions.Enqueue(action);
      }
    }

    /// <summary>
    /// worker thread invoke and wait catch return.
    /// </summary>
    /// <param name="applyFunc">Func needed to invoke, value for return, only executes on main thread(otherwise return default value).</param>
    /// <typeparam name="T">Apply return type.</typeparam>
    /// <returns>Return apply value, if not executed, return default value.</returns>
    public static T Apply<T>(Func<T> applyFunc) {
      var result = default(T);
      if (applyFunc == null) return result;
      Invoke(() => {
        result = applyFunc.Invoke();
      });
      return result;
    }

    /// <summary>
    /// Waits by polling a flag every 5 ms. On the main thread InvokeAsync runs the action before
    /// returning, so the loop exits at once and an exception from the action escapes to the caller.
    /// On a worker thread, Update catches and logs the exception and the finally block still ends
    /// the wait.
    /// </summary>
    public static void Invoke(Action action) {
      if (!_instanceExists) {
        action?.Invoke();
        return;
      }
      var hasRun = false;
      InvokeAsync(() => {
        try {
          action();
        }
        finally {
          hasRun = true;
        }
      });
      try {
        while (!hasRun) {
          Thread.Sleep(5);
        }
      }
      catch (Exception ex) {
        Debug.LogError(ex.Message);
        Debug.LogError(ex);
      }
    }

    #region Dispatcher implementation

    private void Awake() {
      // A second Dispatcher removes only its own component, and clearing initialized makes its
      // Update do nothing.
      if (_instance) {
        initialized = false;
        DestroyImmediate(this);
        return;
      }
      _instance = this;
      _instanceExists = true;
      _mainThread = Thread.CurrentThread;
      initialized = true;
      DontDestroyOnLoad(gameObject);
    }

    private void OnDestroy() {
      if (_instance == this) {
        _instance = null; // 可能会引发错误(如果在协程任务中调用主线程)
        _instanceExists = false;
      }
    }

    private void Update() {
      if (!initialized) return;
      lock (_lockObject) {
        while (_actions.Count > 0) {
          try {
            _actions.Dequeue()?.Invoke();
          }
          catch (Exception ex) {
            Debug.LogError(ex.Message);
            Debug.LogError(ex);
          }
        }
      }
    }

    #endregion
  }
}
