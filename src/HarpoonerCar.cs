/*
 * Enables the hook car in the game manager when the upgrade level is above zero, and disables it
 * otherwise.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/SeaItem/HarpoonerCar")]
public class HarpoonerCar : UpgradeLogic
{
    private GameManager gameManager;
    public override void Execute(UpgradeState data)
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        gameManager.HookCarEnabled = data.currentLevel > 0;
    }
}
