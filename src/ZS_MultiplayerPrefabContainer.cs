using UnityEngine;
using Zero_SharedCSharpCode;

public struct NetworkedPrefabID
{
    public int id;

    public bool IsValid() => id > 0;
}

// The prefabs that every machine can spawn, known by their place in the list.
public class ZS_MultiplayerPrefabContainer : Singleton<ZS_MultiplayerPrefabContainer>
{
    [SerializeField] private GameObject[] prefabs;

    public static NetworkedPrefabID GetPrefabID(Component prefab) => new NetworkedPrefabID { id = System.Array.IndexOf(Instance.prefabs, prefab.gameObject) + 1 };

    public static GameObject GetPrefab(NetworkedPrefabID prefabId) => Instance.prefabs[prefabId.id - 1];
}
