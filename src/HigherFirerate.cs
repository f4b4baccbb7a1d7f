using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Misc/HigherFirerate")]
public class HigherFirerate : UpgradeLogic
{
    public int itemId;
    public override void Execute(UpgradeState data)
    {
    }
}
