/*
 * Sets one worker's hover strength to 1 plus strengthPerLevel per level, so level 2 gives 2; an id
 * absent from workerInfos changes nothing.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/Worker/WorkerHoverStrength")]
public class WorkerHoverStrength : UpgradeLogic {
  public int workerId;
  public float strengthPerLevel = 0.5f;

  public override void Execute(UpgradeState data) {
    var gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
    if (!gameManager.workerInfos.TryGetValue(workerId, out var workerInfo)) {
      return;
    }

    workerInfo.hoverStrength = 1f + data.currentLevel * strengthPerLevel;
  }
}
