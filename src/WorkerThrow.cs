/*
 * Enables GameManager's worker throw skill for any level above 0 and disables it otherwise.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/Worker/WorkerThrow")]
public class WorkerThrow : UpgradeLogic {
  public override void Execute(UpgradeState data) {
    GameObject.FindGameObjectWithTag("GameManager")
      .GetComponent<GameManager>()
      .WorkerThrowSkill = data.currentLevel > 0;
  }
}
