using UnityEngine;

public enum ConnectorState
{
    Locked, //Not unlocked yet
    Unlocked, //Unlocked (if this is the last node, it has been bought)
    /// <summary>
    /// Maxed means the next node was bought, not this one, so the connector state depends on its
    /// target.
    /// </summary>
    Maxed //The NEXT node was bought
}
