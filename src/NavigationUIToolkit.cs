using System;
using System.Collections;
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UIElements;

/// <summary>
/// Pans and zooms the upgrade tree: dragging on "main" translates "container", the wheel scales
/// "mover", and "background" follows the pan at a reduced rate for parallax.
/// </summary>
public class NavigationUIToolkit : MonoBehaviour
{
    public UIDocument uIDocument;

    private float zoom = 1.0f;
    public float Zoom => zoom;

    public static event Action<float> OnZoomChanged;

    private VisualElement main;
    private VisualElement mover;
    private VisualElement container;
    private bool isMouseDown;

    // Bounds on how far the user can pan away from initial position (in pixels)
    public Vector2 panXBounds = new Vector2(-2000.0f, 2000.0f);
    public Vector2 panYBounds = new Vector2(-2000.0f, 2000.0f);

    // Running pan offset
    private float _panX;
    private float _panY;

    private VisualElement background;

    // Parallax strength. 0 = background moves with container (no parallax), 1 = background stays still,
    // values in between give the classic slower-background illusion.
    private const float ParallaxFactor = 0.1f;

    private void Start()
    {
        StartCoroutine(SetupUI());
    }

    private IEnumerator SetupUI()
    {
        // Wait for localization to be ready before interacting with the UI
        yield return LocalizationSettings.InitializationOperation;

        // Any missing document or element ends setup quietly, leaving pan and zoom unregistered;
        // "background" is optional and only checked when it is moved.
        if (uIDocument == null) yield break;

        VisualElement root = uIDocument.rootVisualElement;
        if (root == null) yield break;

        main = root.Q<VisualElement>("main");
        mover = root.Q<VisualElement>("mover");
        container = root.Q<VisualElement>("container");
        background = root.Q<VisualElement>("background");

        if (main == null) yield break;
        if (mover == null) yield break;
        if (container == null) yield break;

        // A pointer released outside "main" never delivers PointerUp here, so leaving "main" ends
        // the drag too; without it, dragging would resume on the next move without a press.
        main.RegisterCallback<PointerDownEvent>(evt => isMouseDown = true);
        main.RegisterCallback<PointerUpEvent>(evt => isMouseDown = false);
        main.RegisterCallback<PointerLeaveEvent>(evt => isMouseDown = false);
        main.RegisterCallback<PointerMoveEvent>(evt =>
        {
            if (isMouseDown) MoveUi(evt.deltaPosition);
        });

        main.RegisterCallback<WheelEvent>(evt =>
        {
            float scrollSensitivity = 25.0f;
            // Scrolling one 25-unit notch down raises zoom by 1.0; the result is held to 0.2..4.0
            // so the tree can neither invert nor grow without limit.
            zoom = Mathf.Clamp(zoom + (-evt.delta.y / scrollSensitivity), 0.2f, 4.0f);
            mover.style.scale = new Scale(new Vector3(zoom, zoom, 0));
            OnZoomChanged?.Invoke(zoom);
        });
    }

    private void MoveUi(Vector3 deltaPos)
    {
        // Dividing by zoom keeps content under the cursor: at zoom 2, a 10 px drag adds 5 to the
        // pan.
        _panX += deltaPos.x / zoom;
        _panY += deltaPos.y / zoom;

        _panX = Mathf.Clamp(_panX, panXBounds.x, panXBounds.y);
        _panY = Mathf.Clamp(_panY, panYBounds.x, panYBounds.y);

        // Rounding to whole pixels avoids blurry sub-pixel rendering of the tree.
        container.style.translate = new Translate(Mathf.Round(_panX), Mathf.Round(_panY));

        if (background != null)
        {
            // With a factor of 0.1, a pan of 500 moves the background only 50.
            float bgX = _panX * ParallaxFactor;
            float bgY = _panY * ParallaxFactor;
            background.style.translate = new Translate(Mathf.Round(bgX), Mathf.Round(bgY));
        }
    }

    private void Update()
    {
    }
}
