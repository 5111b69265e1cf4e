using System.Collections.Generic;
using UnityEngine;

public class ZS_GameManagerClient : Singleton<ZS_GameManagerClient>
{
    public struct ConnectedPlayer
    {
        public PlayerEntry connectedPlayer;
    }

    public struct PlayerEntry
    {
        public PlayerIdentity identity;
        public ZS_ConnectedPlayerObject player;
    }

    [SerializeField] private int levelFloorIndex;

    private readonly Dictionary<PlayerIdentity, float> cash = new Dictionary<PlayerIdentity, float>();
    private readonly Dictionary<PlayerIdentity, float> score = new Dictionary<PlayerIdentity, float>();

    public int LevelFloorIndex => levelFloorIndex;

    public float Cash(PlayerIdentity player) => cash.GetValueOrDefault(player);

    public float Score(PlayerIdentity player) => score.GetValueOrDefault(player);

    public void CashAdd(ZS_ConnectedPlayerObject player, ZS_ResourceCash amount, EAttackType attackType, bool distribute) => Add(cash, player, amount.Value, distribute);

    public void ScoreAdd(ZS_ConnectedPlayerObject player, ZS_Score amount, EAttackType attackType, bool distribute) => Add(score, player, amount.Value, distribute);

    public IList<ConnectedPlayer> GetConnectedPlayers()
    {
        var players = new List<ConnectedPlayer>();
        foreach (var player in ZS_ConnectedPlayerObject.sConnectedPlayers)
        {
            players.Add(new ConnectedPlayer { connectedPlayer = new PlayerEntry { identity = player.PlayerIdentity, player = player } });
        }
        return players;
    }

    // A distributed amount is split evenly among the connected players.
    private static void Add(Dictionary<PlayerIdentity, float> values, ZS_ConnectedPlayerObject player, float amount, bool distribute)
    {
        var players = distribute ? ZS_ConnectedPlayerObject.sConnectedPlayers : new List<ZS_ConnectedPlayerObject> { player };
        foreach (var receiver in players)
        {
            values[receiver.PlayerIdentity] = values.GetValueOrDefault(receiver.PlayerIdentity) + amount / players.Count;
        }
    }
}
