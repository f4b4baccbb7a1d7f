/*
 * Passes level times chancePerLevel as extra weight for bag slot bagIndex to GameManager, so level
 * 3 gives 15 by default.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/Logic/SeaItem/SeabirdReturnBagChance")]
public class SeabirdReturnBagChance : UpgradeLogic
{
    public int bagIndex;
    public float chancePerLevel = 5f;

    public override void Execute(UpgradeState data)
    {
        var gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        var extraWeight = data.currentLevel * chancePerLevel;
        gameManager.SetSeabirdReturnBagExtraWeight(bagIndex, extraWeight);
    }
}
