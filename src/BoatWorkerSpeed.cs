/*
 * Sets the boat worker speed multiplier to 1 plus speedPerLevel for each level, so level 2 with
 * the default 0.5 gives 2.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Worker/BoatWorkerSpeed")]
public class BoatWorkerSpeed : UpgradeLogic
{
    public float speedPerLevel = 0.5f;

    public override void Execute(UpgradeState data)
    {
        GameObject go = GameObject.FindGameObjectWithTag("GameManager");
        go.GetComponent<GameManager>().boatWorkerSpeedMultiplier = 1f + data.currentLevel * speedPerLevel;
    }
}
