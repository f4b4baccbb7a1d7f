/*
 * Scales one item's hover duration multiplier geometrically with the upgrade level; an id that
 * GetItemData cannot find leaves the data untouched.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/Item/ItemHoverDuration")]
public class ItemHoverDuration : UpgradeLogic {
  public int itemId;
  public float multiplierPerLevel = 0.9f;

  public override void Execute(UpgradeState data) {
    var gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
    var index = gameManager.GetItemData(itemId);
    if (index == -1) {
      return;
    }

    // The factor compounds instead of adding: 0.9 to the power of the level gives 0.81 at level 2
    // and exactly 1 at level 0.
    gameManager.itemDatas[index].hoverDurationMultiplier = Mathf.Pow(multiplierPerLevel, data.currentLevel);
  }
}
