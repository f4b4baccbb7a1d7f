/*
 * Asks the game manager to make one item id always golden when the level is above zero, and to
 * clear that setting otherwise.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Item/GoldenTrash")]
public class GoldenTrash : UpgradeLogic
{
    public int itemId;
    private GameManager gameManager;
    public override void Execute(UpgradeState data)
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        bool always = data.currentLevel > 0;
        gameManager.SetItemAlwaysGolden(itemId, always);
    }
}
