/*
 * Shows one tooltip panel for the upgrades UI and fills its label with the tooltip text of the
 * element under the pointer. SetupUI first waits for localization to finish initializing. It then
 * looks up the panel and label by name and hooks pointer-move and pointer-leave callbacks on the
 * document root. OnEnable and OnDisable add and remove those same callbacks again. On each pointer
 * move the panel is repositioned, and the code walks up from the event target to find text; the
 * panel is hidden when no text is found or when the pointer leaves the root.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UIElements;

public class UpgradesTooltip : MonoBehaviour
{
    [SerializeField] private UIDocument upgradesUI;
    private VisualElement tooltip;
    private VisualElement root;
    private Label tooltipLabel;
    private VisualElement hoveredGlobal;

    private void Start() => StartCoroutine(SetupUI());

    private IEnumerator SetupUI()
    {
        // If the document or its root is missing, the coroutine ends here and no callbacks are
        // ever registered, so the tooltip never appears.
        yield return LocalizationSettings.InitializationOperation;

        if (upgradesUI == null)
        {
            yield break;
        }

        VisualElement gameRoot = upgradesUI.rootVisualElement;

        if (gameRoot == null)
        {
            yield break;
        }

        // Q returns null when no element has the name; both pointer handlers then return without
        // doing anything.
        tooltip = gameRoot.Q<VisualElement>(name: "tooltip");
        tooltipLabel = gameRoot.Q<Label>(name: "tooltiplabel");
        root = gameRoot;

        root.RegisterCallback<PointerMoveEvent>(OnPointerMove);
        root.RegisterCallback<PointerLeaveEvent>(OnPointerExit);
    }

    /// <summary>
    /// Registers again what OnDisable removed; the first time, SetupUI registers once the root is found.
    /// </summary>
    private void OnEnable()
    {
        if (root == null)
        {
            return;
        }

        root.RegisterCallback<PointerMoveEvent>(OnPointerMove);
        root.RegisterCallback<PointerLeaveEvent>(OnPointerExit);
    }

    private void OnDisable()
    {
        if (root == null)
        {
            return;
        }

        root.UnregisterCallback<PointerMoveEvent>(OnPointerMove);
        root.UnregisterCallback<PointerLeaveEvent>(OnPointerExit);
    }

    private void OnPointerExit(PointerLeaveEvent evt)
    {
        if (tooltip == null)
        {
            return;
        }

        tooltip.style.display = DisplayStyle.None;
    }

    private void OnPointerMove(PointerMoveEvent evt)
    {
        if (tooltip == null)
        {
            return;
        }

        if (tooltipLabel == null)
        {
            return;
        }

        tooltip.style.position = Position.Absolute;
        // The panel stays at a fixed left of 265 and follows the pointer vertically; a pointer at
        // y = 300 puts the panel's top at 260.
        tooltip.style.left = 265;
        tooltip.style.top = evt.position.y - 40;

        string text = FindTooltipText(evt.target as VisualElement);

        if (!string.IsNullOrEmpty(text))
        {
            tooltip.style.display = DisplayStyle.Flex;
            tooltipLabel.text = text;
            return;
        }

        tooltip.style.display = DisplayStyle.None;
    }

    /// <summary>
    /// Returns the first non-empty tooltip on the way from the element up through its parents, so
    /// hovering a label inside a button shows the button's tooltip. The root itself is never
    /// checked, and the result is null when the walk reaches the root or the top.
    /// </summary>
    private string FindTooltipText(VisualElement element)
    {
        while (element != null && element != root)
        {
            if (!string.IsNullOrEmpty(element.tooltip))
            {
                return element.tooltip;
            }

            element = element.parent;
        }

        return null;
    }

    private void Update()
    {
        if (hoveredGlobal == null)
        {
            return;
        }

        if (tooltipLabel == null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(hoveredGlobal.tooltip))
        {
            tooltipLabel.text = hoveredGlobal.tooltip;
        }
    }
}
