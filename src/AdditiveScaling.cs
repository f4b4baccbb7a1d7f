/*
 * Writes an additive income value for one item id, into either the sea item data or the regular
 * item data depending on seaItem; an id that is not found (index -1) is ignored.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "SkillTree/Logic/Income/AdditiveScaling")]
public class AdditiveScaling : UpgradeLogic
{
    public float multiplier = 10;
    public int itemId;
    public bool seaItem;
    public override void Execute(UpgradeState data)
    {
        GameManager gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        // Starts at 100 and grows by the rounded multiplier per level, so level 3 with the default
        // 10 gives 130.
        int addedIncome = 100 + data.currentLevel * Mathf.RoundToInt(multiplier);
        if (seaItem)
        {
            int index = gameManager.GetSeaItemData(itemId);
            if (index != -1)
            {
                gameManager.seaItemDatas[index].additiveIncome = addedIncome;
            }
        }
        else
        {
            int index = gameManager.GetItemData(itemId);
            if (index != -1)
            {
                gameManager.itemDatas[index].additiveIncome = addedIncome;
            }
        }
    }
}
