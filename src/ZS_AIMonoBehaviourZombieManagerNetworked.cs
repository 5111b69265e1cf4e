using UnityEngine;

public class ZS_AIMonoBehaviourZombieManagerNetworked : MonoBehaviour
{
    public ZS_CharacterControl CharacterControl => GetComponent<ZS_CharacterControl>();

    private void OnEnable() => ZS_ZombieManagerServer.Instance.RegisterNetworked(this);

    private void OnDisable() => ZS_ZombieManagerServer.Instance.UnregisterNetworked(this);

    public void OnMessageZombieMovement(ZS_Vector2 position, float rotation, ZS_Vector2 animationVector)
    {
        transform.position = new Vector3(position.x, transform.position.y, position.y);
        transform.localEulerAngles = new Vector3(0f, rotation, 0f);
        CharacterControl.SetMovementAnimationValues(animationVector);
    }
}
