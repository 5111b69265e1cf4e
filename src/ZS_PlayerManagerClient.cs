/*
 * A singleton exposing the player controls assigned in the inspector.
 */
using UnityEngine;

public class ZS_PlayerManagerClient : Singleton<ZS_PlayerManagerClient>
{
    [SerializeField] private ZS_PlayerControl[] player;

    public ZS_PlayerControl[] Player => player;
}
