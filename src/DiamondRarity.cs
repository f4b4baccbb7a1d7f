/*
 * Sets the diamond rarity percent to level times percent, so level 3 with the default 0.1 gives
 * about 0.3, and logs the inputs and the result.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Item/DiamondRarity")]
public class DiamondRarity : UpgradeLogic
{
    public float percent = 0.1f;
    private GameManager gameManager;
    public override void Execute(UpgradeState data)
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        gameManager.DiamondRarityPercent = data.currentLevel * percent;
        Debug.Log($"DiamondRarity.Execute level={data.currentLevel} percent={percent} => DiamondRarityPercent={gameManager.DiamondRarityPercent}");
    }
}
