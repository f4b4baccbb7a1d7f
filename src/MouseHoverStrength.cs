/*
 * Sets the mouse hover value to a base of 1 plus strengthPerLevel per level, so level 2 gives 3 by
 * default.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/Logic/Mouse/MouseHoverStrength")]
public class MouseHoverStrength : UpgradeLogic
{
    public float strengthPerLevel = 1f;

    public override void Execute(UpgradeState data)
    {
        GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>().MouseHoverValue = 1f + data.currentLevel * strengthPerLevel;
    }
}
