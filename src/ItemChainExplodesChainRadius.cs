/*
 * Overwrites the chain-explosion behavior's extra chain radius with level times radiusPerLevel, so
 * level 3 gives 1.5; with no behavior assigned nothing happens.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/Item/ItemChainExplodesChainRadius")]
public class ItemChainExplodesChainRadius : UpgradeLogic {
  public ItemChainExplodes chainBehavior;
  public float radiusPerLevel = 0.5f;

  public override void Execute(UpgradeState data) {
    if (chainBehavior == null) return;
    chainBehavior.extraChainRadius = data.currentLevel * radiusPerLevel;
  }
}
