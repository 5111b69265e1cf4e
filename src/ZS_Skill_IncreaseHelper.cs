using System.Collections.Generic;
using UnityEngine;

// A base value that players' skills raise: added to it, or as a fraction of it.
[System.Serializable]
public class ZS_Skill_IncreaseHelper
{
    [SerializeField] private bool additive;
    [SerializeField] private float baseValue;

    private readonly Dictionary<PlayerIdentity, float> skillValues = new Dictionary<PlayerIdentity, float>();

    public ZS_Skill_IncreaseHelper(bool additive, float baseValue)
    {
        this.additive = additive;
        this.baseValue = baseValue;
    }

    public void SetSkillValue(PlayerIdentity player, float value) => skillValues[player] = value;

    public float Value(PlayerIdentity player)
    {
        float skill = skillValues.GetValueOrDefault(player);
        return additive ? baseValue + skill : baseValue * (1f + skill);
    }
}
