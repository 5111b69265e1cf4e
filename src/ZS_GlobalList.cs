using UnityEngine;

// The level's zombie models.
public class ZS_GlobalList : Singleton<ZS_GlobalList>
{
    [SerializeField] private ZS_ZombieController[] zombies;

    public static ZS_ZombieController[] GetAllZombies() => Instance.zombies;
}
