/*
 * Unlocks worker teamwork through the tagged WorkerManager once the level is above 0; a level of 0
 * or below does nothing.
 */
using UnityEngine;
using GarbageGrowth;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/Worker/WorkerTeamwork")]
public class WorkerTeamwork : UpgradeLogic {
  public override void Execute(UpgradeState data) {
    if (data.currentLevel <= 0) {
      return;
    }

    GameObject.FindGameObjectWithTag("WorkerManager").GetComponent<WorkerManager>().UnlockWorkerTeamwork();
  }
}
