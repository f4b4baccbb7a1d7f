/*
 * Sets the fisherman speed multiplier to 1 plus speedPerLevel for each level, so level 4 with the
 * default 0.5 gives 3.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Worker/FishermanSpeed")]
public class FishermanSpeed : UpgradeLogic
{
    public float speedPerLevel = 0.5f;

    public override void Execute(UpgradeState data)
    {
        GameObject go = GameObject.FindGameObjectWithTag("GameManager");
        go.GetComponent<GameManager>().fishermanSpeedMultiplier = 1f + data.currentLevel * speedPerLevel;
    }
}
