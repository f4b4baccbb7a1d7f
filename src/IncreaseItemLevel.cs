/*
 * Passes extra levels for another upgrade to the upgrades manager, together with the target
 * upgradeData and extraLevelLayer. The amount is level times multiplier, so level 3 with the
 * default 1 passes 3.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Item/IncreaseItemLevel")]
public class IncreaseItemLevel : UpgradeLogic
{
    public int multiplier = 1;
    public UpgradeData upgradeData;
    private UpgradesManager upgradesManager;
    public int extraLevelLayer;
    public override void Execute(UpgradeState data)
    {
        upgradesManager = GameObject.FindGameObjectWithTag("UpgradeManager").GetComponent<UpgradesManager>();
        upgradesManager.AddExtraLevel(upgradeData, data.currentLevel * multiplier, extraLevelLayer);
    }
}
