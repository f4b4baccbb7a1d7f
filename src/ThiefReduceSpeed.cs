/*
 * Sets the thief speed divider to 1 plus dividerPerLevel per level, so level 4 gives 2 by default.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/Logic/Misc/ThiefReduceSpeed")]
public class ThiefReduceSpeed : UpgradeLogic
{
    public float dividerPerLevel = 0.25f;

    public override void Execute(UpgradeState data)
    {
        GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>().ThiefSpeedDivider = 1f + data.currentLevel * dividerPerLevel;
    }
}
