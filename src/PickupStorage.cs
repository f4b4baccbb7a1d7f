/*
 * Sets pickup storage to a base of 10 plus multiplier per level, so level 3 with the default of 5
 * gives 25.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/Logic/PickupStorage")]
public class PickupStorage : UpgradeLogic
{
    GameManager gameManager;
    public int multiplier = 5;

    public override void Execute(UpgradeState data)
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

        gameManager.PickupStorage = 10 + data.currentLevel * multiplier;
    }
}
