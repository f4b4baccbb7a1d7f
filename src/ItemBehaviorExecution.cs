/// <summary>
/// Defines when an item's behavior is triggered
/// </summary>
public enum ItemBehaviorExecution
{
    /// <summary>
    /// Order is significant for serialized item data; add new triggers at the end.
    /// </summary>
    OnSpawn,        //Spawn item
    OnPickedUp,     //Worker picks up the item
    OnLanded,       //Item hits the ground after being pushed
    OnBin,          //Item goes into the bin
}
