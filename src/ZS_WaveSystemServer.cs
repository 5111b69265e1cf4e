/*
 * Float wrappers for cash and score that scale by a multiplier, paired with a singleton table that
 * looks up each zombie type's worth by the enum's integer value.
 */
using UnityEngine;

public readonly record struct ZS_ResourceCash(float Value)
{
    public static ZS_ResourceCash operator *(ZS_ResourceCash cash, float multiplier) => new ZS_ResourceCash(cash.Value * multiplier);
}

public readonly record struct ZS_Score(float Value)
{
    public static ZS_Score operator *(ZS_Score score, float multiplier) => new ZS_Score(score.Value * multiplier);
}

// What a zombie of each type is worth, indexed by type.
public class ZS_WaveSystemServer : Singleton<ZS_WaveSystemServer>
{
    [SerializeField] private float[] cashWorth;
    [SerializeField] private float[] scoreWorth;

    /// <summary>
    /// Both arrays need an entry for every EZombieType, including InvalidZombieType at index 0.
    /// </summary>
    public ZS_ResourceCash GetCashWorth(EZombieType type) => new ZS_ResourceCash(cashWorth[(int)type]);

    public ZS_Score GetScoreWorth(EZombieType type) => new ZS_Score(scoreWorth[(int)type]);
}
