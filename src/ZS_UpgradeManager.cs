/*
 * Stores each player's level for each weapon prefab in a static table, where a pair never set
 * reads as level 0. Each set raises a weapon-level-changed callback carrying the old and new
 * levels.
 */
using System.Collections.Generic;

// Weapon levels by player and original prefab.
public static class ZS_UpgradeManager
{
    private static readonly Dictionary<(PlayerIdentity, ZS_WeaponBase), int> levels = new Dictionary<(PlayerIdentity, ZS_WeaponBase), int>();

    /// <summary>
    /// This form reads the local player's level.
    /// </summary>
    public static int Currentlevel(ZS_WeaponBase prefab) => Currentlevel(PlatformIntegrationBase.Matchmaking.CurrentPlayerIdentity, prefab);

    public static int Currentlevel(PlayerIdentity player, ZS_WeaponBase prefab) => levels.GetValueOrDefault((player, prefab));

    public static void SetLevel(PlayerIdentity player, ZS_WeaponBase prefab, int level)
    {
        int previousLevel = Currentlevel(player, prefab);
        levels[(player, prefab)] = level;
        GlobalCallbackSystem.Call<ZS_IOnWeaponLevelChanged>(c => c.OnWeaponLevelChanged(player, prefab, previousLevel, level));
    }
}
