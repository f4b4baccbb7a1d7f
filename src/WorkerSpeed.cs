/*
 * Sets one worker's extra speed to level times speedPerLevel, so level 4 gives 2; an id absent
 * from workerInfos changes nothing.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/Worker/WorkerSpeed")]
public class WorkerSpeed : UpgradeLogic {
  public int workerId;
  public float speedPerLevel = 0.5f;

  public override void Execute(UpgradeState data) {
    var gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
    if (!gameManager.workerInfos.TryGetValue(workerId, out var workerInfo)) {
      return;
    }

    workerInfo.extraSpeed = data.currentLevel * speedPerLevel;
  }
}
