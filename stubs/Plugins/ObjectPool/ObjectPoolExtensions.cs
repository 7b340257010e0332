// Stand-in for the third-party object pool plug-in (UnityPatterns-style ObjectPool: the global
// ObjectPoolExtensions). Called members only: CreatePool fills a pool of inactive copies of a prefab, Spawn takes
// one (or makes a new copy when the pool is empty or was never created) and activates it under a parent, Recycle
// deactivates a spawned object and returns it to its pool (an object that came from no pool is destroyed). Pooled
// copies wait under a hidden object kept across scene loads.
using System.Collections.Generic;
using UnityEngine;

public static class ObjectPoolExtensions
{
    static readonly Dictionary<GameObject, List<GameObject>> s_pooled = new Dictionary<GameObject, List<GameObject>>();
    static readonly Dictionary<GameObject, GameObject> s_spawned = new Dictionary<GameObject, GameObject>();
    static Transform s_holder;

    static Transform holder
    {
        get
        {
            if (s_holder == null)
            {
                var go = new GameObject("ObjectPool");
                go.hideFlags = HideFlags.HideAndDontSave;
                Object.DontDestroyOnLoad(go);
                s_holder = go.transform;
            }
            return s_holder;
        }
    }

    /// <summary>Makes the prefab's pool with initialPoolSize inactive copies; a second call for the same prefab adds none.</summary>
    public static void CreatePool(this GameObject prefab, int initialPoolSize)
    {
        if (prefab == null || s_pooled.ContainsKey(prefab)) return;
        var list = new List<GameObject>();
        s_pooled[prefab] = list;
        for (int i = 0; i < initialPoolSize; i++)
        {
            var copy = Object.Instantiate(prefab, holder, false);
            copy.SetActive(false);
            list.Add(copy);
        }
    }

    /// <summary>
    /// An active copy of the prefab under parent: with worldPositionStays the position is a world position, else a
    /// local one under the parent.
    /// </summary>
    public static GameObject Spawn(GameObject prefab, Transform parent, Vector3 position, bool worldPositionStays)
    {
        GameObject obj = null;
        if (s_pooled.TryGetValue(prefab, out var list))
        {
            list.RemoveAll(o => o == null);
            if (list.Count > 0)
            {
                obj = list[list.Count - 1];
                list.RemoveAt(list.Count - 1);
            }
            else obj = Object.Instantiate(prefab, holder, false);
            s_spawned[obj] = prefab;
        }
        else obj = Object.Instantiate(prefab, holder, false);

        obj.transform.SetParent(parent, worldPositionStays);
        if (worldPositionStays) obj.transform.position = position;
        else obj.transform.localPosition = position;
        obj.SetActive(true);
        return obj;
    }

    /// <summary>Puts a spawned object back in its pool, inactive; an object from no pool is destroyed.</summary>
    public static void Recycle<T>(this T obj) where T : Component
    {
        if (obj == null) return;
        var go = obj.gameObject;
        if (s_spawned.TryGetValue(go, out var prefab) && s_pooled.TryGetValue(prefab, out var list))
        {
            s_spawned.Remove(go);
            go.SetActive(false);
            go.transform.SetParent(holder, false);
            list.Add(go);
        }
        else Object.Destroy(go);
    }
}
