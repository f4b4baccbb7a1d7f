using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

// Purely visual: reacts to gum unlock state changes and plays a short fly-in
// and reveal on the gum UI. All unlock gameplay logic lives elsewhere.
public class BubbleGumUnlockEffect : MonoBehaviour
{
    // Sprite used for the little icon that flies to the gum display.
    [SerializeField] private Sprite gumIcon;

    /// <summary>
    /// Must be the document that contains both gum elements; TryGetElements keeps failing until it
    /// resolves.
    /// </summary>
    [SerializeField] private UIDocument currencyDocument;
    [SerializeField] private string gumSpriteElementName = "gumsprite";
    [SerializeField] private string gumElementName = "gum";
    [SerializeField] private float flyDuration = 0.8f;
    [SerializeField] private float iconSize = 64f;
    // Rise of the arc's apex above the straight line between source and goal.
    // Screen-space pixels.
    [SerializeField] private float arcHeight = 120f;
    // Offset added to the destination point; only x and y are used.
    [SerializeField] private Vector3 endGoalOffset = Vector3.zero;
    [SerializeField] private float revealDuration = 0.35f;

    /// <summary>
    /// Cached by TryGetElements; once all three are set they are never looked up again.
    /// </summary>
    private VisualElement _root;
    private VisualElement _gumSprite;
    private VisualElement _gum;
    /// <summary>
    /// Set by the first unlock notification so the deferred hide in HideGumOnStart cannot undo it.
    /// </summary>
    private bool _unlockStateApplied;
    /// <summary>
    /// The last state notified, and the source of one that came before the elements resolved.
    /// </summary>
    private bool _unlocked;
    private VisualElement _earlySource;
    private GameManager _gameManager;

    private void Start()
    {
        _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        // UI may not be ready yet when Start() runs; keep the gum hidden until
        // the unlock notification arrives.
        StartCoroutine(HideGumOnStart());
    }

    // Keep the gum hidden on first display (while its unlock state is loading),
    // but never override a state the GameManager notification applied first,
    // and show an unlock that came before the elements resolved.
    private IEnumerator HideGumOnStart()
    {
        while (!TryGetElements()) yield return null;

        // The notification may arrive while this coroutine is still waiting for the UI, and its
        // state must win.
        if (_unlockStateApplied) yield break;
        // An unlock that came before the elements resolved is shown now, with its fly-in when it
        // had a source; otherwise the gum is hidden.
        if (_unlocked && _earlySource != null && gumIcon != null)
            StartCoroutine(FlyToCounter(_earlySource));
        else
            SetGumVisible(_unlocked);
    }

    /// <summary>
    /// Expected to be called by the GameManager whenever the gum unlock state changes.
    /// </summary>
    public void OnUnlockStateChanged(bool unlocked)
    {
        _unlocked = unlocked;
        // The pending source is consumed once, so a later state change
        // without a new source simply shows the gum without the fly-in.
        VisualElement source = null;
        // The source is cleared even if the elements are not ready yet, so a fly-in is never
        // replayed on a later call.
        if (_gameManager != null)
        {
            source = _gameManager.PendingGumUnlockSource;
            _gameManager.PendingGumUnlockSource = null;
        }

        // Without the elements there is nothing to show, so the state is not marked as applied; it
        // is kept, with its source, for HideGumOnStart to apply once the elements resolve.
        if (!TryGetElements())
        {
            _earlySource = source;
            return;
        }

        _unlockStateApplied = true;

        if (!unlocked)
        {
            SetGumVisible(false);
            return;
        }

        // The fly-in needs both a start point and a sprite; otherwise the gum appears at once,
        // unscaled.
        if (source != null && gumIcon != null)
            StartCoroutine(FlyToCounter(source));
        else
            SetGumVisible(true);
    }

    private void SetGumVisible(bool visible)
    {
        Visibility visibility = visible ? Visibility.Visible : Visibility.Hidden;
        _gumSprite.style.visibility = visibility;
        _gum.style.visibility = visibility;
    }

    // A small gumIcon is created at the source element's center, travels in an
    // arc to the gum sprite while shrinking, and then the gum elements are
    // revealed with a back-eased scale.
    private IEnumerator FlyToCounter(VisualElement source)
    {
        // Everything stays hidden until the projectile reaches its goal, so
        // the icon reads as flying in rather than already being there.
        _gumSprite.style.visibility = Visibility.Hidden;
        _gum.style.visibility = Visibility.Hidden;

        VisualElement icon = new VisualElement();
        icon.style.position = Position.Absolute;
        icon.style.width = iconSize;
        icon.style.height = iconSize;
        icon.style.backgroundImage = new StyleBackground(gumIcon);
        icon.style.transformOrigin = new StyleTransformOrigin(new TransformOrigin(Length.Percent(50), Length.Percent(50)));
        // Decorative only - it must not eat pointer events.
        icon.pickingMode = PickingMode.Ignore;
        _root.Add(icon);
        // Topmost in draw order so it stays visible over the elements it
        // passes over en route.
        icon.BringToFront();

        // If there is no source element, fall back to the canvas center.
        Vector2 start;
        // Start is fixed at launch; only the goal is tracked as the layout changes.
        if (source != null)
            start = ElementCenter(source);
        else
            start = new Vector2(_root.worldBound.width / 2f, _root.worldBound.height / 2f);

        float elapsed = 0f;
        // With flyDuration at or below zero the loop is skipped and the reveal starts at once.
        while (elapsed < flyDuration)
        {
            elapsed += Time.deltaTime;
            // The clamp keeps the last frame exactly on the goal when deltaTime overshoots the
            // duration.
            float p = Mathf.Clamp01(elapsed / flyDuration);

            // Ease-in: accelerates toward the goal instead of cruising.
            float t = p * p;

            // The goal is re-read every frame in case the layout moves.
            Vector2 goal = ElementCenter(_gumSprite) + (Vector2)endGoalOffset;

            // Lerp uses the eased t while the arc and the shrink use the linear p. At p = 0.5, t =
            // 0.25: a quarter of the way along, at the full arcHeight of 120 px.
            Vector2 pos = Vector2.Lerp(start, goal, t);
            // Lift by a sine bump (Y-down, so subtract) to make an arc.
            pos.y -= Mathf.Sin(p * Mathf.PI) * arcHeight;

            // Offset by half the size because left/top address the corner, not the center.
            icon.style.left = pos.x - iconSize * 0.5f;
            icon.style.top = pos.y - iconSize * 0.5f;

            // Shrink as it closes in on the goal.
            float s = Mathf.Lerp(1f, 0.5f, p);
            icon.style.scale = new StyleScale(new Scale(new Vector2(s, s)));

            yield return null;
        }

        // Removed before the reveal so the icon and the gum are never drawn together.
        _root.Remove(icon);

        // A lock notified during the flight keeps the gum hidden.
        if (!_unlocked) yield break;

        yield return RevealGum();
    }

    private IEnumerator RevealGum()
    {
        TransformOrigin center = new TransformOrigin(Length.Percent(50), Length.Percent(50));
        _gumSprite.style.transformOrigin = center;
        _gum.style.transformOrigin = center;

        // Scale 0 first, so turning visibility on below shows nothing until the tween grows it.
        _gumSprite.style.scale = new StyleScale(new Scale(Vector2.zero));
        _gum.style.scale = new StyleScale(new Scale(Vector2.zero));
        // Made visible at scale 0, then grown by the tween below.
        _gumSprite.style.visibility = Visibility.Visible;
        _gum.style.visibility = Visibility.Visible;

        float elapsed = 0f;
        while (elapsed < revealDuration)
        {
            elapsed += Time.deltaTime;
            float p = Mathf.Clamp01(elapsed / revealDuration);
            float s = BackOut(p);
            StyleScale scale = new StyleScale(new Scale(new Vector2(s, s)));
            _gumSprite.style.scale = scale;
            _gum.style.scale = scale;
            yield return null;
        }

        // Snaps to exactly 1, also covering a revealDuration at or below zero, where the loop
        // never runs.
        _gumSprite.style.scale = new StyleScale(new Scale(Vector2.one));
        _gum.style.scale = new StyleScale(new Scale(Vector2.one));
    }

    /// <summary>
    /// Back-out ease: 0 at t = 0, 1 at t = 1, overshooting in between. For example, t = 0.8 gives
    /// about 1.046, a slight pop past full size.
    /// </summary>
    private static float BackOut(float t)
    {
        float over = t - 1f;
        return 1f + 2.70158f * over * over * over + 1.70158f * over * over;
    }

    // Resolves the currency document once, then caches the three elements.
    private bool TryGetElements()
    {
        // Only returns early once every element is cached; a partial result retries the whole
        // lookup.
        if (_gumSprite != null && _gum != null && _root != null) return true;

        if (currencyDocument == null) return false;
        _root = currencyDocument.rootVisualElement;
        if (_root == null) return false;
        _gumSprite = _root.Q<VisualElement>(gumSpriteElementName);
        _gum = _root.Q<VisualElement>(gumElementName);

        return _gumSprite != null && _gum != null;
    }

    private Vector2 ElementCenter(VisualElement element)
    {
        Rect bounds = element.worldBound;
        // worldBound is panel space, the same space used for the icon's left/top under _root.
        return new Vector2(bounds.x + bounds.width * 0.5f, bounds.y + bounds.height * 0.5f);
    }
}
