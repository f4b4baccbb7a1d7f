/*
 * Sets one sea item's extra special probability to level times probabilityPerLevel, so level 3
 * gives 15 by default.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/Logic/SeaItem/SpecialSeaItemProba")]
public class SpecialSeaItemProba : UpgradeLogic {
  public int seaItemId;
  public float probabilityPerLevel = 5f;

  public override void Execute(UpgradeState data) {
    var gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
    var index = gameManager.GetSeaItemData(seaItemId);
    // An index of -1 means the sea item id is unknown, so nothing is written.
    if (index == -1) {
      return;
    }

    gameManager.seaItemDatas[index].extraSpecialProbability = data.currentLevel * probabilityPerLevel;
  }
}
