/*
 * Sets one item's income to level times multiplier, looking the item up in the GameManager-tagged
 * object on every call; an index of -1 means the id is unknown and nothing changes.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/Logic/Item/PaperIncome")]
public class ItemIncome : UpgradeLogic
{
    /// <summary>
    /// Reassigned at the start of every Execute, so no call depends on the value left by an earlier
    /// one.
    /// </summary>
    GameObject gameManager;



    public int multiplier = 1;
    public int itemId;

    public override void Execute(UpgradeState data)
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManager");
        var gameManagerScript = gameManager.GetComponent<GameManager>();
        var index = gameManagerScript.GetItemData(itemId);
        if (index != -1)
        {
            gameManagerScript.itemDatas[index].income = data.currentLevel * multiplier;
        }
    }
}
