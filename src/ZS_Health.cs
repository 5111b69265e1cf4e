using UnityEngine;

public enum EDamageType
{
    Bullet
}

public enum EAttackType
{
    Direct
}

public struct OnHealthChangeInfo
{
    public EAttackType attackType;
    public bool distribute;
}

public struct DeathCircumstance
{
    public PlayerIdentity player;
    public bool removed;
}

public class ZS_Health : MonoBehaviour
{
    [SerializeField] private float maxHealth;

    public float MaxHealth => maxHealth;
    public float CurrentHealth { get; set; }
    public bool IsDead => CurrentHealth <= 0f;
    public ZS_CharacterControl.EFaction Faction => GetComponent<ZS_CharacterControl>().GetFaction;

    private void Awake()
    {
        CurrentHealth = maxHealth;
    }

    public void Setup(float health)
    {
        maxHealth = health;
        CurrentHealth = health;
    }

    // A player's damage to a zombie is announced with the health before and after it; a zombie
    // brought to 0 dies and is removed.
    public void TakeDamage(ZS_ConnectedPlayerObject player, float damage, EDamageType damageType, OnHealthChangeInfo info)
    {
        if (IsDead)
        {
            return;
        }
        float healthFrom = CurrentHealth;
        CurrentHealth = Mathf.Max(0f, healthFrom - damage);
        ZS_ZombieController zombie = GetComponent<ZS_ZombieController>();
        if (zombie == null)
        {
            return;
        }
        if (player != null)
        {
            GlobalCallbackSystem.Call<ZS_IOnPlayerDoDamageToZombie>(c => c.OnPlayerDoDamageToZombie(player, zombie, this, damage, healthFrom, CurrentHealth, damageType, info));
        }
        if (IsDead)
        {
            var death = new DeathCircumstance { player = player != null ? player.PlayerIdentity : PlayerIdentity.kInvalidPlayerIdentity, removed = true };
            GlobalCallbackSystem.Call<ZS_IOnZombieDied>(c => c.OnZombieDied(zombie, death));
        }
    }
}
