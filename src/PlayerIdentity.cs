public readonly record struct PlayerIdentity(ulong Id)
{
    public static readonly PlayerIdentity kInvalidPlayerIdentity = new PlayerIdentity(0);

    public bool IsValid => Id != 0;
    public bool IsCurrent => this == PlatformIntegrationBase.Matchmaking.CurrentPlayerIdentity;
}
