/*
 * Runs zombie bookkeeping and networking for the host or an offline game. OnAwake groups every
 * known zombie model by ZombieType, then registers CurrentUpdate on the network tick and OnMessage
 * for batched movement. Spawns are recorded in zombies so SyncGivenPlayer can replay them to one
 * player, and OnZombieDied removes them again. Spawn positions come from GetRandomPosition, which
 * filters spawn areas before GetRandomPositon makes a weighted pick. Damage and kill rewards run
 * only when ShouldExecute holds; movement batches are sent only when
 * Matchmaking.ShouldSendMessages is true.
 */
using System.Collections.Generic;
using UnityEngine;
using Zero_SharedCSSharpCode;
using Zero_SharedCSharpCode;

public class ZS_ZombieManagerServer : Singleton<ZS_ZombieManagerServer>, ZS_IOnPlayerDoDamageToZombie, GlobalCallbackSystem.GlobalCallbackInterface, GlobalCallbackSystem.LocalCallbackInterface, GlobalCallbackSystem.CallbackInterface, ZS_IOnZombieDied
{
	private ZS_NetworkedMonoBehaviour NetworkedComponent
	{
		get
		{
			return networkedComponent.GetComponent;
		}
	}

	private ZS_ZombieManagerClient Client
	{
		get
		{
			return client.GetComponent;
		}
	}

	private static bool IsConnected
	{
		get
		{
			return PlatformIntegrationBase.Matchmaking.IsConnected;
		}
	}

	private static bool IsHost
	{
		get
		{
			return PlatformIntegrationBase.Matchmaking.AreWeHost;
		}
	}

	/// <summary>
	/// True when offline or hosting. A connected non-host client gets false, so it skips damage
	/// rewards, spawn tracking and kill rewards.
	/// </summary>
	private static bool ShouldExecute
	{
		get
		{
			return !IsConnected || IsHost;
		}
	}

	public ZS_ZombieManagerServer()
	{
		this.networkedComponent = new CachedComponent<ZS_NetworkedMonoBehaviour>(this, ESourceOfCachedComponent.Self, true, true, false, false);
		this.client = new CachedComponent<ZS_ZombieManagerClient>(this, ESourceOfCachedComponent.Self, true, true, false, false);
	}

	/// <summary>
	/// Builds zombiePrefabs, a map from each ZombieType to every model of that type. Zombies with
	/// InvalidZombieType are logged and left out, and types with no model are only logged.
	/// </summary>
	protected override void OnAwake()
	{
		base.OnAwake();
		ZS_ZombieController[] allZombies = ZS_GlobalList.GetAllZombies();
		// Capacity only grows here. The list can then hold every current spawn area without
		// resizing inside GetRandomPosition.
		this.tempSpawnAreaCollection.Capacity = Mathf.Max(this.tempSpawnAreaCollection.Capacity, ZS_SpawnArea.sSpawnAreas.Count);
		foreach (ZS_ZombieController zs_ZombieController in allZombies)
		{
			EZombieType zombieType = zs_ZombieController.ZombieType;
			if (zombieType == EZombieType.InvalidZombieType)
			{
				Debug.LogError(string.Format("Zombie of {0} has an invalid type", zs_ZombieController));
			}
			else
			{
				List<ZS_ZombieController> list;
				if (!this.zombiePrefabs.TryGetValue(zombieType, out list))
				{
					list = new List<ZS_ZombieController>();
					this.zombiePrefabs[zombieType] = list;
				}
				list.Add(zs_ZombieController);
			}
		}
		foreach (EZombieType key in EnumHelper<EZombieType>.GetValues())
		{
			if (key != EZombieType.InvalidZombieType && !this.zombiePrefabs.ContainsKey(key))
			{
				Debug.Log(string.Format("Zombie type of {0} has no actual zombie models", key));
			}
		}
		// Both registrations happen once, in Awake, unlike the global callbacks, which follow
		// enable and disable.
		this.NetworkedComponent.NetworkTickCurrentUpdateRegister(this.CurrentUpdate);
		this.NetworkedComponent.Register<MassZombieMovementMessage>(EInstancedGameMessages.MassZombieMovementMessage, this.OnMessage);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		GlobalCallbackSystem.RegisterCallback<ZS_IOnPlayerDoDamageToZombie>(this);
		GlobalCallbackSystem.RegisterCallback<ZS_IOnZombieDied>(this);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		GlobalCallbackSystem.UnregisterCallback<ZS_IOnPlayerDoDamageToZombie>(this);
		GlobalCallbackSystem.UnregisterCallback<ZS_IOnZombieDied>(this);
	}

	/// <summary>
	/// Stores the spawn parameters before anything else, so SyncGivenPlayer can later send the same
	/// values to a player who joins. The local client manager is told first, the spawn message goes
	/// to all players, and OnZombieSpawnedPost runs last.
	/// </summary>
	public void OnZombieSpawned(ZS_ZombieController zombie, int baseHealth, int playerCount, float damageModifier, float healthModifier)
	{
		this.zombies.Add(new ZombieSpawn
		{
			zombie = zombie,
			baseHealth = baseHealth,
			playerCount = playerCount,
			damageModifier = damageModifier,
			healthModifier = healthModifier
		});
		SingletonBase<ZS_ZombieManagerClient>.Instance.OnZombieSpawned(zombie, baseHealth, playerCount, damageModifier, healthModifier);
		if (PlatformIntegrationBase.Matchmaking.ShouldSendMessages)
		{
			ZS_ZombieManagerClient.SpawnZombieMessage instance = ObjectPoolingSystem.GetInstance<ZS_ZombieManagerClient.SpawnZombieMessage>();
			instance.Set(zombie.transform.position, zombie.CharacterController.PrefabId, zombie.CharacterController.InstanceID, baseHealth, playerCount, damageModifier, healthModifier);
			this.Client.NetworkBehaviour.SendNetworkMessage(PlatformIntegration_Networking.ESendTo.AllPlayers, instance, true, EMessageReliability.Reliable);
		}
		SingletonBase<ZS_ZombieManagerClient>.Instance.OnZombieSpawnedPost(zombie, baseHealth, playerCount, damageModifier, healthModifier);
	}

	/// <summary>
	/// Starts from every enum value and removes each one that has models. The result always
	/// contains InvalidZombieType, because OnAwake never adds it as a key.
	/// </summary>
	public EZombieType[] GetZombieTypesNotExist()
	{
		EZombieType[] values = EnumHelper<EZombieType>.GetValues();
		List<EZombieType> list = new List<EZombieType>(values);
		for (int i = 0; i < list.Count; i++)
		{
			EZombieType ezombieType = list[i];
			if (this.zombiePrefabs.ContainsKey(ezombieType))
			{
				list.Remove(ezombieType);
				// Steps back so the element that shifted into slot i is checked next. With [A, B,
				// C] where A exists, A is removed, i goes from 0 to -1 and back to 0, and B is
				// checked.
				i--;
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// Returns the keys of zombiePrefabs, which are the types that have at least one model.
	/// </summary>
	public EZombieType[] GetZombieTypesThatExist()
	{
		List<EZombieType> list = new List<EZombieType>();
		foreach (KeyValuePair<EZombieType, List<ZS_ZombieController>> keyValuePair in this.zombiePrefabs)
		{
			if (!list.Contains(keyValuePair.Key))
			{
				list.Add(keyValuePair.Key);
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// Picks one random model of the type and spawns it through the pool. The spawned zombie gets a
	/// host-owned network identity only if the model has a valid multiplayer prefab ID. An unknown
	/// type is logged and returns null.
	/// </summary>
	public static ZS_ZombieController SpawnZombieFromType(EZombieType type)
	{
		List<ZS_ZombieController> list;
		if (SingletonBase<ZS_ZombieManagerServer>.Instance.zombiePrefabs.TryGetValue(type, out list))
		{
			ZS_ZombieController random = RandWrapper.Random(list);
			ZS_ZombieController zs_ZombieController = ZS_GlobalPoolingSystem.SpawnPrefab(random, null, true);
			NetworkedPrefabID prefabID = ZS_MultiplayerPrefabContainer.GetPrefabID(random);
			if (prefabID.IsValid())
			{
				zs_ZombieController.CharacterController.Setup(prefabID, ZS_InstanceID.GetHostID(), PlayerIdentity.kInvalidPlayerIdentity);
			}
			return zs_ZombieController;
		}
		Debug.LogError(string.Format("Couldn't find a zombie that matches the given type of '{0}'", type));
		return null;
	}

	/// <summary>
	/// Keeps the spawn areas on the current floor that allow this wave, are enabled and fit the
	/// given size and height. With checkForWithin set, areas that contain any player are also
	/// dropped.
	/// </summary>
	public ZS_Vector3 GetRandomPosition(int wave, float height, float maxSpawningArea, float size = 1f, bool checkForWithin = true)
	{
		int count = ZS_SpawnArea.sSpawnAreas.Count;
		int levelFloorIndex = SingletonBase<ZS_GameManagerClient>.Instance.LevelFloorIndex;
		this.tempSpawnAreaCollection.Clear();
		for (int i = 0; i < count; i++)
		{
			ZS_SpawnArea zs_SpawnArea = ZS_SpawnArea.sSpawnAreas[i];
			if (zs_SpawnArea.FloorIndex == levelFloorIndex && zs_SpawnArea.CanSpawn(wave) && zs_SpawnArea.Enabled && zs_SpawnArea.CanFit(size, height))
			{
				bool playerInside = false;
				if (checkForWithin)
				{
					foreach (ZS_PlayerControl zs_PlayerControl in SingletonBase<ZS_PlayerManagerClient>.Instance.Player)
					{
						Vector3 position = zs_PlayerControl.transform.position;
						if (zs_SpawnArea.IsWithin(position))
						{
							playerInside = true;
							break;
						}
					}
					if (playerInside)
					{
						continue;
					}
				}
				this.tempSpawnAreaCollection.Add(zs_SpawnArea);
			}
		}
		// If every area was rejected, the search runs once more with checkForWithin false, so
		// areas with players inside are accepted. The second call cannot recurse again.
		if (checkForWithin && this.tempSpawnAreaCollection.Count == 0)
		{
			return this.GetRandomPosition(wave, height, maxSpawningArea, size, false);
		}
		return GetRandomPositon(this.tempSpawnAreaCollection, this.tempSpawnAreaCollection.Count, maxSpawningArea);
	}

	/// <summary>
	/// When maxSpawningArea is positive, the areas are ranked by their squared distance to the
	/// closest living player. Areas are kept from the front of that order until their total size
	/// passes the limit. Then one area is chosen at random, weighted by Area times
	/// WeightMultiplier.
	/// </summary>
	public static ZS_Vector3 GetRandomPositon(List<ZS_SpawnArea> areas, int areasCount, float maxSpawningArea)
	{
		CachedValue_Lists<ZS_SpawnArea> nearestAreas = default(CachedValue_Lists<ZS_SpawnArea>);
		bool trimmed = false;
		if (maxSpawningArea > 0f)
		{
			// Every entry starts at float.MaxValue and keeps it when there is no living player. In
			// that case all entries tie for the sort.
			CachedValue_Lists<KeyValuePair<ZS_SpawnArea, float>> areaDistances = default(CachedValue_Lists<KeyValuePair<ZS_SpawnArea, float>>);
			areaDistances.OnEnter(areasCount);
			for (int i = 0; i < areasCount; i++)
			{
				areaDistances.Add(new KeyValuePair<ZS_SpawnArea, float>(areas[i], float.MaxValue));
			}
			foreach (ZS_PlayerControl zs_PlayerControl in SingletonBase<ZS_PlayerManagerClient>.Instance.Player)
			{
				if (zs_PlayerControl != null)
				{
					ZS_Health health = zs_PlayerControl.Health;
					if (health != null && !health.IsDead)
					{
						Vector3 position = zs_PlayerControl.transform.position;
						for (int j = 0; j < areasCount; j++)
						{
							// Squared distance is enough for comparison and avoids a square root.
							float sqrMagnitude = (areas[j].transform.position - position).sqrMagnitude;
							KeyValuePair<ZS_SpawnArea, float> nearest = areaDistances[j];
							if (nearest.Value > sqrMagnitude)
							{
								areaDistances[j] = new KeyValuePair<ZS_SpawnArea, float>(nearest.Key, sqrMagnitude);
							}
						}
					}
				}
			}
			QuickSort.Sort(areaDistances.List, 0, areasCount - 1, QuickSortGetter.s);
			// trimmed records that nearestAreas was entered, so every return path below must call
			// OnExit on it.
			nearestAreas.OnEnter(0);
			trimmed = true;
			float totalArea = 0f;
			int keptCount;
			// If the limit is never passed, the loop ends with keptCount equal to areasCount and
			// every area is kept.
			for (keptCount = 0; keptCount < areasCount; keptCount++)
			{
				float area = areaDistances[keptCount].Key.Area;
				float newTotal = totalArea + area;
				if (newTotal > maxSpawningArea)
				{
					// The area whose size first pushes the running total past maxSpawningArea is
					// still kept, because keptCount is bumped before leaving. With areas of 40, 30
					// and 50 and a limit of 60, the first two are kept (70 > 60); the third is
					// dropped.
					keptCount++;
					break;
				}
				totalArea = newTotal;
			}
			for (int i = 0; i < keptCount; i++)
			{
				nearestAreas.Add(areaDistances[i].Key);
			}
			// areaDistances is released once its keys have been copied into nearestAreas.
			areaDistances.OnExit();
			areas = nearestAreas.List;
			areasCount = keptCount;
		}
		// With weights 10 and 30, totalWeight is 40. A roll of 25 misses the range 0–10 and lands
		// in 10–40, so the second area is chosen.
		float totalWeight = 0f;
		for (int i = 0; i < areasCount; i++)
		{
			ZS_SpawnArea spawnArea = areas[i];
			totalWeight += spawnArea.Area * spawnArea.WeightMultiplier;
		}
		float roll = RandWrapper.Random(0f, totalWeight);
		float rangeStart = 0f;
		for (int i = 0; i < areasCount; i++)
		{
			ZS_SpawnArea spawnArea = areas[i];
			float rangeEnd = rangeStart + spawnArea.Area * spawnArea.WeightMultiplier;
			// Both bounds are inclusive, so a roll exactly on a boundary picks the earlier area.
			if (rangeStart <= roll && roll <= rangeEnd)
			{
				if (trimmed)
				{
					nearestAreas.OnExit();
				}
				return spawnArea.GetPosition();
			}
			rangeStart = rangeEnd;
		}
		// Reached with no areas, where nothing is rolled against, or if no range matched the roll.
		// It falls back to the first area, or to the zero vector when there are none.
		ZS_Vector3 result;
		if (areasCount > 0)
		{
			DebugWrapper.LogException(string.Format("Failed to return a valid position, this shouldn't happen. Info provided, totalArea={0}, areasCount={1}", totalWeight, areasCount), DebugWrapper.ErrorSeverity.Error);
			result = areas[0].GetPosition();
		}
		else
		{
			DebugWrapper.LogException("Failed to return a valid position, this shouldn't happen", DebugWrapper.ErrorSeverity.Error);
			result = ZS_Vector3.zero;
		}
		if (trimmed)
		{
			nearestAreas.OnExit();
		}
		return result;
	}

	/// <summary>
	/// Pays cash and score in proportion to the share of max health this hit removed. Example:
	/// worth 10, multipliers 1 and 25 of 100 health removed gives 10 × 0.25 × 2 = 5.
	/// </summary>
	void ZS_IOnPlayerDoDamageToZombie.OnPlayerDoDamageToZombie(ZS_ConnectedPlayerObject player, ZS_ZombieController zombie, ZS_Health targetHealth, float damage, float healthFrom, float healthTo, EDamageType damageType, OnHealthChangeInfo info)
	{
		if (!zombie.CanBeRewarded || !ShouldExecute)
		{
			return;
		}
		EZombieType zombieType = zombie.ZombieType;
		ZS_WaveSystemServer waveSystem = SingletonBase<ZS_WaveSystemServer>.Instance;
		ZS_ResourceCash cashWorth = waveSystem.GetCashWorth(zombieType);
		ZS_Score scoreWorth = waveSystem.GetScoreWorth(zombieType);
		// A null player leaves the invalid identity, which is still passed to the skill lookup.
		PlayerIdentity identity = PlayerIdentity.kInvalidPlayerIdentity;
		if (player != null)
		{
			identity = player.PlayerIdentity;
		}
		float skillMultiplier = this.skillIncreaseCashFromZombies.Value(identity);
		ZS_Difficulty difficulty = SingletonBase<ZS_LevelInformationObject>.Instance.GetDifficulty();
		float cashMultiplier = difficulty.CashMultiplier;
		float scoreMultiplier = difficulty.ScoreMultiplier;
		float damageDealt = healthFrom - healthTo;
		float maxHealth = zombie.Health.MaxHealth;
		float healthFraction = damageDealt / maxHealth;
		ZS_GameManagerClient gameManager = SingletonBase<ZS_GameManagerClient>.Instance;
		gameManager.CashAdd(player, cashWorth * (cashMultiplier * healthFraction * skillMultiplier) * 2f, info.attackType, info.distribute);
		gameManager.ScoreAdd(player, scoreWorth * (scoreMultiplier * healthFraction * skillMultiplier) * 2f, info.attackType, info.distribute);
	}

	/// <summary>
	/// On the host or offline, this drops the zombie's spawn record and tells clients to remove it
	/// when death.removed is set. It also pays each connected player whose kill skill value is
	/// positive.
	/// </summary>
	void ZS_IOnZombieDied.OnZombieDied(ZS_ZombieController zombie, DeathCircumstance death)
	{
		if (ShouldExecute)
		{
			for (int i = 0; i < this.zombies.Count; i++)
			{
				// Only the first matching record is removed.
				if (this.zombies[i].zombie == zombie)
				{
					this.zombies.RemoveAt(i);
					break;
				}
			}
			if (death.removed && PlatformIntegrationBase.Matchmaking.ShouldSendMessages)
			{
				ZS_ZombieManagerClient.RemoveZombieMessage instance = ObjectPoolingSystem.GetInstance<ZS_ZombieManagerClient.RemoveZombieMessage>();
				instance.Set(zombie.CharacterController.InstanceID);
				this.Client.NetworkBehaviour.SendNetworkMessage(instance, true, EMessageReliability.Reliable);
			}
			ZS_ResourceCash cashWorth = SingletonBase<ZS_WaveSystemServer>.Instance.GetCashWorth(zombie.ZombieType);
			IList<ZS_GameManagerClient.ConnectedPlayer> connectedPlayers = SingletonBase<ZS_GameManagerClient>.Instance.GetConnectedPlayers();
			for (int j = 0; j < connectedPlayers.Count; j++)
			{
				ZS_GameManagerClient.ConnectedPlayer connectedPlayer = connectedPlayers[j];
				float killReward = this.skillRewardForZombieKills.Value(connectedPlayer.connectedPlayer.identity);
				if (killReward > 0f)
				{
					SingletonBase<ZS_GameManagerClient>.Instance.CashAdd(connectedPlayer.connectedPlayer.player, cashWorth * killReward * 2f, EAttackType.Direct, false);
				}
			}
		}
		// Runs on every machine, but counts only kills made by the local player. Boss kills count
		// as both a boss kill and an enemy kill.
		if (death.player.IsValid && death.player.IsCurrent)
		{
			if (zombie.CharacterController.CharacterType == ZS_CharacterControl.ECharacterType.ZombieBoss)
			{
				ZS_GlobalStatsManager.IncrementStat(ZS_GlobalStatsManager.EStat.BossKills, 1);
			}
			ZS_GlobalStatsManager.IncrementStat(ZS_GlobalStatsManager.EStat.EnemyKills, 1);
			switch (zombie.ZombieType)
			{
				case EZombieType.ZombieSpecialSpitter:
					ZS_GlobalStatsManager.IncrementStat(ZS_GlobalStatsManager.EStat.SpitterKills, 1);
					break;
				case EZombieType.ZombieSpecialSoupex:
					ZS_GlobalStatsManager.IncrementStat(ZS_GlobalStatsManager.EStat.SoupexKills, 1);
					break;
			}
		}
	}

	/// <summary>
	/// Replays every tracked zombie to one player, using the stored spawn parameters and current
	/// position. UpdateInitialState follows each spawn message.
	/// </summary>
	public void SyncGivenPlayer(PlayerIdentity player)
	{
		for (int i = 0; i < this.zombies.Count; i++)
		{
			ZombieSpawn zombieSpawn = this.zombies[i];
			ZS_ZombieController zombie = zombieSpawn.zombie;
			ZS_ZombieManagerClient.SpawnZombieMessage instance = ObjectPoolingSystem.GetInstance<ZS_ZombieManagerClient.SpawnZombieMessage>();
			instance.Set(zombie.transform.position, zombie.CharacterController.PrefabId, zombie.CharacterController.InstanceID, zombieSpawn.baseHealth, zombieSpawn.playerCount, zombieSpawn.damageModifier, zombieSpawn.healthModifier);
			this.Client.NetworkBehaviour.SendNetworkMessage(player, instance, true, EMessageReliability.Reliable);
			zombie.UpdateInitialState(player);
		}
	}

	/// <summary>
	/// Only registered behaviours are included in the movement batches sent by CurrentUpdate.
	/// </summary>
	public void RegisterNetworked(ZS_AIMonoBehaviourZombieManagerNetworked networked)
	{
		this.networkedZombies.Add(networked);
	}

	public void UnregisterNetworked(ZS_AIMonoBehaviourZombieManagerNetworked networked)
	{
		this.networkedZombies.Remove(networked);
	}

	/// <summary>
	/// Sends movement in messages of up to 10 zombies. For example, 23 registered zombies give
	/// messages of 10, 10 and 3 entries. Dead zombies are skipped, but their message is still sent,
	/// even if it ends up empty.
	/// </summary>
	private void CurrentUpdate()
	{
		if (PlatformIntegrationBase.Matchmaking.ShouldSendMessages)
		{
			int count = this.networkedZombies.Count;
			for (int i = 0; i < count; i += 10)
			{
				MassZombieMovementMessage instance = ObjectPoolingSystem.GetInstance<MassZombieMovementMessage>();
				instance.Clear();
				int batchEnd = Mathf.Min(i + 10, count);
				for (int j = i; j < batchEnd; j++)
				{
					ZS_AIMonoBehaviourZombieManagerNetworked zs_AIMonoBehaviourZombieManagerNetworked = this.networkedZombies[j];
					ZS_CharacterControl characterControl = zs_AIMonoBehaviourZombieManagerNetworked.CharacterControl;
					if (!characterControl.Health.IsDead)
					{
						Transform transform = zs_AIMonoBehaviourZombieManagerNetworked.transform;
						// Called before the local position and yaw are read, since those local
						// values are what get sent.
						transform.EnsureWorldSpaceIsLocalSpace();
						Vector3 localPosition = transform.localPosition;
						// Only x and z are sent; the height is not part of the message.
						ZS_Vector2 position = new ZS_Vector2(localPosition.x, localPosition.z);
						instance.Add(characterControl.InstanceID, position, transform.localEulerAngles.y, characterControl.GetMovementAnimationValues());
					}
				}
				this.NetworkedComponent.SendNetworkMessage(instance, true, EMessageReliability.UnreliableOrdered);
			}
		}
	}

	/// <summary>
	/// Entries whose InstanceID resolves to no networked object are skipped without logging.
	/// Objects that lack the movement behaviour are logged.
	/// </summary>
	public void OnMessage(MassZombieMovementMessage message)
	{
		foreach (MassZombieMovementMessage.SubMessage subMessage in message.subMessages)
		{
			ZS_NetworkedMonoBehaviour networkedObject = ZS_NetworkComponentContainer.GetNetworkedObject(subMessage.InstanceID);
			if (networkedObject != null)
			{
				ZS_AIMonoBehaviourZombieManagerNetworked component = networkedObject.GetComponent<ZS_AIMonoBehaviourZombieManagerNetworked>();
				if (component == null)
				{
					DebugWrapper.LogException("The given object does not contain a behaviour called ZS_AIMonoBehaviourZombieManagerNetworked, " + networkedObject.GetFullName(), DebugWrapper.ErrorSeverity.Error);
				}
				else
				{
					component.OnMessageZombieMovement(subMessage.Position, subMessage.Rotation, subMessage.AnimationVector);
				}
			}
		}
	}

	[SerializeField]
	[HideInInspector]
	private CachedComponent<ZS_NetworkedMonoBehaviour> networkedComponent;

	[SerializeField]
	[HideInInspector]
	private CachedComponent<ZS_ZombieManagerClient> client;

	/// <summary>
	/// Spawn records of living zombies, added in OnZombieSpawned and removed in OnZombieDied.
	/// </summary>
	private List<ZombieSpawn> zombies = new List<ZombieSpawn>();

	private Dictionary<EZombieType, List<ZS_ZombieController>> zombiePrefabs = new Dictionary<EZombieType, List<ZS_ZombieController>>();

	/// <summary>
	/// Scratch list that GetRandomPosition clears and refills on each call.
	/// </summary>
	private List<ZS_SpawnArea> tempSpawnAreaCollection = new List<ZS_SpawnArea>();

	/// <summary>
	/// Per-player multiplier applied to damage-based cash and score.
	/// </summary>
	[SerializeField]
	private ZS_Skill_IncreaseHelper skillIncreaseCashFromZombies = new ZS_Skill_IncreaseHelper(true, 1f);

	/// <summary>
	/// Per-player factor for the kill reward. No kill cash is paid to a player whose value is 0 or
	/// below.
	/// </summary>
	[SerializeField]
	private ZS_Skill_IncreaseHelper skillRewardForZombieKills = new ZS_Skill_IncreaseHelper(true, 0f);

	private List<ZS_AIMonoBehaviourZombieManagerNetworked> networkedZombies = new List<ZS_AIMonoBehaviourZombieManagerNetworked>();

	/// <summary>
	/// Sort key is the stored squared distance. One shared instance is passed to every sort.
	/// </summary>
	private class QuickSortGetter : QuickSort.ValueGetter<KeyValuePair<ZS_SpawnArea, float>>
	{
		public override float GetValue(KeyValuePair<ZS_SpawnArea, float> obj)
		{
			return obj.Value;
		}

		public static QuickSortGetter s = new QuickSortGetter();
	}

	public class MassZombieMovementMessage : InstancedGameMessage
	{
		public MassZombieMovementMessage() : base(EInstancedGameMessages.MassZombieMovementMessage)
		{
		}

		public void Clear()
		{
			this.subMessages.Clear();
		}

		public void Add(ZS_InstanceID instanceID, ZS_Vector2 position, float rotation, ZS_Vector2 animationVector)
		{
			this.subMessages.Add(SubMessage.GetSubMessage(instanceID, position, rotation, animationVector));
		}

		/// <summary>
		/// Writing caps the count at 255. Reading rejects a count outside 0–255 and leaves
		/// subMessages empty.
		/// </summary>
		protected override void OnParse(IMessageInterface parser)
		{
			base.OnParse(parser);
			int count = 0;
			if (parser.IsWriting)
			{
				count = this.subMessages.Count;
				if (count > 255)
				{
					DebugWrapper.LogException(string.Format("We are trying to sync {0} zombies, this isn't right", count), DebugWrapper.ErrorSeverity.Error);
					count = 255;
				}
			}
			parser.Serialize(ref count, "count");
			if (parser.IsReading)
			{
				this.subMessages.Clear();
				if (count < 0 || count > 255)
				{
					DebugWrapper.LogException(string.Format("Received a count of {0} zombies, this isn't right", count), DebugWrapper.ErrorSeverity.Error);
					return;
				}
				// Entries are created through GetSubMessage before parsing, so their compressed
				// fields are set up before Parse reads into them.
				for (int i = 0; i < count; i++)
				{
					this.subMessages.Add(SubMessage.GetSubMessage());
				}
				for (int j = 0; j < count; j++)
				{
					SubMessage subMessage = this.subMessages[j];
					subMessage.Parse(parser);
					// SubMessage is a struct and the list indexer returns a copy, so the parsed
					// value must be written back.
					this.subMessages[j] = subMessage;
				}
				return;
			}
			// Writing parses a copy of each entry, which is enough because nothing is changed.
			// Entries past a capped count of 255 are not written.
			for (int k = 0; k < count; k++)
			{
				this.subMessages[k].Parse(parser);
			}
		}

		public List<SubMessage> subMessages = new List<SubMessage>(255);

		public struct SubMessage
		{
			public ZS_Vector2 Position
			{
				get
				{
					return this.position.v;
				}
				set
				{
					this.position.v = value;
				}
			}

			public float Rotation
			{
				get
				{
					return this.rotation.Value;
				}
				set
				{
					this.rotation.Value = value;
				}
			}

			public ZS_Vector2 AnimationVector
			{
				get
				{
					return new ZS_Vector2(this.animationX.Value, this.animationY.Value);
				}
				set
				{
					// Values are clamped to −1..1, the range the compressed fields use, so 1.7 is
					// stored as 1.
					this.animationX.Value = Mathf.Clamp(value.x, kMin, kMax);
					this.animationY.Value = Mathf.Clamp(value.y, kMin, kMax);
				}
			}

			public void Set(ZS_InstanceID instanceID, ZS_Vector2 position, float rotation, ZS_Vector2 animationVector)
			{
				this.InstanceID = instanceID;
				this.Position = position;
				// Rotation is wrapped into 0..360 to match the rotation field's range, so −90
				// becomes 270.
				this.Rotation = ZS_Utilities.WrapNumber(rotation, 0f, 360f);
				this.AnimationVector = animationVector;
			}

			public void Parse(IMessageInterface parser)
			{
				this.InstanceID.Parse(parser);
				this.position.Parse(parser);
				this.rotation.Parse(parser, "Rotation");
				this.animationX.Parse(parser, "AnimationX");
				this.animationY.Parse(parser, "AnimationY");
			}

			/// <summary>
			/// Sets up the compressed fields with their ranges: rotation 0..360, animation axes
			/// kMin..kMax.
			/// </summary>
			public static SubMessage GetSubMessage()
			{
				return new SubMessage
				{
					position = new CompressedVector2(2),
					rotation = new CompressedFloatRanged(1, 0f, 360f),
					animationX = new CompressedFloatRanged(1, kMin, kMax),
					animationY = new CompressedFloatRanged(1, kMin, kMax)
				};
			}

			public static SubMessage GetSubMessage(ZS_InstanceID instanceID, ZS_Vector2 position, float rotation, ZS_Vector2 animationVector)
			{
				SubMessage subMessage = SubMessage.GetSubMessage();
				subMessage.Set(instanceID, position, rotation, animationVector);
				return subMessage;
			}

			public ZS_InstanceID InstanceID;

			private CompressedVector2 position;

			private CompressedFloatRanged rotation;

			private const float kMin = -1f;

			private const float kMax = 1f;

			private CompressedFloatRanged animationX;

			private CompressedFloatRanged animationY;
		}
	}

	/// <summary>
	/// Keeps the values a zombie was spawned with, so late joiners get the same health and damage
	/// setup.
	/// </summary>
	private struct ZombieSpawn
	{
		public ZS_ZombieController zombie;

		public int baseHealth;

		public int playerCount;

		public float damageModifier;

		public float healthModifier;
	}
}
