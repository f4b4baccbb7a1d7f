/*
 * Base for item behavior assets: subclasses implement Execute for the triggering object and may
 * zero their bonus fields, which ResetAllExtraValues does for every loaded instance before the
 * first scene loads.
 */
using UnityEngine;

public abstract class ItemBehavior : ScriptableObject {
    public ItemBehaviorExecution executionTiming;
    public abstract void Execute(GameObject obj);

    public virtual void ResetExtraValues() { }

    // reset extra values when the game starts
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void ResetAllExtraValues() {
        ItemBehavior[] behaviors = Resources.FindObjectsOfTypeAll<ItemBehavior>();
        foreach (ItemBehavior behavior in behaviors) {
            behavior.ResetExtraValues();
        }
    }
}
