using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/Logic/Pollution/SuperPollution")]
public class SuperPollution : UpgradeLogic
{
    public UpgradeData ogData;
    public UpgradeData newData;
    public int generatorId;

    /// <summary>
    /// Running this logic leaves all game values unchanged.
    /// </summary>
    public override void Execute(UpgradeState data) {
        
    }
}
