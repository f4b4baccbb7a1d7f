using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/SeaSpot/LightningSpot")]
public class LightningSpot : SeaSpotLogic {
  /// <summary>
  /// Runs on a sea spot object and leaves it unchanged.
  /// </summary>
  public override void Execute(GameObject obj) {
  }
}
