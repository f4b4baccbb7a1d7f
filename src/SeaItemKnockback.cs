/*
 * Item behavior asset that pushes every other active sea item within the radius away from the
 * triggering item, along the offset from it.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Behavior/SeaItemKnockback")]
public class SeaItemKnockback : ItemBehavior
{
    public float radius = 4f;

    public float pushForce = 6f;

    public override void Execute(GameObject obj)
    {
        SeaItem selfItem = obj.GetComponent<SeaItem>();
        if (selfItem == null)
            return;

        Vector3 origin = obj.transform.position;
        // Squared distances avoid a square root: radius 4 gives 16, so an item 3 units away (9) is
        // pushed.
        float r2 = radius * radius;

        for (int i = SeaItem.Active.Count - 1; i >= 0; i--)
        {
            SeaItem other = SeaItem.Active[i];
            if (other == null || other == selfItem)
                continue;

            Vector3 dir = other.transform.position - origin;
            if (dir.sqrMagnitude > r2)
                continue;

            other.ApplyKnockback(dir, pushForce);
        }
    }
}
