/*
 * Sets the fish thunder flag for levels above zero and passes the electric prefab and electrified
 * material to the game manager; both assets are written even at level zero.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Fish/FishThunder")]
public class FishThunder : UpgradeLogic
{
    public GameObject electricPrefab;
    public Material electrifiedMaterial;
    private GameManager gameManager;
    public override void Execute(UpgradeState data)
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        gameManager.FishThunder = data.currentLevel > 0;
        gameManager.FishThunderElectricPrefab = electricPrefab;
        gameManager.FishThunderElectrifiedMaterial = electrifiedMaterial;
    }
}
