/// <summary>
/// Chooses between two pickup targets: items or trash bags.
/// </summary>
public enum PickupTarget
{
    Items,
    TrashBags
}
