/*
 * Unlocks bubble gum angel auto-fire in the game manager whenever the upgrade level is above zero,
 * and locks it otherwise.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/BubbleGum/BBGumAngelAutoFire")]
public class BBGumAngelAutoFire : UpgradeLogic
{
    public override void Execute(UpgradeState data)
    {
        GameObject go = GameObject.FindGameObjectWithTag("GameManager");
        go.GetComponent<GameManager>().bbGumAngelAutoFireUnlocked = data.currentLevel > 0;
    }
}
