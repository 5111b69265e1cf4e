/*
 * Drives the example scene's weapon through spawning, owner assignment, equipping, firing,
 * reloading, aiming, levelling and berserk damage, one behaviour per test. Each test calls the
 * weapon's public methods and steps the scene frame by frame. It then reads the results back from
 * the animator, the body material's colour, the magazine, a spawned zombie's health and the event
 * list kept by the example add-on. Private fields are set through the scene's reflection helper to
 * reach states such as an empty store or a semi-automatic trigger.
 */
using System;
using UnityEngine;
using Xunit;

// The engine and the game keep static state (scene, time, listeners), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WeaponTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test starts from its own freshly built
    /// scene.
    /// </summary>
    private readonly ZS_ExampleScene scene = new ZS_ExampleScene();
    private ZS_WeaponBase Weapon => scene.Weapon;
    private PlayerIdentity Me => scene.Connected.PlayerIdentity;

    /// <summary>
    /// Presses the trigger without releasing it, so a full-automatic trigger keeps firing for all
    /// the given frames. Tests send Released themselves where they need it.
    /// </summary>
    private void Shoot(int frames)
    {
        Weapon.FirePrimary(ZS_WeaponTrigger.TriggerState.Pressed);
        scene.Frames(frames);
    }

    private ZS_ExampleAddOn AddOn => Weapon.GetComponent<ZS_ExampleAddOn>();

    [Fact]
    public void SpawnFromPrefabLooksUpTheLevelByPrefab()
    {
        // The level is set before spawning, so the clone reads level 2, which means a magazine of
        // 10. Its magazine must be a copy, not the prefab's own.
        ZS_UpgradeManager.SetLevel(Me, scene.Prefab, 2);
        ZS_WeaponBase weapon = ZS_WeaponBase.InstantiateWeapon(scene.Prefab);
        Assert.Same(scene.Prefab, weapon.OrigPrefab);
        Assert.Equal(2, weapon.CurrentLevel);
        Assert.Equal(10, weapon.GetStat_MaxAmmo(weapon.CurrentLevel));
        Assert.NotSame(scene.Prefab.Magazine, weapon.Magazine);
    }

    [Fact]
    public void AssignTakesTheOwnersLevel()
    {
        ZS_UpgradeManager.SetLevel(Me, scene.Prefab, 1);
        // Player 7's level 2 is a decoy: the weapon must take level 1 from the player it is
        // assigned to.
        ZS_UpgradeManager.SetLevel(new PlayerIdentity(7), scene.Prefab, 2);
        Weapon.AssignCharacterController(scene.Connected, scene.Player.GetComponent<ZS_CharacterControl>(), scene.Player.ItemSelection, scene.Player.GetComponent<AnimatorEvents>());
        Assert.Equal(1, Weapon.CurrentLevel);
        Assert.Equal(Me, ((ZS_IWeaponBase)Weapon).OwnerIdenty);
    }

    [Fact]
    public void EquipSetsTheAnimatorAndTellsTheParts()
    {
        Weapon.OnEquipped();
        Animator animator = scene.Animator;
        Assert.Same(Weapon.OverrideController, animator.runtimeAnimatorController);
        Assert.True(animator.GetBool("Draw") && !animator.GetBool("AimGun") && !animator.GetBool("Firing"));
        // At level 0 the expected fire speed is 5 and the reload multiplier is 2. The level-change
        // test expects 6 and 2.5 at level 1.
        Assert.Equal(5f, animator.GetFloat("FireSpeed"), 3);
        Assert.Equal(2f, animator.GetFloat("ReloadSpeedMultiplier"), 3);
        Assert.True(animator.GetBool("ReloadTypeMagazine"));
        Assert.Equal(new Color(1f, 1f, 1f), scene.Body.material.GetColor("_Color"));
        Weapon.OnUnequip();
        Assert.False(Weapon.IsEquipped);
        Assert.Equal(new[] { "Equipped", "Unequipped" }, AddOn.Events);
    }

    [Fact]
    public void AShotSpendsAmmoAndDamagesTheZombieItHits()
    {
        ZS_ZombieController zombie = scene.SpawnZombie();
        Weapon.OnEquipped();
        // With the safety refusing, two frames of holding the trigger must leave all 5 rounds.
        Weapon.GetComponent<ZS_ExampleSafety>().Allowed = false;
        Shoot(2);
        Assert.Equal(5, Weapon.Magazine.CurrentAmmo);
        Weapon.GetComponent<ZS_ExampleSafety>().Allowed = true;
        Shoot(1);
        Assert.Equal(4, Weapon.Magazine.CurrentAmmo);
        // One level-0 shot of 25, the damage the berserk test reads from TotalDamage(0), leaves
        // the zombie at 75.
        Assert.Equal(75f, zombie.Health.CurrentHealth);
        Assert.Contains(ZS_WeaponBase.kFireEvent, AddOn.Events);
        Assert.True(scene.Animator.GetBool("AimGun"));
        Weapon.FirePrimary(ZS_WeaponTrigger.TriggerState.Released);
        Assert.False(scene.Animator.GetBool("Firing"));
    }

    [Fact]
    public void AnEmptyMagazineReloadsByItselfAndDryFiresWhenNothingIsLeft()
    {
        int callbacks = 0;
        Weapon.OnReloadCallback.AddListener(() => callbacks++);
        Weapon.OnEquipped();
        // Ten frames of holding spend all 5 rounds. The magazine then starts reloading by itself
        // and raises the reload callback once.
        Shoot(10);
        Assert.True(Weapon.Magazine.IsReloading);
        Assert.Equal(1, callbacks);
        scene.Frames(21);
        // The store started at 20 and gave 5 rounds to refill the magazine, leaving 15.
        Assert.Equal((5, 15), (Weapon.Magazine.CurrentAmmo, Weapon.Magazine.StoredAmmo));
        ZS_ExampleScene.Field(Weapon.Magazine, "storedAmmo").SetValue(Weapon.Magazine, 0);
        // With nothing stored, the magazine runs dry, the next press only dry-fires and no reload
        // starts.
        Shoot(20);
        Shoot(1);
        Assert.Equal(0, Weapon.Magazine.CurrentAmmo);
        Assert.Contains(ZS_WeaponBase.kDryFireEvent, AddOn.Events);
        Assert.False(Weapon.Magazine.IsReloading);
    }

    [Fact]
    public void ReloadForceReloadAndCanReload()
    {
        int callbacks = 0;
        Weapon.OnReloadCallback.AddListener(() => callbacks++);
        Weapon.OnEquipped();
        Shoot(3);
        Weapon.FirePrimary(ZS_WeaponTrigger.TriggerState.Released);
        Weapon.Reload();
        Weapon.Reload();
        Assert.Equal(2, callbacks);
        // Both Reload calls raised the callback, so it counts 2. The rounds spent are read from
        // the magazine rather than assumed, and the store later drops by exactly that amount.
        int spent = 5 - Weapon.Magazine.CurrentAmmo;
        scene.Frames(19);
        Assert.True(Weapon.Magazine.IsReloading);
        // The reload is still running after 19 frames and done after 21.
        scene.Frames(2);
        Assert.Equal((5, 20 - spent), (Weapon.Magazine.CurrentAmmo, Weapon.Magazine.StoredAmmo));
        Shoot(1);
        Weapon.ForceReload();
        // ForceReload refills at once, taking the one round just fired out of the store as well,
        // which leaves 19 - spent.
        Assert.Equal((5, 19 - spent), (Weapon.Magazine.CurrentAmmo, Weapon.Magazine.StoredAmmo));
        Assert.True(Weapon.CanReload());
        ZS_ExampleScene.Field(Weapon.Magazine, "storedAmmo").SetValue(Weapon.Magazine, 0);
        Assert.False(Weapon.CanReload());
    }

    [Fact]
    public void AimDropsFiveSecondsAfterRelease()
    {
        Weapon.OnEquipped();
        Shoot(1);
        Weapon.FirePrimary(ZS_WeaponTrigger.TriggerState.Released);
        // 98 frames keep the aim on and 3 more drop it, so the five seconds fall between them.
        scene.Frames(98);
        Assert.True(scene.Animator.GetBool("AimGun"));
        scene.Frames(3);
        Assert.False(scene.Animator.GetBool("AimGun"));
    }

    [Fact]
    public void AnimationStatesReachTheAddOns()
    {
        Weapon.OnEventState_Reload("Unload");
        Weapon.OnEventState_Fire("FireStart");
        Weapon.OnEventState_Equip("Grab");
        Weapon.OnEvent_Reload();
        Assert.Equal(new[] { ZS_WeaponBase.kReloadUnloadEvent, ZS_WeaponBase.kFireStartEvent, ZS_WeaponBase.kEquipGrabEvent, ZS_WeaponBase.kReloadEvent }, AddOn.Events);
    }

    [Fact]
    public void StatsALevelAndUpgradeCostsRoundedUpOrOutOfReach()
    {
        // Level 1 gives damage 40 and reload speed 0.8. Level 2 gives 10 rounds, 15 shots a second
        // and range 70.
        Assert.Equal((40f, 10, 0.8f, 15f, 70f), (Weapon.GetStat_Damage(1), Weapon.GetStat_MaxAmmo(2), Weapon.GetStat_ReloadSpeed(1), Weapon.GetStat_ShotsPerSecond(2), Weapon.GetStat_Range(2)));
        Assert.Equal(100, Weapon.UpgradeCost());
        // From the current level 0 the cost is 100 and from level 1 it is 250. From level 2 or -1
        // it is int.MaxValue, which means out of reach.
        Assert.Equal(250, Weapon.UpgradeCost(1));
        Assert.Equal(int.MaxValue, Weapon.UpgradeCost(2));
        Assert.Equal(int.MaxValue, Weapon.UpgradeCost(-1));
    }

    [Fact]
    public void LevelChangeOfThisPrefabAndOwnerSetsSpeedsAndBlendsTheTint()
    {
        Weapon.OnEquipped();
        ZS_UpgradeManager.SetLevel(new PlayerIdentity(7), scene.Prefab, 2);
        // Neither another player's level nor a level set on a spawned copy instead of the prefab
        // may move this weapon off level 0.
        ZS_UpgradeManager.SetLevel(Me, ZS_WeaponBase.InstantiateWeapon(scene.Prefab), 2);
        Assert.Equal(0, Weapon.CurrentLevel);
        ZS_UpgradeManager.SetLevel(Me, scene.Prefab, 1);
        Assert.Equal(1, Weapon.CurrentLevel);
        Assert.Equal(6f, scene.Animator.GetFloat("FireSpeed"), 3);
        Assert.Equal(2.5f, scene.Animator.GetFloat("ReloadSpeedMultiplier"), 3);
        // The tint blends from white to red. Green falls to 0.6, 40% of the way, after two frames,
        // and the tint is fully red by six.
        scene.Frames(2);
        Assert.Equal(0.6f, scene.Body.material.GetColor("_Color").g, 3);
        scene.Frames(4);
        Assert.Equal(new Color(1f, 0f, 0f), scene.Body.material.GetColor("_Color"));
    }

    [Fact]
    public void FireRateModifierIsClampedAndSlowMotionSpeedsTheReload()
    {
        Weapon.OnEquipped();
        ((ZS_IWeaponBase)Weapon).FireRateModifier = 5f;
        // A modifier of 5 yields only 10, twice the level-0 fire speed of 5.
        Assert.Equal(10f, scene.Animator.GetFloat("FireSpeed"), 3);
        ((ZS_IWeaponBase)Weapon).FireRateModifier = 0f;
        Assert.Equal(ZS_WeaponBase.kMinFireRateModifier, ((ZS_IWeaponBase)Weapon).FireRateModifier);
        // Halving the time scale doubles the level-0 reload multiplier from 2 to 4.
        ZS_SlowMoManager.Instance.CurrentTimeScale = 0.5f;
        Assert.Equal(4f, scene.Animator.GetFloat("ReloadSpeedMultiplier"), 3);
    }

    [Fact]
    public void AWeaponIsOfferedOnlyWhenNoSlotHoldsOneOfItsName()
    {
        // False at first because the player's item selection already holds a weapon of the
        // prefab's name. Renaming the prefab makes it available.
        Assert.False(scene.Prefab.IsAvailable(scene.Player));
        ZS_ExampleScene.Field(scene.Prefab, "itemName").SetValue(scene.Prefab, "Shotgun");
        Assert.True(scene.Prefab.IsAvailable(scene.Player));
    }

    [Fact]
    public void ConstraintsFollowTheHelpers()
    {
        scene.Frames(1);
        Assert.Equal(new Vector3(0f, 0f, 0.8f), Weapon.GunBarrelConstraintTransform.position);
        Weapon.helperBulletEject = null;
        Weapon.ApplyConstraints(scene.Constraints[0], scene.Constraints[1], scene.Constraints[2]);
        Assert.False(scene.Constraints[1].constraintActive);
        // With the eject helper gone, ApplyConstraints switches the second constraint off, and the
        // eject property throws on the missing helper.
        Assert.Throws<NullReferenceException>(() => Weapon.BulletEjectConstraintTransform);
    }

    [Fact]
    public void BerserkModeAddsDamage()
    {
        ZS_ZombieController zombie = scene.SpawnZombie();
        Weapon.OnEquipped();
        // 75 extra on top of the base 25 makes one shot deal 100, enough to kill. Turning berserk
        // mode off brings TotalDamage(0) back to 25.
        Weapon.EnableBerserkMode(true, 75f);
        Shoot(1);
        Assert.True(zombie.Health.IsDead);
        Weapon.EnableBerserkMode(false, 75f);
        Assert.Equal(25f, Weapon.Ballistics.TotalDamage(0));
    }

    [Fact]
    public void SemiAutomaticTriggerFiresOncePerPress()
    {
        ZS_ExampleScene.Field(Weapon.Trigger, "fullAuto").SetValue(Weapon.Trigger, false);
        Weapon.OnEquipped();
        // A semi-automatic trigger fires once per press however long it is held, so each ten-frame
        // press spends exactly one round.
        Shoot(10);
        Assert.Equal(4, Weapon.Magazine.CurrentAmmo);
        Assert.False(scene.Animator.GetBool("Firing"));
        Shoot(10);
        Assert.Equal(3, Weapon.Magazine.CurrentAmmo);
    }

    [Fact]
    public void FullAutomaticTriggerWaitsTheShotDelay()
    {
        Weapon.OnEquipped();
        Shoot(1);
        // Just after the first frame the shot delay blocks firing. The following shots land one
        // frame apart, leaving 4 and then 3 rounds.
        Assert.False(Weapon.Trigger.CanFire());
        scene.Frames(1);
        Assert.Equal(4, Weapon.Magazine.CurrentAmmo);
        scene.Frames(1);
        Assert.Equal(3, Weapon.Magazine.CurrentAmmo);
    }
}
