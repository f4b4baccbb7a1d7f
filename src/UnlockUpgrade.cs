/*
 * Asks the UpgradesManager to unlock the configured upgrade on every execution, whatever the
 * level; with no upgrade assigned it does nothing.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/Logic/Pollution/UnlockUpgrade")]
public class UnlockUpgrade : UpgradeLogic
{
    public UpgradeData upgradeData;

    public override void Execute(UpgradeState data) {
        if (upgradeData == null) {
            return;
        }
        GameObject.FindGameObjectWithTag("UpgradeManager").GetComponent<UpgradesManager>().UnlockUpgrade(upgradeData);
    }
}
