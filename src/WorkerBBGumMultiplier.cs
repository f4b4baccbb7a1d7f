/*
 * Sets one worker's bubble gum multiplier to level times multiplier, so level 3 gives 6; a worker
 * id missing from workerInfos is skipped.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/Worker/WorkerBBGumMultiplier")]
public class WorkerBBGumMultiplier : UpgradeLogic {
  public int workerId;
  public int multiplier = 2;

  public override void Execute(UpgradeState data) {
    var gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
    if (!gameManager.workerInfos.TryGetValue(workerId, out var workerInfo)) {
      return;
    }

    workerInfo.BBGumMultiplier = data.currentLevel * multiplier;
  }
}
