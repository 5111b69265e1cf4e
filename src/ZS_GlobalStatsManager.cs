public static class ZS_GlobalStatsManager
{
    public enum EStat
    {
        EnemyKills,
        BossKills,
        SpitterKills,
        SoupexKills
    }

    private static readonly int[] stats = new int[4];

    public static void IncrementStat(EStat stat, int amount) => stats[(int)stat] += amount;

    public static int GetStat(EStat stat) => stats[(int)stat];
}
