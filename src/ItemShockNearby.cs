/*
 * Item behavior asset that starts a chain shock from the item it runs on by handing a ShockEffect
 * to the ItemBehaviorManager singleton. The starting item is in the visited set from the first
 * hop. The asset's radius, hop count, delay and visual settings are copied into the effect.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Behavior/ItemShockNearby")]
public class ItemShockNearby : ItemBehavior
{
    public GameObject ShockEffectPrefab;

    public float Radius = 5f;

    public int MaxShockedItems = 5;

    public float ChainDelay = 0.1f;

    public float ShockEffectLifetime = 2f;

    public override void Execute(GameObject obj)
    {
        Item item = obj.GetComponent<Item>();
        // An object without an Item, or a missing manager, ends the behavior with no shock.
        if (item == null)
            return; 

        if (ItemBehaviorManager.Instance == null)
            return;

        // First step of the chain: starts it and creates the effect the first time
        var first = new ItemBehaviorManager.ShockEffect
        {
            currentPosition  = obj.transform.position,
            visited          = new System.Collections.Generic.HashSet<Item>() { item },
            remainingHops    = MaxShockedItems,
            radius           = Radius,
            hopDelay         = ChainDelay,
            visualPrefab     = ShockEffectPrefab,
            visualLifetime   = ShockEffectLifetime
        };

        ItemBehaviorManager.Instance.AddShock(first);
    }
}
