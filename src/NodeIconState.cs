/// <summary>
/// Names four node icon states: not enough, buyable, maxed, locked.
/// </summary>
public enum NodeIconState
{
    NotEnough,
    CanBuy,
    Maxed,
    NotUnlocked
}
