/*
 * Enables fish auto-targeting on the game manager when the upgrade level is above zero, and
 * disables it otherwise.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Fish/FishAutoTargeting")]
public class FishAutoTargeting : UpgradeLogic
{
    private GameManager gameManager;
    public override void Execute(UpgradeState data)
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        gameManager.FishAutoTargeting = data.currentLevel > 0;
    }
}
