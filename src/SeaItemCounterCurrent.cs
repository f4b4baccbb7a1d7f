/*
 * Item behavior asset that switches a sea item to counter-current movement at the set speed;
 * objects without SeaItem are ignored.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Behavior/SeaItemCounterCurrent")]
public class SeaItemCounterCurrent : ItemBehavior
{
    public float counterCurrentSpeed = 0.3f;

    public override void Execute(GameObject obj)
    {
        SeaItem seaItem = obj.GetComponent<SeaItem>();
        if (seaItem == null)
            return;

        seaItem.SetCounterCurrent(true, counterCurrentSpeed);
    }
}
