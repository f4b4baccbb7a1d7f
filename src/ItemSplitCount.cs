/*
 * Overwrites the split behavior's extra count with level times countPerLevel, so level 2 gives 2;
 * with no behavior assigned nothing happens.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/Item/ItemSplitCount")]
public class ItemSplitCount : UpgradeLogic {
  public ItemSplit splitBehavior;
  public int countPerLevel = 1;

  public override void Execute(UpgradeState data) {
    if (splitBehavior == null) return;
    splitBehavior.extraCount = data.currentLevel * countPerLevel;
  }
}
