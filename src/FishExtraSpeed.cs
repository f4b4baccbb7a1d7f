/*
 * Sets the fish current boost multiplier to 1 plus boostPerLevel for each level, so level 2 with
 * the default 0.5 gives 2.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/Logic/Fish/FishExtraSpeed")]
public class FishExtraSpeed : UpgradeLogic
{
    public float boostPerLevel = 0.5f;
    public override void Execute(UpgradeState data)
    {
        GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>().fishCurrentBoostMultiplier = 1 + data.currentLevel * boostPerLevel;
    }
}
