/*
 * Sets GameManager's extra worker storage to level times storagePerLevel, so level 3 gives 15 by
 * default.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/Worker/WorkerStorage")]
public class WorkerStorage : UpgradeLogic {
  public int storagePerLevel = 5;

  public override void Execute(UpgradeState data) {
    GameObject.FindGameObjectWithTag("GameManager")
      .GetComponent<GameManager>()
      .ExtraWorkerStorage = data.currentLevel * storagePerLevel;
  }
}
