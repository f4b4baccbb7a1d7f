using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/Item/ItemMagnetRadius")]
public class ItemMagnetRadius : UpgradeLogic {
  public float radiusPerLevel = 1f;

  /// <summary>
  /// Sets the extra magnet radius to level times step on the game manager, replacing the old value.
  /// </summary>
  public override void Execute(UpgradeState data) {
    GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>().ExtraItemMagnetRadius = data.currentLevel * radiusPerLevel;
  }
}
