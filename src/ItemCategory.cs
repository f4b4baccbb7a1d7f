/// <summary>
/// Distinguishes normal items from diamond items with two enum values.
/// </summary>
public enum ItemCategory
{
    Normal,
    Diamond,
}
