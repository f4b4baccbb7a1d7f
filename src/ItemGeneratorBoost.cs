/*
 * Whenever triggered, passes a fixed duration and speed multiplier to the manager's generator
 * boost, and does nothing if no manager instance exists.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Behavior/ItemGeneratorBoost")]
public class ItemGeneratorBoost : ItemBehavior {
    public float speedMultiplier = 2f;
    public float duration = 10f;

    public override void Execute(GameObject obj) {
        if (ItemBehaviorManager.Instance == null) {
            return;
        }
        ItemBehaviorManager.Instance.RefreshGeneratorBoost(duration, speedMultiplier);
    }
}
