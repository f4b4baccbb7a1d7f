/// <summary>
/// Định nghĩa thời điểm mà behavior của item được kích hoạt
/// </summary>
public enum ItemBehaviorExecution
{
    /// <summary>
    /// Order is significant for serialized item data; add new triggers at the end.
    /// </summary>
    OnSpawn,        //Spawn item
    OnPickedUp,     //Worker nhặt item
    OnLanded,       //Item chạm đất sau khi bị đẩy
    OnBin,          //Item dính vào rác,
}
