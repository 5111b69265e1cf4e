/*
 * Checks the zombie manager's server side: which zombie types have models, spawning clones of
 * them, choosing spawn positions from spawn areas, paying cash and score for damage and kills, and
 * the spawn, state, removal and movement messages. Going online is simulated through the
 * matchmaking flags. Sent packets are read from the networking object's Sent list, and Loopback
 * feeds a packet back so a test can check what receiving it does.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Zero_SharedCSharpCode;
using Movement = ZS_ZombieManagerServer.MassZombieMovementMessage;

public class ZombieManagerTests
{
    private readonly ZS_ExampleScene scene = new ZS_ExampleScene();
    private ZS_ZombieManagerServer Manager => scene.Manager;
    private PlayerIdentity Me => scene.Connected.PlayerIdentity;
    private static PlatformIntegration_Networking Net => PlatformIntegrationBase.Networking;
    private static float Cash(PlayerIdentity player) => ZS_GameManagerClient.Instance.Cash(player);

    /// <summary>
    /// Marks the session as connected and sets whether this side hosts. The reward test shows that
    /// a connected non-host pays nothing.
    /// </summary>
    private static void GoOnline(bool host)
    {
        PlatformIntegrationBase.Matchmaking.IsConnected = true;
        PlatformIntegrationBase.Matchmaking.AreWeHost = host;
    }

    private ZS_Skill_IncreaseHelper Skill(string name) => (ZS_Skill_IncreaseHelper)ZS_ExampleScene.Field(Manager, name).GetValue(Manager);

    private static ZS_SpawnArea Area(float z, float width, float weight = 1f)
    {
        // Field names and values are given in pairs: an area width by 1 in size, 3 high, with the
        // given draw weight, placed at z along the axis.
        var area = ZS_ExampleScene.Add<ZS_SpawnArea>(new GameObject("Area"), "size", new Vector2(width, 1f), "height", 3f, "weightMultiplier", weight);
        area.transform.position = new Vector3(0f, 0f, z);
        return area;
    }

    private static Movement Read(byte[] packet)
    {
        var parser = new MessageStream(packet);
        var message = new Movement();
        // Both header fields are read into one throwaway int only to move the stream past them to
        // the movement body.
        int header = 0;
        parser.Serialize(ref header, "InstanceID");
        parser.Serialize(ref header, "type");
        message.Parse(parser);
        return message;
    }

    [Fact]
    public void ModelsAreGroupedByType()
    {
        // Only the spitter has a model; InvalidZombieType and ZombieSpecialSoupex have none.
        Assert.Equal(new[] { EZombieType.ZombieSpecialSpitter }, Manager.GetZombieTypesThatExist());
        Assert.Equal(new[] { EZombieType.InvalidZombieType, EZombieType.ZombieSpecialSoupex }, Manager.GetZombieTypesNotExist());
    }

    [Fact]
    public void SpawnFromTypeGivesANetworkedCloneOrNull()
    {
        ZS_ZombieController zombie = ZS_ZombieManagerServer.SpawnZombieFromType(EZombieType.ZombieSpecialSpitter);
        // The spawn is an active clone, not the model itself. It carries prefab id 1 and is
        // registered for network lookup under its instance id. A type without a model gives null.
        Assert.True(zombie.gameObject.activeSelf && zombie != scene.SpitterModel);
        Assert.Equal(1, zombie.CharacterController.PrefabId.id);
        Assert.Same(zombie.GetComponent<ZS_NetworkedMonoBehaviour>(), ZS_NetworkComponentContainer.GetNetworkedObject(zombie.CharacterController.InstanceID));
        Assert.Null(ZS_ZombieManagerServer.SpawnZombieFromType(EZombieType.ZombieSpecialSoupex));
    }

    [Fact]
    public void SpawnPositionIsInAnAreaOfThisFloor()
    {
        Assert.True(ZS_SpawnArea.sSpawnAreas[0].IsWithin(Manager.GetRandomPosition(1, 2f, 100f, 0.5f)));
    }

    [Fact]
    public void AreasAreFilteredByFloorWaveFitAndEnabled_AndOccupiedAreasServeWhenNoOtherDoes()
    {
        ZS_SpawnArea ahead = ZS_SpawnArea.sSpawnAreas[0], upstairs = ZS_SpawnArea.sSpawnAreas[1];
        // With the player standing in the area ahead, that area is still chosen because no other
        // area qualifies.
        scene.Player.transform.position = ahead.transform.position;
        Assert.True(ahead.IsWithin(Manager.GetRandomPosition(1, 2f, 0f, 0.5f)));
        // ZS_Vector3.zero means no area qualified. A last argument of 1, a second argument of 4,
        // or disabling the area each rule out the only candidate.
        Assert.Equal(ZS_Vector3.zero, Manager.GetRandomPosition(1, 2f, 0f, 1f));
        Assert.Equal(ZS_Vector3.zero, Manager.GetRandomPosition(1, 4f, 0f, 0.5f));
        ahead.Enabled = false;
        Assert.Equal(ZS_Vector3.zero, Manager.GetRandomPosition(1, 2f, 0f, 0.5f));
        // Upstairs serves only from wave 2 and only once the level's floor index is 1, so wave 1
        // still finds nothing.
        ZS_ExampleScene.Field(upstairs, "firstWave").SetValue(upstairs, 2);
        ZS_ExampleScene.Field(ZS_GameManagerClient.Instance, "levelFloorIndex").SetValue(ZS_GameManagerClient.Instance, 1);
        Assert.Equal(ZS_Vector3.zero, Manager.GetRandomPosition(1, 2f, 0f, 0.5f));
        Assert.True(upstairs.IsWithin(Manager.GetRandomPosition(2, 2f, 0f, 0.5f)));
    }

    [Fact]
    public void NearestAreasAreKeptUpToTheLimitAndTheDrawFollowsTheWeights()
    {
        ZS_SpawnArea near = Area(10f, 40f), middle = Area(20f, 30f), far = Area(30f, 50f), weightless = Area(5f, 50f, 0f);
        var areas = new System.Collections.Generic.List<ZS_SpawnArea> { far, middle, near };
        // Fifty draws make it unlikely that a wrong pick slips through by chance. The far area
        // never wins here, and an area of weight 0 is never drawn even when listed first.
        for (int i = 0; i < 50; i++)
        {
            Vector3 kept = ZS_ZombieManagerServer.GetRandomPositon(areas, 3, 60f);
            Assert.True(near.IsWithin(kept) || middle.IsWithin(kept));
            Assert.False(weightless.IsWithin(ZS_ZombieManagerServer.GetRandomPositon(new() { weightless, far }, 2, 0f)));
        }
        Assert.Equal(ZS_Vector3.zero, ZS_ZombieManagerServer.GetRandomPositon(new(), 0, 60f));
        // The pool's list is borrowed and returned, then a draw runs. Getting the same list back
        // shows that the draw returned the list it borrowed.
        var pooled = new Zero_SharedCSSharpCode.CachedValue_Lists<ZS_SpawnArea>();
        pooled.OnEnter(0);
        var list = pooled.List;
        pooled.OnExit();
        ZS_ZombieManagerServer.GetRandomPositon(areas, 3, 60f);
        pooled.OnEnter(0);
        Assert.Same(list, pooled.List);
    }

    [Fact]
    public void SpawnedZombieGetsItsHealthAndIsSentToThePlayers()
    {
        GoOnline(true);
        ZS_ZombieController zombie = ZS_ZombieManagerServer.SpawnZombieFromType(EZombieType.ZombieSpecialSpitter);
        zombie.transform.position = new Vector3(1f, 0f, 10f);
        // These spawn arguments must give 150 health, both maximum and current.
        Manager.OnZombieSpawned(zombie, 50, 2, 1f, 1.5f);
        Assert.Equal((150f, 150f), (zombie.Health.MaxHealth, zombie.Health.CurrentHealth));
        Assert.Contains(zombie, ZS_ZombieManagerClient.Instance.Zombies);
        // Exactly one reliable spawn message goes to all players. Receiving it builds a separate
        // copy at the same position with the same health.
        var packet = Assert.Single(Net.Sent);
        Assert.Equal((EInstancedGameMessages.SpawnZombieMessage, PlatformIntegration_Networking.ESendTo.AllPlayers, EMessageReliability.Reliable), (packet.Type, packet.SendTo, packet.Reliability));
        Net.Loopback(packet);
        var copy = ZS_NetworkComponentContainer.GetNetworkedObject(zombie.CharacterController.InstanceID).GetComponent<ZS_ZombieController>();
        Assert.NotSame(zombie, copy);
        Assert.Equal((new Vector3(1f, 0f, 10f), 150f), (copy.transform.position, copy.Health.CurrentHealth));
    }

    [Fact]
    public void AHitPaysCashAndScoreForTheHealthItTook()
    {
        scene.SpawnZombie();
        scene.Weapon.OnEquipped();
        scene.Weapon.FirePrimary(ZS_WeaponTrigger.TriggerState.Pressed);
        scene.Frames(1);
        // One level-0 hit of 25 pays 5 cash and 25 score.
        Assert.Equal((5f, 25f), (Cash(Me), ZS_GameManagerClient.Instance.Score(Me)));
    }

    [Fact]
    public void RewardsScaleWithSkillAndDifficultyAndArePaidOnlyByTheHost()
    {
        Skill("skillIncreaseCashFromZombies").SetSkillValue(Me, 0.5f);
        ZS_LevelInformationObject.Instance.GetDifficulty().CashMultiplier = 2f;
        ZS_ZombieController zombie = scene.SpawnZombie();
        zombie.Health.TakeDamage(scene.Connected, 25f, EDamageType.Bullet, default);
        // The base of 5 for 25 health, times 1.5 for the skill and 2 for difficulty, pays 15.
        Assert.Equal(15f, Cash(Me));
        zombie.Health.TakeDamage(scene.Connected, 80f, EDamageType.Bullet, new OnHealthChangeInfo { distribute = true });
        // Only 75 health is left, so 80 damage takes 75 and pays 75 / 25 × 5 × 1.5 × 2 = 45,
        // bringing the total to 60.
        Assert.Equal(60f, Cash(Me));
        GoOnline(false);
        scene.SpawnZombie().Health.TakeDamage(scene.Connected, 25f, EDamageType.Bullet, default);
        // Connected but not hosting, the hit pays nothing.
        Assert.Equal(60f, Cash(Me));
    }

    [Fact]
    public void DeathDropsTheRecordSendsTheRemovalPaysTheKillBonusAndCounts()
    {
        Skill("skillRewardForZombieKills").SetSkillValue(Me, 0.5f);
        int kills = ZS_GlobalStatsManager.GetStat(ZS_GlobalStatsManager.EStat.EnemyKills), spitters = ZS_GlobalStatsManager.GetStat(ZS_GlobalStatsManager.EStat.SpitterKills);
        GoOnline(true);
        ZS_ZombieController zombie = scene.SpawnZombie();
        zombie.Health.TakeDamage(scene.Connected, 100f, EDamageType.Bullet, default);
        // Kill counts are compared with values read at the start, not with zero. 100 health at 5
        // per 25 pays 20, and the kill bonus with the 0.5 skill adds the other 10.
        Assert.Equal(30f, Cash(Me));
        Assert.Equal((kills + 1, spitters + 1), (ZS_GlobalStatsManager.GetStat(ZS_GlobalStatsManager.EStat.EnemyKills), ZS_GlobalStatsManager.GetStat(ZS_GlobalStatsManager.EStat.SpitterKills)));
        var removal = Net.Sent.Last();
        Assert.Equal(EInstancedGameMessages.RemoveZombieMessage, removal.Type);
        Manager.SyncGivenPlayer(new PlayerIdentity(9));
        // A dead zombie is no longer tracked, so syncing a new player sends nothing after the
        // removal.
        Assert.Same(removal, Net.Sent.Last());
        Net.Loopback(removal);
        Assert.False(zombie.gameObject.activeSelf);
    }

    [Fact]
    public void ALatePlayerIsSentEveryTrackedZombieAndItsHealth()
    {
        ZS_ZombieController zombie = scene.SpawnZombie();
        scene.SpawnZombie();
        zombie.Health.TakeDamage(null, 40f, EDamageType.Bullet, default);
        GoOnline(true);
        Manager.SyncGivenPlayer(new PlayerIdentity(9));
        // Each tracked zombie gives a spawn message followed by a state message, all addressed to
        // the new player.
        Assert.Equal(new[] { EInstancedGameMessages.SpawnZombieMessage, EInstancedGameMessages.ZombieStateMessage, EInstancedGameMessages.SpawnZombieMessage, EInstancedGameMessages.ZombieStateMessage }, Net.Sent.Select(p => p.Type));
        Assert.All(Net.Sent, p => Assert.Equal(new PlayerIdentity(9), p.Player));
        zombie.Health.CurrentHealth = 100f;
        Net.Loopback(Net.Sent[1]);
        // Receiving the first state message restores the 60 left after the 40 damage, overwriting
        // the 100 set just before.
        Assert.Equal(60f, zombie.Health.CurrentHealth);
    }

    [Fact]
    public void MovementGoesOutInBatchesOfTenWithoutTheDeadAndMovesZombies()
    {
        GoOnline(true);
        var zombies = Enumerable.Range(0, 12).Select(i => scene.SpawnZombie()).ToArray();
        zombies[0].Health.TakeDamage(null, 100f, EDamageType.Bullet, default);
        Net.Sent.Clear();
        scene.Frames(1);
        // Twelve zombies split into batches of ten and two. The dead one drops out of the first
        // batch, leaving 9.
        Assert.Equal(new[] { 9, 2 }, Net.Sent.Select(p => Read(p.Data).subMessages.Count));
        Assert.All(Net.Sent, p => Assert.Equal(EMessageReliability.UnreliableOrdered, p.Reliability));
        Vector3 sent = zombies[1].transform.position;
        zombies[1].transform.position = Vector3.zero;
        Net.Loopback(Net.Sent[0]);
        // Positions are quantised, so the received z matches the sent one only to one decimal
        // place.
        Assert.Equal(sent.z, zombies[1].transform.position.z, 1);
    }

    [Fact]
    public void MovementMessageRoundTripsQuantisedAndKeepsItsCountLimits()
    {
        var message = new Movement();
        message.Add(new ZS_InstanceID { id = 5 }, new ZS_Vector2(3.3f, -7.25f), -90f, new ZS_Vector2(2f, -0.5f));
        var writer = new MessageStream();
        message.Parse(writer);
        var read = new Movement();
        read.Parse(new MessageStream(writer.ToArray()));
        Movement.SubMessage entry = Assert.Single(read.subMessages);
        Assert.Equal(5, entry.InstanceID.id);
        Assert.Equal((3.3f, -7.25f), (entry.Position.x, entry.Position.y), (a, b) => System.Math.Abs(a.Item1 - b.Item1) < 0.01f && System.Math.Abs(a.Item2 - b.Item2) < 0.01f);
        // -90 degrees comes back as 270 within 1.5 degrees. The animation x of 2 comes back as 1,
        // while -0.5 survives.
        Assert.Equal(270f, entry.Rotation, 1.5f);
        Assert.Equal((1f, -0.5f), (entry.AnimationVector.x, entry.AnimationVector.y), (a, b) => System.Math.Abs(a.Item1 - b.Item1) < 0.01f && System.Math.Abs(a.Item2 - b.Item2) < 0.01f);

        for (int i = 0; i < 300; i++)
        {
            message.Add(default, default, 0f, default);
        }
        writer = new MessageStream();
        message.Parse(writer);
        read.Parse(new MessageStream(writer.ToArray()));
        // 301 entries are written but only 255 are read back. A stream that begins with the int
        // 256 parses to an empty list.
        Assert.Equal(255, read.subMessages.Count);
        read.Parse(new MessageStream(System.BitConverter.GetBytes(256)));
        Assert.Empty(read.subMessages);
    }
}
