/*
 * Overwrites the aura's extra radius with level times radiusPerLevel, so level 4 gives 2; with no
 * aura assigned nothing happens.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/Item/ItemAuraRadius")]
public class ItemAuraRadius : UpgradeLogic {
  public ItemAura auraBehavior;
  public float radiusPerLevel = 0.5f;

  public override void Execute(UpgradeState data) {
    if (auraBehavior == null) return;
    auraBehavior.extraRadius = data.currentLevel * radiusPerLevel;
  }
}
