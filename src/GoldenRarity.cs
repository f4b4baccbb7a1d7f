/*
 * Sets the golden rarity percent to level times percent, so level 3 with the default 10 gives 30
 * and level 0 gives 0.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Item/GoldenRarity")]
public class GoldenRarity : UpgradeLogic
{
    public float percent = 10f;
    private GameManager gameManager;
    public override void Execute(UpgradeState data)
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        gameManager.GoldenRarityPercent = data.currentLevel * percent;
    }
}
