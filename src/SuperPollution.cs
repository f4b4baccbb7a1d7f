using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/Logic/Pollution/SuperPollution")]
public class SuperPollution : UpgradeLogic
{
    public UpgradeData ogData;
    public UpgradeData newData;
    public int generatorId;

    /// <summary>
    /// From level 1 on, the shop card of the old generator becomes the new one and the old
    /// generators are removed.
    /// </summary>
    public override void Execute(UpgradeState data) {
        if (data.currentLevel < 1) return;
        GameObject.FindGameObjectWithTag("UpgradeManager").GetComponent<UpgradesManager>().SwapUpgradeData(ogData, newData);
        GameObject.FindGameObjectWithTag("GeneratorManager").GetComponent<GeneratorManager>().DespawnAll(generatorId);
    }
}
