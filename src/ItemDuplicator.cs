/*
 * Sets one item's duplicate percent to level times multiplier, so level 3 gives 30 by default,
 * after a GetItemData lookup; an index of -1 leaves all data unchanged.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/Item/ItemDuplicator")]
public class ItemDuplicator : UpgradeLogic {
  public int itemId;
  public int multiplier = 10;

  public override void Execute(UpgradeState data) {
    var gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
    var index = gameManager.GetItemData(itemId);
    if (index != -1) {
      gameManager.itemDatas[index].duplicatePercent = data.currentLevel * multiplier;
    }
  }
}
