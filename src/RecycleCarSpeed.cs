/*
 * Sets the recycle car speed divider to 1 plus speedPerLevel per level, so level 0 keeps 1 and
 * level 4 gives 3.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/Logic/Misc/RecycleCarSpeed")]
public class RecycleCarSpeed : UpgradeLogic
{
    public float speedPerLevel = 0.5f;

    public override void Execute(UpgradeState data)
    {
        GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>().recycleCarSpeedDivider = 1f + data.currentLevel * speedPerLevel;
    }
}
