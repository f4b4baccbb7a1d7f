using UnityEngine;

[CreateAssetMenuAttribute(menuName="SkillTree/Logic/SeaSpot/LightningSpot")]
public class LightningSpot : SeaSpotLogic {
  /// <summary>
  /// Strikes the bag that landed on the spot: it is electrified as the thunder does and sold at once
  /// at the nearest pickup.
  /// </summary>
  public override void Execute(GameObject obj) {
    GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
    SeaItem item = obj.GetComponent<SeaItem>();
    item.SetElectrified(gameManager.FishThunderElectricPrefab, gameManager.FishThunderElectrifiedMaterial, true);
    GameObject.FindGameObjectWithTag("SeaManager").GetComponent<SeaManager>().SellSeaItemToNearestPickup(item);
  }
}
