using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/Item/ItemMagnetSpeed")]
public class ItemMagnetSpeed : UpgradeLogic {
  public ItemMagnet magnetBehavior;
  public float speedPerLevel = 1f;

  /// <summary>
  /// Sets the magnet's extra speed to level times step, replacing the old value.
  /// </summary>
  public override void Execute(UpgradeState data) {
    // With no magnet behaviour assigned, nothing changes.
    if (magnetBehavior == null) return;
    magnetBehavior.extraSpeed = data.currentLevel * speedPerLevel;
  }
}
