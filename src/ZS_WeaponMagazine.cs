/*
 * Tracks a weapon's loaded and stored ammunition: firing spends loaded rounds, and a reload is a
 * timed state polled in Update. Once Time.time passes the reload's end, rounds move from the store
 * into the magazine. Magazine size and reload time are arrays indexed by the weapon's current
 * level, and infinite weapons reload without drawing on the store.
 */
using UnityEngine;

public enum EReloadType
{
    MagazineReload,
    BulletReload
}

public class ZS_WeaponMagazine : ZS_WeaponPart
{
    #region Serialize Fields
    [SerializeField] private int[] magazineSizes;
    [SerializeField] private float[] reloadTimes;
    [SerializeField] private int storedAmmo;
    [SerializeField] private bool isInfinite;
    [SerializeField] private EReloadType reloadType;
    [SerializeField] private float startReloadTime;
    [SerializeField] private float endReloadTime;
    #endregion

    private float reloadEndTime;

    #region Properties
    public int CurrentAmmo { get; private set; }
    public int StoredAmmo => storedAmmo;
    public bool IsInfinite => isInfinite;
    public bool IsReloading { get; private set; }
    public EReloadType ReloadType => reloadType;
    public float StartReloadTime => startReloadTime;
    public float EndReloadTime => endReloadTime;
    #endregion

    private void Awake()
    {
        // Awake needs a ZS_WeaponBase on the same object to read its level.
        CurrentAmmo = MagazineSizes(Weapon.CurrentLevel);
    }

    private void Update()
    {
        if (IsReloading && Time.time >= reloadEndTime)
        {
            EndReload();
        }
    }

    public int MagazineSizes(int level) => magazineSizes[level];

    public float ReloadTimes() => ReloadTimes(Weapon.CurrentLevel);

    public float ReloadTimes(int level) => reloadTimes[level];

    public bool Loaded() => CurrentAmmo > 0 && !IsReloading;

    public void Fired() => CurrentAmmo--;

    /// <summary>
    /// For example, with a size of 8 and 8 loaded it cannot reload; with 5 loaded it can, if stored
    /// ammo remains or the weapon is infinite.
    /// </summary>
    public bool CanReload() => (isInfinite || storedAmmo > 0) && CurrentAmmo < MagazineSizes(Weapon.CurrentLevel);

    public bool DoesNeedReloading() => CurrentAmmo == 0 && CanReload();

    // The reload ends ReloadTimes() later, with the magazine refilled from the stored ammo.
    public void Reload()
    {
        IsReloading = true;
        reloadEndTime = Time.time + ReloadTimes();
        ZS_WeaponBase weapon = Weapon;
        weapon.GunReloadStartedCallbacks.Call(c => c.OnGunReloadStarted(weapon));
    }

    /// <summary>
    /// Refills at once: the started and ended callbacks fire back to back, and Update then finds no
    /// reload pending.
    /// </summary>
    public void ForceReload()
    {
        Reload();
        EndReload();
    }

    private void EndReload()
    {
        ZS_WeaponBase weapon = Weapon;
        // For example, size 8, 3 loaded and 2 stored give 5 missing and 2 loaded, leaving 5 in the
        // magazine and 0 stored.
        int missing = MagazineSizes(weapon.CurrentLevel) - CurrentAmmo;
        int loaded = isInfinite ? missing : Mathf.Min(missing, storedAmmo);
        CurrentAmmo += loaded;
        if (!isInfinite)
        {
            storedAmmo -= loaded;
        }
        IsReloading = false;
        weapon.GunReloadEndedCallbacks.Call(c => c.OnGunReloadEnded(weapon));
    }
}
