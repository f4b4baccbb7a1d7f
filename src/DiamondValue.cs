using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Item/DiamondValue")]
public class DiamondValue : UpgradeLogic
{
    public float multiplier = 5f;
    private GameManager gameManager;
    public override void Execute(UpgradeState data)
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        // Base is 1000000. Level 2 with the default multiplier adds 10.
        gameManager.DiamondValueMultiplier = 1000000 + data.currentLevel * multiplier; // Each level adds X times value
    }
}
