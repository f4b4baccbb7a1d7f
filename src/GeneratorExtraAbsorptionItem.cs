/*
 * Sets an absorption bonus on the super pollution entry for one generator id, at 100 plus the
 * rounded multiplier for each level.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Generator/GeneratorExtraAbsorptionItem")]
public class GeneratorExtraAbsorptionItem : UpgradeLogic
{
    public float multiplier = 10;
    public int superGeneratorId;

    public override void Execute(UpgradeState data)
    {
        GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        int newBonus = 100 + data.currentLevel * Mathf.RoundToInt(multiplier);

        // An id with no entry gets a new SuperPollutionData stored in the dictionary first. Level
        // 2 with the default 10 then gives a bonus of 120.
        if (!gameManager.SuperPollutionDatas.TryGetValue(superGeneratorId, out SuperPollutionData entry))
        {
            entry = new SuperPollutionData();
            gameManager.SuperPollutionDatas[superGeneratorId] = entry;
        }

        entry.absorptionBonus = newBonus;
    }
}
