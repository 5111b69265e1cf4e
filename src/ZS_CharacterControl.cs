using UnityEngine;

public class ZS_CharacterControl : MonoBehaviour
{
    public enum EFaction
    {
        Player,
        Zombie
    }

    public enum ECharacterType
    {
        Player,
        Zombie,
        ZombieBoss
    }

    [SerializeField] private EFaction faction;
    [SerializeField] private ECharacterType characterType;

    private ZS_Vector2 movementAnimation;

    public EFaction GetFaction => faction;
    public ECharacterType CharacterType => characterType;
    public ZS_Health Health => GetComponent<ZS_Health>();
    public NetworkedPrefabID PrefabId { get; private set; }
    public ZS_InstanceID InstanceID => GetComponent<ZS_NetworkedMonoBehaviour>().InstanceID;

    public void Setup(NetworkedPrefabID prefabId, ZS_InstanceID instanceId, PlayerIdentity owner)
    {
        PrefabId = prefabId;
        GetComponent<ZS_NetworkedMonoBehaviour>().InstanceID = instanceId;
    }

    public ZS_Vector2 GetMovementAnimationValues() => movementAnimation;

    public void SetMovementAnimationValues(ZS_Vector2 values) => movementAnimation = values;
}
