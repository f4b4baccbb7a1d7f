/*
 * Sets the game manager's bin storage to 50 plus multiplier for each level, so level 4 with the
 * default 5 gives 70.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Bin/BinStorage")]
public class BinStorage : UpgradeLogic
{
    public int multiplier = 5;
    private GameManager gameManager;
    public override void Execute(UpgradeState data)
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        gameManager.BinStorage = 50 + data.currentLevel * multiplier;
    }
}
