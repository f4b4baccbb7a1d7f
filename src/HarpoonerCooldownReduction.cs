/*
 * Sets the harpooner cooldown reduction to level times reductionPerLevel, so level 4 with the
 * default 0.25 gives 1 and level 0 gives none.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/SeaItem/HarpoonerCooldownReduction")]
public class HarpoonerCooldownReduction : UpgradeLogic
{
    public float reductionPerLevel = 0.25f;

    public override void Execute(UpgradeState data)
    {
        GameObject go = GameObject.FindGameObjectWithTag("GameManager");
        go.GetComponent<GameManager>().harpoonerCooldownReduction = data.currentLevel * reductionPerLevel;
    }
}
