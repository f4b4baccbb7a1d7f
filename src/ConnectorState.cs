using UnityEngine;

public enum ConnectorState
{
    Locked, //Chưa mở khoá
    Unlocked, //Đã mở khoá (Nhưng nếu đây là node cuối thì là đã mua ngon rồi)
    /// <summary>
    /// Maxed means the next node was bought, not this one, so the connector state depends on its
    /// target.
    /// </summary>
    Maxed //Đã mua node KẾ TIẾP
}
