/*
 * Writes level times multiplier into one slot of an item's multiplier list, with the slot chosen
 * by multiplierLayer, so level 3 gives 6 by default.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/Item/ItemMultiplier")]
public class ItemMultiplier : UpgradeLogic {
  GameObject gameManager;

  public int itemId;
  public int multiplierLayer;
  public int multiplier = 2;

  public override void Execute(UpgradeState data) {
    gameManager = GameObject.FindGameObjectWithTag("GameManager");
    var gameManagerScript = gameManager.GetComponent<GameManager>();
    var index = gameManagerScript.GetItemData(itemId);
    if (index != -1) {
      var list = gameManagerScript.itemDatas[index].multipliers;
      // A layer at or past the list's Count is skipped; this method never grows the list.
      if (multiplierLayer < list.Count) {
        list[multiplierLayer] = data.currentLevel * multiplier;
      }
    }
  }
}
