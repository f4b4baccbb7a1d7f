/*
 * Overwrites the explosion behavior's extra recycle car speed with level times speedPerLevel, so
 * level 2 gives 2; with no behavior assigned nothing happens.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/Item/ItemExplodesRecycleCarSpeed")]
public class ItemExplodesRecycleCarSpeed : UpgradeLogic {
  public ItemExplodes explodesBehavior;
  public float speedPerLevel = 1f;

  public override void Execute(UpgradeState data) {
    if (explodesBehavior == null) return;
    explodesBehavior.extraRecycleCarSpeed = data.currentLevel * speedPerLevel;
  }
}
