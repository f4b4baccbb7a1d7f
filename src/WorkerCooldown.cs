/*
 * Sets one worker's cooldown reduction to level times multiplier, so level 4 gives 0.2, when the
 * worker id exists in workerInfos.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/Worker/WorkerCooldown")]
public class WorkerCooldown : UpgradeLogic {
  public int workerId;
  public float multiplier = 0.05f;

  public override void Execute(UpgradeState data) {
    var gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
    if (!gameManager.workerInfos.TryGetValue(workerId, out var workerInfo)) {
      return;
    }

    workerInfo.workerReduceCooldown = data.currentLevel * multiplier;
  }
}
