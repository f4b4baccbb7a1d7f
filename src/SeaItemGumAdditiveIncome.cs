/*
 * Writes a gum additive income of 100 plus level times the rounded multiplier into either a sea
 * item's data or an item's data, chosen by the seaItem flag.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "SkillTree/Logic/SeaItem/SeaItemGumAdditiveIncome")]
public class SeaItemGumAdditiveIncome : UpgradeLogic
{
    public float multiplier = 100f;
    public bool seaItem = true;
    public int itemId;
    public override void Execute(UpgradeState data)
    {
        GameManager gameManagerScript = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        // The multiplier is rounded to an int before scaling, so 100 at level 2 gives 300, and a
        // fractional multiplier loses its fraction.
        int value = 100 + data.currentLevel * Mathf.RoundToInt(multiplier);

        // The same itemId is looked up in the sea item list here and in the item list below.
        if (seaItem) {
            var index = gameManagerScript.GetSeaItemData(itemId);
            if (index != -1)
            {
                gameManagerScript.seaItemDatas[index].gumAdditiveIncome = value;
            }
            // Returning here keeps the sea item path from also writing into the item list.
            return;
        }
        var itemIndex = gameManagerScript.GetItemData(itemId);
        if (itemIndex != -1)
        {
            gameManagerScript.itemDatas[itemIndex].gumAdditiveIncome = value;
        }
    }
}
