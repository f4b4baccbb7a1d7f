/*
 * Sets the game manager's angel sweep speed multiplier to 1 plus perLevel for each level, so level
 * 2 with the default 0.25 gives 1.5.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/BubbleGum/AngelSweepSpeed")]
public class AngelSweepSpeed : UpgradeLogic
{
    public float perLevel = 0.25f;
    private GameManager gameManager;
    public override void Execute(UpgradeState data)
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        gameManager.AngelSweepSpeedMultiplier = 1f + data.currentLevel * perLevel;
    }
}
