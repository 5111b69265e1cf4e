using UnityEngine;

[System.Serializable]
public class ZS_Difficulty
{
    public float CashMultiplier = 1f;
    public float ScoreMultiplier = 1f;
}

public class ZS_LevelInformationObject : Singleton<ZS_LevelInformationObject>
{
    [SerializeField] private ZS_Difficulty difficulty;

    public ZS_Difficulty GetDifficulty() => difficulty;
}
