using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Bucket for UI data per upgrade
/// </summary>
public class UpgradeButtonUIData
{
    public Button button;
    public Label cost;
    public Label name;
    public VisualElement mainicon;
    public Label currentLevel;
    public VisualElement lockPanel;
    /// <summary>
    /// Holds the handler registered on this button, so that same delegate can be unregistered.
    /// </summary>
    public EventCallback<PointerDownEvent> clickCallback;
}
