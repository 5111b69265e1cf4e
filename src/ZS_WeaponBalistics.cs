/*
 * The ballistics part of a weapon: damage and range are arrays indexed by the weapon's current
 * level, and berserk mode adds a flat bonus to damage. Each Fire call notifies the weapon's
 * gun-shot listeners, whether or not the ray hit anything.
 */
using UnityEngine;

public class ZS_WeaponBalistics : ZS_WeaponPart
{
    #region Serialize Fields
    [SerializeField] private float[] damage;
    [SerializeField] private float[] range;
    #endregion

    private bool berserkMode;
    private float berserkDamage;

    /// <summary>
    /// For example, damage[2] = 30 with a berserk bonus of 10 gives 40 at level 2.
    /// </summary>
    public float TotalDamage(int level) => damage[level] + (berserkMode ? berserkDamage : 0f);

    public float Range(int level) => range[level];

    /// <summary>
    /// The damage argument is stored even when disabling, but it is only added while the mode is
    /// on.
    /// </summary>
    public void EnableBerserkMode(bool enable, float damage)
    {
        berserkMode = enable;
        berserkDamage = damage;
    }

    public virtual void PreFire()
    {
    }

    public virtual void FireReleased()
    {
    }

    // A ray from the fire position within range: what it hits first takes the damage when its health
    // is of another faction.
    public void Fire(ZS_ConnectedPlayerObject owner, GameObject shooter, ZS_CharacterControl.EFaction faction, ZS_Vector3 firePosition, ZS_Vector3 targetLocation, Vector3 direction)
    {
        ZS_WeaponBase weapon = Weapon;
        int level = weapon.CurrentLevel;
        if (Physics.Raycast(firePosition, direction, out RaycastHit hit, Range(level)))
        {
            ZS_Health health = hit.collider.GetComponent<ZS_Health>();
            if (health != null && health.Faction != faction)
            {
                health.TakeDamage(owner, TotalDamage(level), EDamageType.Bullet, new OnHealthChangeInfo { attackType = EAttackType.Direct });
            }
        }
        weapon.GunShotCallbacks.Call(c => c.OnShotGun(weapon));
    }
}
