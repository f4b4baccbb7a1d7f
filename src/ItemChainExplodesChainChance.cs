/*
 * Overwrites the chain-explosion behavior's extra chain chance with level times chancePerLevel, so
 * level 3 gives 15 by default; with no behavior assigned nothing happens.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/Item/ItemChainExplodesChainChance")]
public class ItemChainExplodesChainChance : UpgradeLogic {
  public ItemChainExplodes chainBehavior;
  public int chancePerLevel = 5;

  public override void Execute(UpgradeState data) {
    if (chainBehavior == null) return;
    chainBehavior.extraChainChance = data.currentLevel * chancePerLevel;
  }
}
