using System.Collections.Generic;
using UnityEngine;

public class ZS_ConnectedPlayerObject : MonoBehaviour
{
    public static readonly List<ZS_ConnectedPlayerObject> sConnectedPlayers = new List<ZS_ConnectedPlayerObject>();

    public PlayerIdentity PlayerIdentity { get; set; }

    private void OnEnable() => sConnectedPlayers.Add(this);

    private void OnDisable() => sConnectedPlayers.Remove(this);
}
