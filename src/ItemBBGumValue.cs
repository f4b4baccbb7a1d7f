/*
 * Finds the item's data through the GameManager-tagged object and sets its bubble gum extra income
 * to level times value, so level 3 gives 3 by default.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/Item/ItemBBGumValue")]
public class ItemBBGumValue : UpgradeLogic {
  public int itemId;
  public int value = 1;

  public override void Execute(UpgradeState data) {
    var gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
    var index = gameManager.GetItemData(itemId);
    // An index of -1 means the id is not in the item list, so nothing is written.
    if (index == -1) {
      return;
    }

    gameManager.itemDatas[index].bubbleGumExtraIncome = data.currentLevel * value;
  }
}
