/*
 * Item behavior asset that, after a successful chance roll, queues copies of a prefab through the
 * ItemBehaviorManager singleton. Each copy carries a share of the source item's money and gum
 * values. Bonuses are held in the extra fields and cleared by ResetExtraValues.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "Items/Behavior/ItemSplit")]
public class ItemSplit : ItemBehavior
{
    public GameObject splittedItem;

    public int count = 2;

    public int splitPercentage = 50;

    public int splitChance = 100;

    public bool playSound = true;

    public int extraSplitChance = 0;
    public int extraCount = 0;
    public override void ResetExtraValues()
    {
        extraSplitChance = 0;
        extraCount = 0;
    }

    /// <summary>
    /// Random.Range(0, 100) yields 0 to 99, so splitChance 30 plus extraSplitChance 10 splits on
    /// rolls 0 to 39, a 40 percent chance; totals of 100 or more always split.
    /// </summary>
    public override void Execute(GameObject obj)
    {
        Item item = obj.GetComponent<Item>();
        if (item == null)
            return;

        // Split chance
        if (Random.Range(0, 100) >= splitChance + extraSplitChance)
            return;

        if (ItemBehaviorManager.Instance == null)
            return;

        // Split sound
        if (playSound)
            ItemBehaviorManager.Instance.PlaySplitSound();

        // Scaled values
        int scaledMoney = Mathf.RoundToInt(item.moneyValue * (splitPercentage / 100f));
        // Each copy gets the same scaled amount: with splitPercentage 50 and a moneyValue of 30,
        // each copy carries 15.
        int scaledGum   = Mathf.RoundToInt(item.gumValue * (splitPercentage / 100f));

        // Every copy shares one spawn point one unit above the source item.
        Vector3 spawnPosition = obj.transform.position + new Vector3(0, 1f, 0);
        int total = count + extraCount;
        for (int i = 0; i < total; i++)
        {
            ItemBehaviorManager.Instance.QueueSplitSpawn(
                splittedItem,
                spawnPosition,
                scaledMoney,
                scaledGum
            );
        }
    }
}
