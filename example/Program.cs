// The start: a level built as a scene would, played as a player and the wave system would, printing what
// the gun and the zombie manager did.
using System;
using UnityEngine;

public class ZS_ExamplePrinter : ZS_IOnShotGun, ZS_IOnGunReloadStarted, ZS_IOnGunReloadEnded, ZS_IOnPlayerDoDamageToZombie
{
    public void OnPlayerDoDamageToZombie(ZS_ConnectedPlayerObject player, ZS_ZombieController zombie, ZS_Health targetHealth, float damage, float healthFrom, float healthTo, EDamageType damageType, OnHealthChangeInfo info) => Console.WriteLine($"  {Time.time:F2}s hit: {damage} damage, zombie health {healthFrom} -> {healthTo}");
    public void OnShotGun(ZS_WeaponBase weapon) => Console.WriteLine($"  {Time.time:F2}s shot: ammo {weapon.Magazine.CurrentAmmo}/{weapon.Magazine.StoredAmmo}");
    public void OnGunReloadStarted(ZS_WeaponBase weapon) => Console.WriteLine($"  {Time.time:F2}s reload started ({weapon.Magazine.ReloadTimes()} s)");
    public void OnGunReloadEnded(ZS_WeaponBase weapon) => Console.WriteLine($"  {Time.time:F2}s reload ended: ammo {weapon.Magazine.CurrentAmmo}/{weapon.Magazine.StoredAmmo}");
}

public static class Program
{
    public static void Main()
    {
        var scene = new ZS_ExampleScene();
        ZS_WeaponBase weapon = scene.Weapon;
        PlayerIdentity me = scene.Connected.PlayerIdentity;
        var printer = new ZS_ExamplePrinter();
        weapon.GunShotCallbacks.Register(printer);
        weapon.GunReloadStartedCallbacks.Register(printer);
        weapon.GunReloadEndedCallbacks.Register(printer);
        GlobalCallbackSystem.RegisterCallback<ZS_IOnPlayerDoDamageToZombie>(printer);
        ((ZS_Skill_IncreaseHelper)ZS_ExampleScene.Field(scene.Manager, "skillRewardForZombieKills").GetValue(scene.Manager)).SetSkillValue(me, 0.5f);

        Console.WriteLine($"{weapon.name} spawned from {weapon.OrigPrefab.name}, level {weapon.CurrentLevel}, next upgrade {weapon.UpgradeCost()}");
        weapon.OnEquipped();
        scene.Frames(1);
        Console.WriteLine($"equipped: fire speed x{scene.Animator.GetFloat("FireSpeed")}, reload speed x{scene.Animator.GetFloat("ReloadSpeedMultiplier")}");
        Console.WriteLine($"zombie types with models: {string.Join(", ", scene.Manager.GetZombieTypesThatExist())}");

        ZS_ZombieController zombie = scene.SpawnZombie();
        Console.WriteLine($"{zombie.ZombieType} spawned at {zombie.transform.position} with {zombie.Health.CurrentHealth} health");
        weapon.FirePrimary(ZS_WeaponTrigger.TriggerState.Pressed);
        while (!zombie.Health.IsDead)
        {
            scene.Frames(1);
        }
        weapon.FirePrimary(ZS_WeaponTrigger.TriggerState.Released);
        var game = ZS_GameManagerClient.Instance;
        Console.WriteLine($"zombie dead: cash {game.Cash(me)}, score {game.Score(me)}, kills {ZS_GlobalStatsManager.GetStat(ZS_GlobalStatsManager.EStat.EnemyKills)}");

        weapon.FirePrimary(ZS_WeaponTrigger.TriggerState.Pressed);
        scene.Frames(30);
        weapon.FirePrimary(ZS_WeaponTrigger.TriggerState.Released);

        ZS_UpgradeManager.SetLevel(me, scene.Prefab, 1);
        scene.Frames(2);
        Console.WriteLine($"level {weapon.CurrentLevel}: damage {weapon.GetStat_Damage(1)}, fire speed x{scene.Animator.GetFloat("FireSpeed")}, tint blending {scene.Body.material.GetColor("_Color")}");
        scene.Frames(5);
        Console.WriteLine($"tint after the blend {scene.Body.material.GetColor("_Color")}");

        PlatformIntegrationBase.Matchmaking.IsConnected = true;
        PlatformIntegrationBase.Matchmaking.AreWeHost = true;
        zombie = scene.SpawnZombie();
        scene.Frames(1);
        foreach (var packet in PlatformIntegrationBase.Networking.Sent)
        {
            Console.WriteLine($"online: sent {packet.Type} to {packet.SendTo}, {packet.Reliability}, {packet.Data.Length} bytes");
        }
        Console.WriteLine($"zombie {zombie.CharacterController.InstanceID.id} at {zombie.transform.position}, moved to the origin on this machine");
        zombie.transform.position = Vector3.zero;
        PlatformIntegrationBase.Networking.Loopback(PlatformIntegrationBase.Networking.Sent[^1]);
        Console.WriteLine($"movement looped back: zombie moved to {zombie.transform.position}");
    }
}
