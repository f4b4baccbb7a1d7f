/*
 * Turns on auto-selling in the game manager and sets its interval, which shrinks with level down
 * to a floor.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Misc/AutoSell")]
public class AutoSell : UpgradeLogic
{
    public float baseInterval = 5f;
    public float intervalReductionPerLevel = 0.5f;
    public float minInterval = 1f;

    public override void Execute(UpgradeState data)
    {
        // Level zero returns early and leaves any earlier settings untouched.
        if (data.currentLevel <= 0)
        {
            return;
        }

        GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        gameManager.autoSellEnabled = true;

        // Level 4 with the defaults gives 5 - 2 = 3; level 10 would give 0, which is clamped to 1.
        float interval = baseInterval - (data.currentLevel * intervalReductionPerLevel);
        if (interval < minInterval)
        {
            interval = minInterval;
        }
        gameManager.autoSellInterval = interval;
    }
}
