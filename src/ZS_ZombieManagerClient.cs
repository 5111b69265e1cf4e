/*
 * Client side of zombie spawning: spawn and remove messages, registered at OnAwake on this
 * object's networked behaviour, create or disable zombie instances and keep the list of live
 * zombies in step. A spawn takes a pooled instance of the prefab found by id, places it, sets it
 * up with its instance id and the invalid player identity, sets its health from the message, and
 * only then adds it to the list. A removal finds the networked object by instance id, drops its
 * zombie from the list and deactivates the object rather than destroying it.
 */
using System.Collections.Generic;
using UnityEngine;
using Zero_SharedCSharpCode;

public class ZS_ZombieManagerClient : Singleton<ZS_ZombieManagerClient>
{
    public List<ZS_ZombieController> Zombies { get; } = new List<ZS_ZombieController>();
    public ZS_NetworkedMonoBehaviour NetworkBehaviour => GetComponent<ZS_NetworkedMonoBehaviour>();

    protected override void OnAwake()
    {
        base.OnAwake();
        NetworkBehaviour.Register<SpawnZombieMessage>(EInstancedGameMessages.SpawnZombieMessage, OnSpawnZombieMessage);
        NetworkBehaviour.Register<RemoveZombieMessage>(EInstancedGameMessages.RemoveZombieMessage, OnRemoveZombieMessage);
    }

    public void OnZombieSpawned(ZS_ZombieController zombie, int baseHealth, int playerCount, float damageModifier, float healthModifier)
    {
        // Health scales with both player count and modifier: base 100, 3 players and a modifier of
        // 1.5 give 450.
        zombie.Health.Setup(baseHealth * playerCount * healthModifier);
    }

    public void OnZombieSpawnedPost(ZS_ZombieController zombie, int baseHealth, int playerCount, float damageModifier, float healthModifier)
    {
        // Runs after OnZombieSpawned in the spawn handler, so any zombie in the list already has
        // its health set.
        Zombies.Add(zombie);
    }

    #region Message handlers
    private void OnSpawnZombieMessage(SpawnZombieMessage message)
    {
        GameObject prefab = ZS_MultiplayerPrefabContainer.GetPrefab(message.prefabId);
        // The prefab found by id must carry a ZS_ZombieController.
        ZS_ZombieController zombie = ZS_GlobalPoolingSystem.SpawnPrefab(prefab.GetComponent<ZS_ZombieController>(), null, true);
        zombie.transform.position = message.position;
        zombie.CharacterController.Setup(message.prefabId, message.instanceId, PlayerIdentity.kInvalidPlayerIdentity);
        OnZombieSpawned(zombie, message.baseHealth, message.playerCount, message.damageModifier, message.healthModifier);
        OnZombieSpawnedPost(zombie, message.baseHealth, message.playerCount, message.damageModifier, message.healthModifier);
    }

    private void OnRemoveZombieMessage(RemoveZombieMessage message)
    {
        ZS_NetworkedMonoBehaviour networked = ZS_NetworkComponentContainer.GetNetworkedObject(message.instanceId);
        // An instance id that finds no networked object is ignored.
        if (networked != null)
        {
            // List.Remove does nothing when the component is missing or not listed.
            Zombies.Remove(networked.GetComponent<ZS_ZombieController>());
            networked.gameObject.SetActive(false);
        }
    }
    #endregion

    #region Messages
    public class SpawnZombieMessage : InstancedGameMessage
    {
        public Vector3 position;
        public NetworkedPrefabID prefabId;
        public ZS_InstanceID instanceId;
        public int baseHealth;
        public int playerCount;
        public float damageModifier;
        public float healthModifier;

        public SpawnZombieMessage() : base(EInstancedGameMessages.SpawnZombieMessage)
        {
        }

        public void Set(Vector3 position, NetworkedPrefabID prefabId, ZS_InstanceID instanceId, int baseHealth, int playerCount, float damageModifier, float healthModifier)
        {
            this.position = position;
            this.prefabId = prefabId;
            this.instanceId = instanceId;
            this.baseHealth = baseHealth;
            this.playerCount = playerCount;
            this.damageModifier = damageModifier;
            this.healthModifier = healthModifier;
        }

        protected override void OnParse(IMessageInterface parser)
        {
            base.OnParse(parser);
            // This order is the byte layout. One OnParse both writes and reads, so reordering
            // changes the format on both sides at once, and a peer parsing a different order would
            // read wrong values.
            parser.Serialize(ref position.x, "x");
            parser.Serialize(ref position.y, "y");
            parser.Serialize(ref position.z, "z");
            parser.Serialize(ref prefabId.id, "prefabId");
            // The instance id serialises itself through the same parser.
            instanceId.Parse(parser);
            parser.Serialize(ref baseHealth, "baseHealth");
            parser.Serialize(ref playerCount, "playerCount");
            parser.Serialize(ref damageModifier, "damageModifier");
            parser.Serialize(ref healthModifier, "healthModifier");
        }
    }

    /// <summary>
    /// Carries only the instance id, which the receiver looks up in the network component
    /// container.
    /// </summary>
    public class RemoveZombieMessage : InstancedGameMessage
    {
        public ZS_InstanceID instanceId;

        public RemoveZombieMessage() : base(EInstancedGameMessages.RemoveZombieMessage)
        {
        }

        public void Set(ZS_InstanceID instanceId)
        {
            this.instanceId = instanceId;
        }

        protected override void OnParse(IMessageInterface parser)
        {
            base.OnParse(parser);
            instanceId.Parse(parser);
        }
    }
    #endregion
}
