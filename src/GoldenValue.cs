/*
 * Sets the golden value multiplier to 100 plus multiplier for each level, so level 2 with the
 * default 5 gives 110.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Item/GoldenValue")]
public class GoldenValue : UpgradeLogic
{
    public float multiplier = 5f;
    private GameManager gameManager;
    public override void Execute(UpgradeState data)
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        gameManager.GoldenValueMultiplier = 100 + data.currentLevel * multiplier;
    }
}
