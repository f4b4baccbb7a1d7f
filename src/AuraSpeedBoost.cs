/*
 * Applies a worker aura speed boost and a boost sprite to the game manager for positive levels.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Worker/AuraWorkerSpeed")]
public class AuraSpeedBoost : UpgradeLogic
{
    public float speedPerLevel = 2f;
    public Sprite boostSprite;
    private GameManager gameManager;

    public override void Execute(UpgradeState data)
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        // Level zero or below clears both the boost and the sprite override, so lowering the level
        // resets them.
        if (data.currentLevel <= 0)
        {
            gameManager.AuraSpeedBoost = 0f;
            gameManager.AuraBoostSpriteOverride = null;
            return;
        }

        // Level 3 with the default 2 gives a boost of 6.
        gameManager.AuraSpeedBoost = data.currentLevel * speedPerLevel;
        gameManager.AuraBoostSpriteOverride = boostSprite;
    }
}
