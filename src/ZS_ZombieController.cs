/*
 * Exposes a zombie's type, reward flag and sibling components, and syncs its health over the
 * network. A state message carrying current health goes to one player, and on receipt it
 * overwrites the local health. The handler is registered at Awake on the object's networked
 * behaviour, which must sit on the same GameObject.
 */
using UnityEngine;
using Zero_SharedCSharpCode;
using Zero_SharedCSSharpCode;

public enum EZombieType
{
    InvalidZombieType,
    ZombieSpecialSpitter,
    ZombieSpecialSoupex
}

public class ZS_ZombieController : MonoBehaviour
{
    #region Serialize Fields
    [SerializeField] private EZombieType zombieType;
    [SerializeField] private bool canBeRewarded = true;
    #endregion

    public EZombieType ZombieType => zombieType;
    public bool CanBeRewarded => canBeRewarded;
    public ZS_CharacterControl CharacterController => GetComponent<ZS_CharacterControl>();
    public ZS_Health Health => GetComponent<ZS_Health>();

    private void Awake()
    {
        GetComponent<ZS_NetworkedMonoBehaviour>().Register<StateMessage>(EInstancedGameMessages.ZombieStateMessage, OnStateMessage);
    }

    // Sends this zombie's current health to a player who was sent its spawn.
    public void UpdateInitialState(PlayerIdentity player)
    {
        // The message comes from the shared object pool, which reuses a returned instance when one
        // is available.
        StateMessage message = ObjectPoolingSystem.GetInstance<StateMessage>();
        message.health = Health.CurrentHealth;
        GetComponent<ZS_NetworkedMonoBehaviour>().SendNetworkMessage(player, message, true, EMessageReliability.Reliable);
    }

    private void OnStateMessage(StateMessage message)
    {
        Health.CurrentHealth = message.health;
    }

    public class StateMessage : InstancedGameMessage
    {
        public float health;

        public StateMessage() : base(EInstancedGameMessages.ZombieStateMessage)
        {
        }

        protected override void OnParse(IMessageInterface parser)
        {
            base.OnParse(parser);
            // MessageStream ignores the name and writes the float's four bytes.
            parser.Serialize(ref health, "health");
        }
    }
}
