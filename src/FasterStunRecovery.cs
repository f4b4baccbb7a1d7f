/*
 * Sets the worker stop cooldown reduction to level times reductionPerLevel, so level 2 with the
 * default 0.25 gives 0.5 and level 0 gives none.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Worker/FasterStunRecovery")]
public class FasterStunRecovery : UpgradeLogic
{
    public float reductionPerLevel = 0.25f;

    public override void Execute(UpgradeState data)
    {
        GameObject go = GameObject.FindGameObjectWithTag("GameManager");
        go.GetComponent<GameManager>().workerStopCooldownReduction = data.currentLevel * reductionPerLevel;
    }
}
