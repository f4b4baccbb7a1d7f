/// <summary>
/// Lists four icon kinds: add, increase, multiplier and percentage.
/// </summary>
public enum IconType
{
    Add,
    Increase,
    Multiplier,
    Percentage,
}
