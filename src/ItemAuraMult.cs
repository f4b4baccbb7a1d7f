/*
 * Overwrites the aura's extra money multiplier with level times multiplierPerLevel, so level 3
 * gives 1.5; with no aura assigned nothing happens.
 */
using UnityEngine;

[CreateAssetMenu(menuName="SkillTree/Logic/Item/ItemAuraMult")]
public class ItemAuraMult : UpgradeLogic {
  public ItemAura auraBehavior;
  public float multiplierPerLevel = 0.5f;

  public override void Execute(UpgradeState data) {
    if (auraBehavior == null) return;
    auraBehavior.extraMoneyMultiplier = data.currentLevel * multiplierPerLevel;
  }
}
