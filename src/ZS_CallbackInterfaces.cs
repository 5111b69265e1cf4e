public interface ZS_IOnSlowMoChanged
{
    void OnSlowMoChanged(float gameSpeed);
}

public interface ZS_IOnWeaponLevelChanged
{
    void OnWeaponLevelChanged(PlayerIdentity playerIdentity, ZS_WeaponBase weapon, int previousLevel, int newLevel);
}

public interface ZS_IOnShotGun
{
    void OnShotGun(ZS_WeaponBase weapon);
}

public interface ZS_IOnGunReloadStarted
{
    void OnGunReloadStarted(ZS_WeaponBase weapon);
}

public interface ZS_IOnGunReloadEnded
{
    void OnGunReloadEnded(ZS_WeaponBase weapon);
}

public interface ZS_IOnPlayerDoDamageToZombie : GlobalCallbackSystem.GlobalCallbackInterface
{
    void OnPlayerDoDamageToZombie(ZS_ConnectedPlayerObject player, ZS_ZombieController zombie, ZS_Health targetHealth, float damage, float healthFrom, float healthTo, EDamageType damageType, OnHealthChangeInfo info);
}

public interface ZS_IOnZombieDied : GlobalCallbackSystem.LocalCallbackInterface
{
    void OnZombieDied(ZS_ZombieController zombie, DeathCircumstance death);
}

public interface ZS_IWeaponFireController
{
    bool IsFiringAllowed();
}

public interface ZS_IWeaponBase
{
    float FireRateModifier { get; set; }
    int Level { get; }
    PlayerIdentity OwnerIdenty { get; }
}
