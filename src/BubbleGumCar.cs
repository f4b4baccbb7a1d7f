/*
 * Allows the game manager to spawn the bubble gum car only while the upgrade level is above zero.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/BubbleGum/BubbleGumCar")]
public class BubbleGumCar : UpgradeLogic
{
    public override void Execute(UpgradeState data)
    {
        GameObject go = GameObject.FindGameObjectWithTag("GameManager");
        go.GetComponent<GameManager>().canSpawnBubbleGumCar = data.currentLevel > 0;
    }
}
