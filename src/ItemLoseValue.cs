/*
 * Starts the triggering item's value-loss timer for TimerDuration seconds, and ignores objects
 * without an Item.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "Items/Behavior/ItemLoseValue")]
public class ItemLoseValue : ItemBehavior {
    public float TimerDuration = 5f;

    public override void Execute(GameObject obj) {
        Item item = obj.GetComponent<Item>();
        if (item == null) {
            return;
        }
        item.StartLoseValue(TimerDuration);
    }
}
