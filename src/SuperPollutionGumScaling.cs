/*
 * Sets one item's super pollution gum bonus to 100 plus level times the rounded multiplier, so
 * level 3 gives 130 by default; unknown ids are skipped.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/Logic/Pollution/SuperPollutionGumScaling")]
public class SuperPollutionGumScaling : UpgradeLogic {
  public int itemId;
  public float multiplier = 10f;

  public override void Execute(UpgradeState data) {
    var gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
    var index = gameManager.GetItemData(itemId);
    int value = 100 + data.currentLevel * Mathf.RoundToInt(multiplier);
    if (index != -1) {
      gameManager.itemDatas[index].superPollutionGumBonus = value;
    }
  }
}
