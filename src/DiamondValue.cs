using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Item/DiamondValue")]
public class DiamondValue : UpgradeLogic
{
    public float multiplier = 5f;
    private GameManager gameManager;
    public override void Execute(UpgradeState data)
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        // Base is 1. Level 2 with the default multiplier gives 11.
        gameManager.DiamondValueMultiplier = 1 + data.currentLevel * multiplier; // Each level adds X times value
    }
}
