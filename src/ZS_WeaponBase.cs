/*
 * Runs a weapon by coordinating four sibling components (recoil, ballistics, trigger, magazine):
 * it passes owner assignment, trigger state and equip/unequip on to each of them. Pressing the
 * trigger only starts the firing animation. Each animator fire event calls OnEvent_Fire, which
 * checks trigger, magazine and fire controllers, fires, and then runs StoppingLogic, which may
 * stop firing or start a reload. Animator fire and reload speeds come from override clip lengths
 * divided by the weapon's configured times, and are recomputed on equip, level change and
 * slow-motion change. The upgrade level comes from ZS_UpgradeManager, and a level change
 * cross-fades tier materials over 0.25 s in Update.
 */
using UnityEngine;
using UnityEngine.Events;

public class ZS_WeaponBase : ZS_Holdableitem, ZS_IWeaponBase, 
    ZS_IOnSlowMoChanged, ZS_IOnWeaponLevelChanged
{
    #region Static Methods
    /// <summary>
    /// Unity runs Awake inside Instantiate, so OrigPrefab is still unset there; the setter then
    /// records the prefab used for upgrade lookups and level-change filtering, and refreshes tier
    /// materials.
    /// </summary>
    public static ZS_WeaponBase InstantiateWeapon(ZS_WeaponBase prefab, Transform parent = null)
    {
        ZS_WeaponBase weapon = Instantiate(prefab, parent);
        weapon.OrigPrefab = prefab;
        return weapon;
    }
    #endregion


    #region Delegates
    /// <summary>
    /// Gives AimChangeCallback a concrete, non-generic event type carrying the new aiming state.
    /// </summary>
    public class UnityEvent_bool : UnityEvent<bool>
    {
    }
    #endregion


    #region Serialize Fields
    /// <summary>
    /// Each cache is built in the constructor with this component as its owner; the properties
    /// below read through them.
    /// </summary>
    [SerializeField] [HideInInspector] private CachedComponent<ZS_WeaponRecoilControl> recoilControl;
    [SerializeField] [HideInInspector] private CachedComponent<ZS_WeaponBalistics> ballistics;
    [SerializeField] [HideInInspector] private CachedComponent<ZS_WeaponTrigger> trigger;
    [SerializeField] [HideInInspector] private CachedComponent<ZS_WeaponMagazine> magazine;

    [SerializeField] [EnumFlag] private ZS_ItemSelector.WeaponMask itemMask;
    #endregion


    #region Properties
    public ZS_WeaponRecoilControl RecoilControl => recoilControl.GetComponent;
    public ZS_WeaponBalistics Ballistics => ballistics.GetComponent;
    public ZS_WeaponTrigger Trigger => trigger.GetComponent;
    public ZS_WeaponMagazine Magazine => magazine.GetComponent;
    public ZS_ItemSelector.WeaponMask ItemMask => itemMask;

    /// <summary>
    /// These read fields that are set only by ApplyConstraints, and a missing helper leaves a field
    /// null, so reading them before that throws; OnEvent_Fire reads the barrel transform on every
    /// shot.
    /// </summary>
    public Transform GunBarrelConstraintTransform => gunBarrelConstraint.transform;
    public Transform BulletEjectConstraintTransform => bulletEjectConstraint.transform;
    public Transform MagazineEjectConstraint => magazineEjectConstraint.transform;
    #endregion


    #region Callback Systems
    public CallbackSystem<ZS_IOnShotGun> GunShotCallbacks = new CallbackSystem<ZS_IOnShotGun>();
    public GlobalLocalCallbackSystem<ZS_IOnGunReloadStarted> GunReloadStartedCallbacks = new GlobalLocalCallbackSystem<ZS_IOnGunReloadStarted>();
    public GlobalLocalCallbackSystem<ZS_IOnGunReloadEnded> GunReloadEndedCallbacks = new GlobalLocalCallbackSystem<ZS_IOnGunReloadEnded>();
    #endregion

    #region Constraints
    /// <summary>
    /// Targets given to the matching constraints in ApplyConstraints; a null helper switches the
    /// matching constraint off.
    /// </summary>
    public Transform helperBarrelEnd;
    public Transform helperBulletEject;
    public Transform helperMagazineEject;

    private ZS_SetPositionAndRotationFromTarget gunBarrelConstraint;
    private ZS_SetPositionAndRotationFromTarget bulletEjectConstraint;
    private ZS_SetPositionAndRotationFromTarget magazineEjectConstraint;
    #endregion


    #region Fire rate values
    /// <summary>
    /// Range the fire rate modifier setter clamps to, e.g. a value of 5 becomes 2 and a value of 0
    /// becomes 0.001, so the fire speed never drops to zero.
    /// </summary>
    public const float kMinFireRateModifier = 0.001f;
    public const float kMaxFireRateModifier = 2f;
    #endregion


    #region Serialize Fields
    /// <summary>
    /// Indexed by upgrade level; UpgradeCost range-checks the index.
    /// </summary>
    [SerializeField] private DatabaseValuesFloat upgradeCosts;

    /// <summary>
    /// Both tables are indexed by level in WeaponTierMaterials.Mat, which does no range check of
    /// its own.
    /// </summary>
    [SerializeField] private DatabaseValuesBool applyColourTints;
    [SerializeField] private DatabaseValuesColour tierColourTints;

    [SerializeField] private DatabaseValueInt maxLevels;
    #endregion

    /// <summary>
    /// Multiplies the animator fire speed; 1 leaves the clip-derived rate unchanged.
    /// </summary>
    private float fireRateModifier = 1f;
    /// <summary>
    /// Time the trigger was last released; 0 means no return-to-idle countdown is running.
    /// </summary>
    private float aimedGunAt;
    private bool aimingGun;
    /// <summary>
    /// Set by the first shot and cleared only when the idle countdown expires; it gates both the
    /// idle timeout and the trigger-driven stop.
    /// </summary>
    private bool shotMade;

    private ZS_WeaponBase origPrefab;

    private bool isDefault;

    /// <summary>
    /// Cached per-player level; CurrentLevel uses it only when an owner is set.
    /// </summary>
    int currentLevel;

    #region Serialize Fields
    [SerializeField] private float upgradeWindowDistance;

    public UnityEventGCLess OnReloadCallback;

    [SerializeField]
    private WeaponTierMaterials[] tierMaterials;
    #endregion

    /// <summary>
    /// Seconds after trigger release, once a shot has been made, before Update drops the aim pose.
    /// </summary>
    private const float aimingToIdleTime = 5f;


    #region Custom Animation Tag Event Strings
    /// <summary>
    /// Every ZS_Behaviour_Base on this GameObject, filled in Awake; each one receives the event
    /// strings below and the equip/unequip calls.
    /// </summary>
    private ZS_Behaviour_Base[] listOfEvents;
    public const string kDryFireEvent = "DryFire";
    public const string kFireEvent = "Fire";

    // start of firing pattern 
    public const string kFireStartEvent = "Fire_FireStart";
    // whole shooting pattern finished
    public const string kFireEndEvent = "Fire_FireEnd";

    // reloading pattern starting
    public const string kReloadEvent = "Reload";
    public const string kReloadUnloadEvent = "Reload_Unload";
    public const string kReloadLoadEvent = "Reload_Load";

    // reloading pattern handleling cocking to fire
    public const string kReloadCockEvent = "Reload_Cock";

    // Unused
    private const string kEquipEvent = "Equip";
    public const string kEquipGrabEvent = "Equip_Grab";
    #endregion


    #region Animation Variables
    /// <summary>
    /// Static, so all weapons share these; they are passed by ref, so the animator calls may update
    /// them in place.
    /// </summary>
    private static AnimatorVariable kAnimatorAimGunName = "AimGun";
    private static AnimatorVariable kAnimatorFiring = "Firing";
    private static AnimatorVariable kReloadType_magazine = "ReloadTypeMagazine";
    private static AnimatorVariable kReloadType_bullet = "ReloadTypeBullet";
    private static AnimatorVariable kReloadMultiplier = "ReloadSpeedMultiplier";
    private static AnimatorVariable kReloadMultiplierStart = "StartReloadSpeedMultiplier";
    private static AnimatorVariable kReloadMultiplierEnd = "EndReloadSpeedMultiplier";
    #endregion


    #region Weapon Animation Speeds
    /// <summary>
    /// -1 means the clip length has not been read yet; a positive value makes
    /// UpdateFireAndReloadSpeedVariables skip reading.
    /// </summary>
    private float animationSpeedReload = -1f;
    private float animationSpeedReloadStart = -1f;
    private float animationSpeedReloadEnd = -1f;
    private float animationSpeedFiring = -1f;
    #endregion

    public float UnequipTime;
    public float EquipTime;


    #region Editor Preview Gallery
    [SerializeField] private float editor_Preview_CameraSize = 1f;
    [SerializeField] private Vector2Int editor_Preview_TextureQuality = new Vector2Int(512, 512);
    [SerializeField] private ZS_Vector3 editor_Preview_translation;
    [SerializeField] private ZS_Vector3 editor_Preview_rotation = new ZS_Vector3(0f, 0f, 0f);
    [SerializeField] private ZS_Vector3 editor_Preview_scale = Vector3.one;
    [SerializeField] private float editor_Preview_LightIntensity = 1f;
    #endregion


    #region Constructor
    /// <summary>
    /// Runs when the object is constructed, before Unity deserializes fields, and binds each
    /// component cache to this weapon.
    /// </summary>
    public ZS_WeaponBase()
    {
        recoilControl = new CachedComponent<ZS_WeaponRecoilControl>(this);
        ballistics = new CachedComponent<ZS_WeaponBalistics>(this);
        trigger = new CachedComponent<ZS_WeaponTrigger>(this);
        magazine = new CachedComponent<ZS_WeaponMagazine>(this);
    }
    #endregion

    #region Game Engine Methods

    #region Initialization

    /// <summary>
    /// With no owner the cached level resets to 0 and CurrentLevel asks the upgrade manager by
    /// prefab; with an owner the level is that player's level for OrigPrefab.
    /// </summary>
    protected override void OnOwnerSet(ZS_ConnectedPlayerObject owningPlayer)
    {
        base.OnOwnerSet(owningPlayer);
        if (owningPlayer == null)
        {
            currentLevel = 0;
            return;
        }
        currentLevel = ZS_UpgradeManager.Currentlevel(owningPlayer.PlayerIdentity, OrigPrefab);
    }

    /// <summary>
    /// Clip lengths are read once here; the fire controllers gathered here are the ones
    /// IsFiringAllowed checks.
    /// </summary>
    protected override void Awake()
    {
        base.Awake ();
        listOfEvents = GetComponents<ZS_Behaviour_Base>();
        UpdateFireAndReloadSpeedVariables();
        GetComponents<ZS_IWeaponFireController>(ref fireControllers);
    }
    #endregion


    #region Upgrade costs
    public int UpgradeCost()
    {
        return UpgradeCost(CurrentLevel);
    }

    /// <summary>
    /// An out-of-range level logs an error and returns int.MaxValue, a cost no balance can meet. A
    /// stored cost of 149.2 rounds up to 150.
    /// </summary>
    public int UpgradeCost(int level)
    {
        if (level < 0 || level >= upgradeCosts.Length)
        {
            Debug.LogError(string.Format("Asking for a invalid level {0}, current possible upgrades {1}, {2}", level, upgradeCosts.Length, this.GetFullName()), this);
            return int.MaxValue;
        }
        return Mathf.CeilToInt(upgradeCosts[level]);
    }
    #endregion



    /// <summary>
    /// Passes the owner, controller and selector to each of the four weapon components after the
    /// base item takes them.
    /// </summary>
    public override void AssignCharacterController(ZS_ConnectedPlayerObject player, ZS_CharacterControl controller, ZS_ItemSelector itemSelector, AnimatorEvents animatorEvents)
    {
        base.AssignCharacterController(player, controller, itemSelector, animatorEvents);

        RecoilControl.AssignedCharacterController(player, controller, itemSelector);
        Ballistics.AssignedCharacterController(player, controller, itemSelector);
        Trigger.AssignedCharacterController(player, controller, itemSelector);
        Magazine.AssignedCharacterController(player, controller, itemSelector);
    }

    /// <summary>
    /// If any one of the four lengths is already positive, the method returns without reading any
    /// of them.
    /// </summary>
    private void UpdateFireAndReloadSpeedVariables()
    {
        if (animationSpeedFiring > 0 || animationSpeedReload > 0 || animationSpeedReloadStart > 0 || animationSpeedReloadEnd > 0)
        {
            return;
        }

        var overrides = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<AnimationClip, AnimationClip>>();
        // GetOverrides fills the list with (original clip, override clip) pairs from the weapon's
        // override controller.
        overrideController.GetOverrides(overrides);

        RetrieveAnimatorOverrideValue(overrides, "Empty_weapon_fire", ref animationSpeedFiring);
        RetrieveAnimatorOverrideValue(overrides, "Empty_weapon_reload", ref animationSpeedReload);
        RetrieveAnimatorOverrideValue(overrides, "Empty_weapon_start_reload", ref animationSpeedReloadStart);
        RetrieveAnimatorOverrideValue(overrides, "Empty_weapon_end_reload", ref animationSpeedReloadEnd);
    }

    /// <summary>
    /// Matches on the original clip's name and takes the length of the first non-null override;
    /// with no match outVal keeps its value, e.g. -1.
    /// </summary>
    private static void RetrieveAnimatorOverrideValue(System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<AnimationClip, AnimationClip>> overrides, string id, ref float outVal)
    {
        foreach (var overrideVal in overrides)
        {
            if (overrideVal.Value != null && overrideVal.Key.name == id)
            {
                outVal = overrideVal.Value.length;
                return;
            }
        }
    }

    #region Events
    /// <summary>
    /// Level changes are not received while unregistered, so enabling re-reads the owner's level
    /// from the manager.
    /// </summary>
    protected void OnEnable()
    {
        GlobalCallbackSystem.RegisterCallback<ZS_IOnSlowMoChanged>(this);
        GlobalCallbackSystem.RegisterCallback<ZS_IOnWeaponLevelChanged>(this);

        var owner = OwningPlayer;
        if (owner == null)
        {
            return;
        }
        var prefab = OrigPrefab;
        if (prefab == null)
        {
            return;
        }
        currentLevel = ZS_UpgradeManager.Currentlevel(owner.PlayerIdentity, prefab);
    }

    protected void OnDisable()
    {
        GlobalCallbackSystem.UnregisterCallback<ZS_IOnSlowMoChanged>(this);
        GlobalCallbackSystem.UnregisterCallback<ZS_IOnWeaponLevelChanged>(this);
    }
    #endregion


    #region Per frame
    /// <summary>
    /// Example: release at 10.0 s after a shot, and the aim pose is dropped on the first frame at
    /// or after 15.0 s; pressing again sets aimedGunAt to 0 and cancels this.
    /// </summary>
    protected void Update()
    {
        if (aimedGunAt > 0.0f)
        {
            if (shotMade)
            {
                float idleAt = aimedGunAt + aimingToIdleTime;
                float currentTime = Time.time;
                if (currentTime >= idleAt )
                {
                    aimedGunAt = 0f;
                    SetAimGun(false);
                    shotMade = false;
                }
            }
        }

        // The array is indexed so each struct's Update changes the stored element; a copied
        // element would lose its fade state.
        var mats = tierMaterials.Length;
        if (mats > 0)
        {
            float currentTime = Time.time;
            for (int i = 0; i < mats; ++i)
            {
                tierMaterials[i].Update(currentTime);
            }
        }
    }
    #endregion

    #endregion

    /// <summary>
    /// Compares by ItemName, not by instance, so another instance of the same weapon in any of the
    /// three slots makes this one unavailable.
    /// </summary>
    public override bool IsAvailable(ZS_PlayerControl activePlayer)
    {
        ZS_ItemSelector itemSelector = activePlayer.ItemSelection;
        ZS_WeaponBase weapon, weapon2, weapon3;

        weapon = itemSelector.GetWeapon(ZS_ItemSelector.WeaponSlot.Slot_1);
        if (weapon != null && weapon.ItemName() == ItemName())
        {
            return false;
        }

        weapon2 = itemSelector.GetWeapon(ZS_ItemSelector.WeaponSlot.Slot_2);
        if (weapon2 != null && weapon2.ItemName() == ItemName())
        {
            return false;
        }

        weapon3 = itemSelector.GetWeapon(ZS_ItemSelector.WeaponSlot.Slot_3);
        if (weapon3 != null && weapon3.ItemName() == ItemName())
        {
            return false;
        }
        return true;
    }


    /// <summary>
    /// Marks that a shot was made, which arms the idle timeout and the trigger-driven stop, then
    /// broadcasts the fire event.
    /// </summary>
    private void OnEvent_FireInternal()
    {
        if (!shotMade)
        {
            shotMade = true;
        }

        if (listOfEvents != null)
        {
            for (int i = 0; i < listOfEvents.Length; i++)
            {
                listOfEvents[i].OnEvent(kFireEvent);
            }
        }
    }

    public void OnEvent_DryFire()
    {
        if (listOfEvents != null)
        {
            for (int i = 0; i < listOfEvents.Length; i++)
            {
                listOfEvents[i].OnEvent(kDryFireEvent);
            }
        }
    }
    public void OnEvent_Reload()
    {
        if (listOfEvents != null)
        {
            for (int i = 0; i < listOfEvents.Length; i++)
            {
                listOfEvents[i].OnEvent(kReloadEvent);
            }
        }
    }

    /// <summary>
    /// The state is prefixed before broadcasting, e.g. "Unload" becomes "Reload_Unload", which
    /// equals kReloadUnloadEvent.
    /// </summary>
    public void OnEventState_Reload(string state)
    {
        if (listOfEvents != null)
        {
            state = "Reload_" + state;
            for (int i = 0; i < listOfEvents.Length; i++)
            {
                listOfEvents[i].OnEvent(state);
            }
        }
    }

    public void OnEventState_Equip(string state)
    {
        if (listOfEvents != null)
        {
            state = "Equip_" + state;
            for (int i = 0; i < listOfEvents.Length; i++)
            {
                listOfEvents[i].OnEvent(state);
            }
        }
    }

    public void OnEventState_Fire(string state)
    {
        if (listOfEvents != null)
        {
            state = "Fire_" + state;
            for (int i = 0; i < listOfEvents.Length; i++)
            {
                listOfEvents[i].OnEvent(state);
            }
        }
    }

    #region Equip/Unequip
    /// <summary>
    /// The override controller is applied before the aim and fire bools are reset and before speeds
    /// are recomputed, so all of these act on this weapon's animations.
    /// </summary>
    public override void OnEquipped()
    {
        base.OnEquipped();
        aimedGunAt = 0f;

        ItemSelector.WeaponAnimator.OverrideController(OverrideController);
        SetAimGun(false);
        SetFire(false);
        ItemSelector.Trigger_Draw();

        // Speeds are recomputed here because ItemSelector is needed for them and exists once the
        // weapon is held.
        UpdateReloadSpeed();
        UpdateFireRate();
        UpdateTierMaterials();

        if (listOfEvents != null)
        {
            for (int i = 0; i < listOfEvents.Length; i++)
            {
                listOfEvents[i].OnEquipped();
            }
        }

        Ballistics.OnEquipped();
        RecoilControl.OnEquipped();
        Trigger.OnEquipped();
        Magazine.OnEquipped();
    }

    /// <summary>
    /// Cancels any idle countdown and the aim pose, then notifies the components before the
    /// behaviours, the reverse of the order used on equip.
    /// </summary>
    public override void OnUnequip()
    {
        base.OnUnequip();

        aimedGunAt = 0f;
        SetAimGun(false);

        Ballistics.OnUnequip();
        RecoilControl.OnUnequip();
        Trigger.OnUnequip();
        Magazine.OnUnequip();


        if (listOfEvents != null)
        {
            for (int i = 0; i < listOfEvents.Length; i++)
            {
                listOfEvents[i].OnUnequip();
            }
        }
    }
    #endregion

    #region Internal
    /// <summary>
    /// Passes berserk state and damage to ballistics when that component is present.
    /// </summary>
    public void EnableBerserkMode(bool enable, float damage)
    {
        var ballistics = Ballistics;
        if (ballistics != null)
        {
            ballistics.EnableBerserkMode(enable, damage);
        }
    }

    /// <summary>
    /// fireRate = fire clip length / shot delay * modifier, e.g. 0.5 s / 0.25 s = 2, times 1.5
    /// gives 3. Without a selector the call does nothing.
    /// </summary>
    private void UpdateFireRate()
    {
        ZS_ItemSelector itemSelector = ItemSelector;
        if (itemSelector == null)
        {
            return;
        }

        UpdateFireAndReloadSpeedVariables();

        ZS_AnimationWeaponReceiver animator = itemSelector.WeaponAnimator;
        float fireRate = animationSpeedFiring / Trigger.ShotDelay();
        fireRate *= fireRateModifier;
        animator.SetTargetFireSpeed(fireRate);
    }

    /// <summary>
    /// Reload multipliers are clip length / configured time, scaled by 1 / slow-motion time scale.
    /// Example: 1.2 s clip, 2.4 s reload gives 0.5; at a time scale of 0.5 the factor is 2, giving
    /// 1.0.
    /// </summary>
    private void UpdateReloadSpeed()
    {
        ZS_ItemSelector itemSelector = ItemSelector;
        if (itemSelector == null)
        {
            return;
        }
        UpdateFireAndReloadSpeedVariables();

        AnimatorEvents animator = itemSelector.AnimatorEvents;
        // The magazine flag is cleared first, and each branch then sets both type flags, so
        // exactly one of them ends up true.
        animator.SetBool(ref kReloadType_magazine, false);

        float slowMoTimeMultiplier = 1.0f;
        if (SingletonBase<ZS_SlowMoManager>.Instance != null)
        {
            slowMoTimeMultiplier = 1.0f / SingletonBase<ZS_SlowMoManager>.Instance.CurrentTimeScale;
        }

        switch (Magazine.ReloadType)
        {
            case EReloadType.MagazineReload:
                {
                    float reloadSpeed = animationSpeedReload / Magazine.ReloadTimes();
                    animator.SetFloat(ref kReloadMultiplier, reloadSpeed * slowMoTimeMultiplier);
                    animator.SetBool(ref kReloadType_magazine, true);
                    animator.SetBool(ref kReloadType_bullet, false);
                }
                break;
            case EReloadType.BulletReload:
                {
                    animator.SetFloat(ref kReloadMultiplier, animationSpeedReload / Magazine.ReloadTimes() * slowMoTimeMultiplier);
                    animator.SetFloat(ref kReloadMultiplierStart, animationSpeedReloadStart / Magazine.StartReloadTime * slowMoTimeMultiplier);
                    animator.SetFloat(ref kReloadMultiplierEnd, animationSpeedReloadEnd / Magazine.EndReloadTime * slowMoTimeMultiplier);
                    animator.SetBool(ref kReloadType_bullet, true);
                    animator.SetBool(ref kReloadType_magazine, false);
                }
                break;
            default:
                {
                    // Any reload type other than these two throws.
                    throw new System.NotImplementedException(Magazine.ReloadType.ToString());
                }
        }
    }
    #endregion

    #region IWeaponBase
    ZS_Vector3 targetLocation;
    /// <summary>
    /// Setting clamps to the constant range and pushes the new fire speed to the animator at once.
    /// </summary>
    float ZS_IWeaponBase.FireRateModifier
    {
        get
        {
            return this.fireRateModifier;
        }
        set
        {
            this.fireRateModifier = Mathf.Clamp(value, kMinFireRateModifier, kMaxFireRateModifier);
            UpdateFireRate();
        }
    }

    /// <summary>
    /// Falls back to this instance when no prefab was recorded, so an unspawned prefab reports
    /// itself.
    /// </summary>
    public ZS_WeaponBase OrigPrefab
    {
        get
        {
            if (origPrefab == null)
            {
                return this;
            }
            return origPrefab;
        }
        set
        {
            origPrefab = value;
            UpdateTierMaterials();
        }
    }
    public bool IsDefaultWeapon
    {
        get
        {
            return isDefault;
        }
        set
        {
            isDefault = value;
        }
    }

    #region Level Varibles
    public int MaxLevels => maxLevels.value;

    /// <summary>
    /// Unowned weapons ask the manager by prefab on every read; owned weapons return the cached
    /// level.
    /// </summary>
    public int CurrentLevel
    {
        get
        {
            if (OwningPlayer == null)
            {
                return ZS_UpgradeManager.Currentlevel(OrigPrefab);
            }
            else
            {
                return currentLevel;
            }
        }
    }
    int ZS_IWeaponBase.Level => CurrentLevel;
    public float UpgradeWindowDistance => upgradeWindowDistance;
    #endregion
    #region Firing Lock
    public bool IsFiringBlocked { get; set; } = false;
    
    /// <summary>
    /// With no owner, the matchmaking service's current player identity is used.
    /// </summary>
    PlayerIdentity ZS_IWeaponBase.OwnerIdenty {
        get {
            PlayerIdentity owner;
            if (OwningPlayer != null)
            {
                owner = OwningPlayer.PlayerIdentity;
            }
            else
            {
                owner = PlatformIntegrationBase.Matchmaking.CurrentPlayerIdentity;
            }
            return owner;
        }
    }
    #endregion



    /// <summary>
    /// Stored for the next shot; ballistics aims at it from the barrel position.
    /// </summary>
    public void SetTargetLocation(ZS_Vector3 target)
    {
        targetLocation = target;
    }

    /**
     * This function should be overriden in weapons for cases that are a bit different
     */
    public virtual void FirePrimary(ZS_WeaponTrigger.TriggerState triggerState)
    {
        // All four components see the new trigger state first. Pressed cancels the idle countdown,
        // aims and starts the firing animation; Released stamps the release time and may stop
        // firing. Any other state throws.
        SetTrigger(triggerState);
        switch (triggerState)
        {
            case ZS_WeaponTrigger.TriggerState.Pressed:
            {
                aimedGunAt = 0f;
                if (!aimingGun)
                {
                    SetAimGun(true);
                }

                SetFire(true);
            }
            break;
            case ZS_WeaponTrigger.TriggerState.Released:
            {
                Ballistics.FireReleased();
                aimedGunAt = Time.time;
                StoppingLogic();
            }
            break;
            default:
            {
                throw new System.NotImplementedException();
            }
        }
    }

    /// <summary>
    /// The base weapon has no secondary fire.
    /// </summary>
    public virtual void FireSecondary(ZS_WeaponTrigger.TriggerState triggerState)
    {
    }

    private void SetTrigger(ZS_WeaponTrigger.TriggerState triggerState)
    {
        RecoilControl.SetTrigger(triggerState);
        Ballistics.SetTrigger(triggerState);
        Trigger.SetTrigger(triggerState);
        Magazine.SetTrigger(triggerState);
    }

    private ZS_IWeaponFireController[] fireControllers;

    /// <summary>
    /// The block flag is checked first, then every fire controller may veto; with no controllers
    /// firing is allowed.
    /// </summary>
    private bool IsFiringAllowed()
    {
        if(IsFiringBlocked)
        {
            return false;
        }
        foreach (var firecontroller in fireControllers)
        {
            if (!firecontroller.IsFiringAllowed())
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Called from animator fire events. The gates run in this order: trigger stop (only once a
    /// shot was made), trigger readiness, magazine loaded, fire controllers. Every failed gate runs
    /// StoppingLogic, and the first three also send a dry-fire event when the magazine is empty.
    /// </summary>
    public void OnEvent_Fire()
    {
        if (!IsEquipped)
        {
            return;
        }

        ZS_WeaponTrigger trigger = Trigger;
        ZS_WeaponMagazine magazine = Magazine;
        if (trigger.ShouldStop())
        {
            if (shotMade)
            {
                if (Magazine.CurrentAmmo == 0)
                {
                    OnEvent_DryFire();
                }
                StoppingLogic();
                return;
            }
        }

        if (!trigger.CanFire())
        {
            if (Magazine.CurrentAmmo == 0)
            {
                OnEvent_DryFire();
            }
            StoppingLogic();
            return;
        }

        if (!magazine.Loaded())
        {
            if (Magazine.CurrentAmmo == 0)
            {
                OnEvent_DryFire();
            }
            StoppingLogic();
            return;
        }

        if (!IsFiringAllowed())
        {
            StoppingLogic();
            return;
        }

        Transform gunBarrel = GunBarrelConstraintTransform;
        // Trigger and magazine state advance before ballistics, so ammo is consumed even on copies
        // that do not spawn the shot.
        trigger.Trigger();
        magazine.Fired();

        ZS_WeaponBalistics ballistics = Ballistics;
        ballistics.PreFire();

        // Only the current player's copy calls ballistics Fire; other copies still update trigger
        // and magazine and broadcast the fire event.
        if (OwningPlayer.PlayerIdentity.IsCurrent)
        {
            ZS_CharacterControl charCtrl = CharacterControl;
            ZS_Vector3 firePosition = gunBarrel.position;
            ballistics.Fire(OwningPlayer, charCtrl.gameObject, charCtrl.GetFaction, firePosition, targetLocation, gunBarrel.forward);
        }

        OnEvent_FireInternal();
        StoppingLogic();
    }

    /// <summary>
    /// Priority: needing a reload stops firing and reloads; no ammo left on a non-infinite magazine
    /// stops firing; otherwise the trigger may stop firing only after a shot.
    /// </summary>
    private void StoppingLogic()
    {
        ZS_WeaponTrigger trigger = Trigger;
        ZS_WeaponMagazine magazine = Magazine;

        bool stopFiring = false;
        bool reloadWeapon = false;
        if(magazine.DoesNeedReloading())
        {
            reloadWeapon = true;
            stopFiring = true;
        }
        else if (magazine.StoredAmmo == 0 && magazine.CurrentAmmo == 0 && !Magazine.IsInfinite)
        {
            stopFiring = true;
        }
        else if (trigger.ShouldStop())
        {
            if (shotMade)
            {
                stopFiring = true;
            }
        }

        if (stopFiring)
        {
            SetFire(false);
            Ballistics.FireReleased();
        }

        if(reloadWeapon)
        {
            Reload();
        }
    }

    #region ForceReload()
    /// <summary>
    /// True for infinite magazines or when any stored ammo remains.
    /// </summary>
    public override bool CanReload()
    {
        return Magazine.IsInfinite ||
            Magazine.StoredAmmo > 0;
    }

    /// <summary>
    /// Does nothing while already reloading; unlike Reload, it neither invokes OnReloadCallback nor
    /// releases ballistics.
    /// </summary>
    public void ForceReload()
    {
        ZS_WeaponMagazine magazine = Magazine;
        if (magazine.IsReloading)
        {
            return;
        }

        if (magazine.CanReload())
        {
            magazine.ForceReload();
        }
    }
    /// <summary>
    /// OnReloadCallback fires before the checks, so listeners hear it even when a reload is running
    /// or cannot start; ballistics is released on every path past that check.
    /// </summary>
    public override void Reload()
    {
        base.Reload();
        OnReloadCallback.Invoke();
        ZS_WeaponMagazine magazine = Magazine;
        if (magazine.IsReloading)
        {
            return;
        }

        if (magazine.CanReload())
        {
            magazine.Reload();
        }

        Ballistics.FireReleased();
    }
    #endregion

    /// <summary>
    /// Keeps the flag, the animator bool and AimChangeCallback listeners in step.
    /// </summary>
    public void SetAimGun(bool aim)
    {
        aimingGun = aim;

        AnimatorEvents.SetBool(ref kAnimatorAimGunName, aim);

        AimChangeCallback.Invoke(aimingGun);
    }

    private void SetFire(bool firing)
    {
        AnimatorEvents.SetBool(ref kAnimatorFiring, firing);
    }


    /// <summary>
    /// Stat getters take an explicit level and pass it to the component that owns that stat.
    /// </summary>
    public float GetStat_Damage(int level)
    {
        return Ballistics.TotalDamage(level);
    }

    public int GetStat_MaxAmmo(int level)
    {
        return Magazine.MagazineSizes(level);
    }

    public float GetStat_ReloadSpeed(int level)
    {
        return Magazine.ReloadTimes(level);
    }

    public float GetStat_ShotsPerSecond(int level)
    {
        return Trigger.ShotsPerSecond(level);
    }

    public float GetStat_Range(int level)
    {
        return Ballistics.Range(level);
    }

    #region Constraints
    /// <summary>
    /// A null new constraint logs and leaves the stored one unchanged. With a helper, the stored
    /// field adopts the constraint, targets the helper and activates it. Without a helper, the
    /// field is cleared and the passed constraint is switched off.
    /// </summary>
    private static void UpdateConstraint(Transform helperTransform, ZS_SetPositionAndRotationFromTarget newConstraint,
                                    ref ZS_SetPositionAndRotationFromTarget oldConstraint)
    {
        if (newConstraint == null)
        {
            DebugWrapper.LogException("newConstraint can't be null, fix it", DebugWrapper.ErrorSeverity.High);
            return;
        }
        if (helperTransform != null)
        {
            oldConstraint = newConstraint;
            oldConstraint.Target = helperTransform;
            oldConstraint.constraintActive = true;
        }
        else
        {
            oldConstraint = null;
            newConstraint.constraintActive = false;
        }
    }

    public void ApplyConstraints(ZS_SetPositionAndRotationFromTarget gunBarrelConstraint, ZS_SetPositionAndRotationFromTarget bulletEjectConstraint,
        ZS_SetPositionAndRotationFromTarget magazineEjectConstraint)
    {
        UpdateConstraint(helperBarrelEnd, gunBarrelConstraint, ref this.gunBarrelConstraint);
        UpdateConstraint(helperBulletEject, bulletEjectConstraint, ref this.bulletEjectConstraint);
        UpdateConstraint(helperMagazineEject, magazineEjectConstraint, ref this.magazineEjectConstraint);
    }
    #endregion

    #region Slow motion change hooks
    /// <summary>
    /// gameSpeed is not used; UpdateReloadSpeed reads the time scale from the slow-motion manager
    /// itself.
    /// </summary>
    void ZS_IOnSlowMoChanged.OnSlowMoChanged(float gameSpeed)
    {
        UpdateReloadSpeed();
    }
    #endregion

    /// <summary>
    /// Ignores changes for other weapon prefabs and for other players when owned; an unowned weapon
    /// accepts any player's change. Speeds are recomputed only when a selector is present.
    /// </summary>
    void ZS_IOnWeaponLevelChanged.OnWeaponLevelChanged(PlayerIdentity playerIdentity, ZS_WeaponBase weapon, int previousLevel, int newLevel)
    {
        if (weapon != OrigPrefab)
        {
            return;
        }
        var owner = OwningPlayer;
        if (owner != null && owner.PlayerIdentity != playerIdentity)
        {
            return;
        }

        currentLevel = newLevel;
        if (ItemSelector != null)
        {
            UpdateReloadSpeed();
            UpdateFireRate();
        }

        UpdateTierMaterials();
    }
    #endregion

    #region Aim
    public UnityEvent_bool AimChangeCallback = new UnityEvent_bool();
    #endregion

    /// <summary>
    /// Every tier entry receives the current level; an empty array skips reading CurrentLevel.
    /// </summary>
    private void UpdateTierMaterials()
    {
        var mats = tierMaterials.Length;
        if (mats > 0)
        {
            int level = CurrentLevel;
            for (int i = 0; i < mats; ++i)
            {
                tierMaterials[i].SetLevel(level, this);
            }
        }
    }

    /// <summary>
    /// One set of renderers with its base material; the non-serialized fields hold the runtime
    /// cross-fade state.
    /// </summary>
    [System.Serializable]
    struct WeaponTierMaterials
    {
        public MeshRenderer[] meshRenderers;
        public BundledObject_Material tier1;
        [SerializeField]
        private DatabaseValueString colourName;

        [System.NonSerialized]
        public float startTime;
        [System.NonSerialized]
        public float endTime;
        [System.NonSerialized]
        public Material currentMaterial;
        [System.NonSerialized]
        public Material nextMaterial;

        private Material Mat(int level, ZS_WeaponBase weapon)
        {
            // Each call clones tier1's material, so every level change makes a new Material
            // instance per tier entry; the one it replaces is destroyed.
            var newTier = UnityEngine.Object.Instantiate(tier1.Object);
            // The tint from tierColourTints is written to the named colour property only when
            // applyColourTints enables it for this level and a property name is set.
            if (weapon.applyColourTints[level] && colourName != "")
            {
                newTier.SetColor(colourName, weapon.tierColourTints[level]);
            }

            return newTier;
        }

        /// <summary>
        /// The first call applies the material directly with no fade. A later call ends any pending
        /// fade at once by swapping in its target, then starts a 0.25 s fade to the new material.
        /// </summary>
        public void SetLevel(int level, ZS_WeaponBase weapon)
        {
            if (currentMaterial == null)
            {
                currentMaterial = Mat(level, weapon);
                SetMaterial(currentMaterial);
                return;
            }

            if (nextMaterial != null)
            {
                UnityEngine.Object.Destroy(currentMaterial);
                currentMaterial = nextMaterial;
                SetMaterial(currentMaterial);
            }

            nextMaterial = Mat(level, weapon);

            startTime = Time.time;
            endTime = startTime + 0.25f;
        }

        private void SetMaterial(Material m)
        {
            var count = meshRenderers.Length;
            for (int i = 0; i < count; ++i)
            {
                meshRenderers[i].material = m;
            }
        }

        /// <summary>
        /// Progress is (time - start) / (end - start), left unclamped, e.g. start 10, end 10.25 and
        /// time 10.1 give 0.4. At 1 or more the target is committed and the old material destroyed;
        /// below 1 each renderer's material is blended.
        /// </summary>
        public void Update(float time)
        {
            if (currentMaterial != null && nextMaterial != null)
            {
                var percentage = UnityUtilities.CalculatePercentage(time, startTime, endTime, clampValues: false);

                if (percentage >= 1f)
                {
                    SetMaterial(nextMaterial);
                    UnityEngine.Object.Destroy(currentMaterial);
                    currentMaterial = nextMaterial;
                    nextMaterial = null;
                }
                else
                {
                    for (int i = 0; i < meshRenderers.Length; i++)
                    {
                        meshRenderers[i].material.Lerp(currentMaterial, nextMaterial, percentage);
                    }
                }
            }
        }
    }
}
