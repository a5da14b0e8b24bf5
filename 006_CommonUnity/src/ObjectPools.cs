/*
 * Keeps one UnityEngine.Pool.ObjectPool per key, created on first request and reused afterwards.
 * GameObjectPools wraps the callbacks to activate objects on get, deactivate them on release and
 * destroy them when the pool discards them. GamePrefabObjectPools keys its pools by prefab and
 * clones the prefab to fill them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;
using Object = UnityEngine.Object;

namespace Common.Unity {
  /// <summary>
  /// 对象池
  /// </summary>
  /// <typeparam name="T">存储类型</typeparam>
  public class ObjectPools<TKey, T> where T : class {
    private readonly IDictionary<TKey, ObjectPool<T>> pools = new Dictionary<TKey, ObjectPool<T>>();

    public virtual ObjectPool<T> Pool(
      TKey key,
      Func<TKey, T> createFunc,
      Action<TKey, T> actionOnGet = null,
      Action<TKey, T> actionOnRelease = null,
      Action<TKey, T> actionOnDestroy = null,
      bool collectionCheck = true,
      int defaultCapacity = 10,
      int maxSize = 10000) {
      // Later calls with the same key return the existing pool, so the callbacks and sizes passed
      // then are ignored.
      if (pools.TryGetValue(key, out var objectPool))
        return objectPool;
      objectPool = new ObjectPool<T>(
        () => createFunc(key), 
        item => actionOnGet?.Invoke(key, item),
        item => actionOnRelease?.Invoke(key, item),
        item => actionOnDestroy?.Invoke(key, item),
        collectionCheck, defaultCapacity, maxSize);
      pools.Add(key, objectPool);
      return objectPool;
    }

    /// <summary>
    /// Discards each pool's stored objects through its destroy callback but keeps the pools and
    /// their keys.
    /// </summary>
    public void Clear() {
      foreach (var pool in pools.Values) pool.Clear();
    }
  }

  public class GameObjectPools<TKey> : ObjectPools<TKey, GameObject> {
    public override ObjectPool<GameObject> Pool(
      TKey key,
      Func<TKey, GameObject> createFunc,
      Action<TKey, GameObject> actionOnGet = null,
      Action<TKey, GameObject> actionOnRelease = null,
      Action<TKey, GameObject> actionOnDestroy = null,
      bool collectionCheck = true,
      int defaultCapacity = 10,
      int maxSize = 10000) {
      return base.Pool(key, createFunc, (k, o) => {
        o.SetActive(true);
        actionOnGet?.Invoke(k, o);
      }, (k, o) => {
        o.SetActive(false);
        actionOnRelease?.Invoke(k, o);
      }, (k, o) => {
        actionOnDestroy?.Invoke(k, o);
        Object.Destroy(o);
      }, collectionCheck, defaultCapacity, maxSize);
    }
  }

  /// <summary>
  /// Keys are the prefabs themselves, so every clone of one prefab shares one pool.
  /// </summary>
  public class GamePrefabObjectPools : GameObjectPools<GameObject> {
    private bool collectionCheck = true;
    private int defaultCapacity = 10;
    private int maxSize = 10000;
    
    public GamePrefabObjectPools(bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000) {
      this.collectionCheck = collectionCheck;
      this.defaultCapacity = defaultCapacity;
      this.maxSize = maxSize;
    }
    
    /// <summary>
    /// The first call for a prefab fixes both callbacks for that pool. afterFirstInstantiate runs
    /// only when a new clone is made, while afterEveryInstantiate runs on every Get, new clones
    /// included.
    /// </summary>
    public GameObject Instantiate(GameObject prefab, Action<GameObject> afterFirstInstantiate = null, Action<GameObject> afterEveryInstantiate = null) {
      return Pool(
        prefab,
        go => {
          var gameObject = Object.Instantiate(go);
          afterFirstInstantiate?.Invoke(gameObject);
          return gameObject;
        }, (go, gameObject) => afterEveryInstantiate?.Invoke(gameObject),
        collectionCheck: collectionCheck,
        defaultCapacity: defaultCapacity,
        maxSize: maxSize).Get();
    }

    public void Release(GameObject prefab, GameObject target) {
      // Object.Instantiate serves only as the create function for a pool not yet made. Releasing
      // an object twice throws when collectionCheck is on, and objects released beyond maxSize are
      // destroyed.
      Pool(prefab, Object.Instantiate,
          collectionCheck: collectionCheck,
          defaultCapacity: defaultCapacity,
          maxSize: maxSize)
        .Release(target);
    }
  }
}
