// Stand-in for the game platform's service (matchmaking and network transport), not a real platform SDK.
// Offline by default, so the host logic runs; the host's part can make this machine a connected host or
// client. The transport keeps every message sent and, on request, hands a kept packet back to the game's
// own receive path (a loopback).
using System.Collections.Generic;

public static class PlatformIntegrationBase
{
    public static PlatformIntegration_Matchmaking Matchmaking = new PlatformIntegration_Matchmaking();
    public static PlatformIntegration_Networking Networking = new PlatformIntegration_Networking();
}

public class PlatformIntegration_Matchmaking
{
    public PlayerIdentity CurrentPlayerIdentity { get; set; } = new PlayerIdentity(1);
    public bool IsConnected { get; set; }
    public bool AreWeHost { get; set; }
    public bool ShouldSendMessages => IsConnected;
}

public class PlatformIntegration_Networking
{
    public enum ESendTo
    {
        AllPlayers,
        Player
    }

    public record Packet(byte[] Data, EInstancedGameMessages Type, ESendTo SendTo, PlayerIdentity Player, EMessageReliability Reliability);

    public List<Packet> Sent { get; } = new List<Packet>();

    public void Send(Packet packet) => Sent.Add(packet);

    public void Loopback(Packet packet) => ZS_NetworkComponentContainer.Receive(packet.Data);
}
