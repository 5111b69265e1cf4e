using System.Collections.Generic;
using UnityEngine;

// Spawns a prefab, reusing an inactive instance of it when there is one.
public static class ZS_GlobalPoolingSystem
{
    private static readonly Dictionary<Component, List<Component>> pools = new Dictionary<Component, List<Component>>();

    public static T SpawnPrefab<T>(T prefab, Transform parent, bool active) where T : Component
    {
        if (!pools.TryGetValue(prefab, out var pool))
        {
            pools[prefab] = pool = new List<Component>();
        }
        T instance = (T)pool.Find(c => !c.gameObject.activeSelf);
        if (instance == null)
        {
            instance = Object.Instantiate(prefab, parent);
            pool.Add(instance);
        }
        instance.gameObject.SetActive(active);
        return instance;
    }
}
