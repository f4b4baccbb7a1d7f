/*
 * Overwrites the split behavior's extra split chance with level times chancePerLevel, so level 3
 * gives 15; with no behavior assigned nothing happens.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/Item/ItemSplitChance")]
public class ItemSplitChance : UpgradeLogic {
  public ItemSplit splitBehavior;
  public int chancePerLevel = 5;

  public override void Execute(UpgradeState data) {
    if (splitBehavior == null) return;
    splitBehavior.extraSplitChance = data.currentLevel * chancePerLevel;
  }
}
