using System;
using System.Collections;
using DG.Tweening;
using DG.Tweening.Core;
using Lean.Pool;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;

/// <summary>
/// It's a game object that can be grabbed, thrown, and stopped.
/// </summary>
[RequireComponent(typeof(Grabbable))]
public class Item : MonoBehaviour
{
    public int id;
    public int ItemSizeInBin = 1; // Default size of the item in the bin
    public MMF_Player dragFeedback;

    public Vector3 _workerOffset = Vector3.zero;
    public Grabbable grabbable;

    // Public getter exposing SpriteRenderer to other systems.
    // `_spriteRenderer` is populated in Awake so it's available at Initialize() time.
    public SpriteRenderer SpriteRenderer => _spriteRenderer;

    public int moneyValue = 1; // value of the item, can be used for scoring or other purposes
    public float stopAtY; // y value at which the item stops its arc trajectory and becomes grabbable again.
    public int gumValue;
    public bool isSuperPollution;
    public ItemBehavior ItemBehaviourData;

    // The arc is simulated without physics, using _simGravity as the downward acceleration.
    private Vector2 _simVelocity = Vector2.zero; // velocity used to simulate the arc trajectory of items that are being thrown
    [SerializeField]
    private float _simGravity = 17.15f; // gravity used to simulate the arc trajectory of items that are being thrown
    private bool _simActive = false; // whether the item is currently simulating its arc trajectory

    private SpriteRenderer _spriteRenderer;
    private Transform _spriteTransform;
    private bool _animatorEnabledBeforeSea = true;

    public bool _hasStopped = false; // whether the item has stopped moving or not
    private bool _lifetimeActive = false;
    private float _lifetimeFadeAt;
    private const float LifetimeFadeDuration = 0.25f;

    private bool _arcVisualRotationActive = false;
    private float _arcVisualRotationElapsed = 0f;
    private float _arcVisualRotationDuration = 0f;
    private float _arcVisualRotationStart = 0f;
    private float _arcVisualRotationDegrees = 0f;

    private GameManager gameManager;

    private Coroutine _glitterCoroutine;

    private bool _loseValueActive = false;
    private float _loseValueStartTime;
    private float _loseValueDuration;
    private int _loseValueStart;
    private int _loseValueEnd;

    private Coroutine _delayStopCoroutine;
    private bool _stopSuppressed = false; // when true, the arc doesn't stop when reaching stopAtY. Cleared by DelayStopAt's coroutine after its delay elapses.

    public bool isGolden = false;
    public bool isDiamond = false;
    public ItemCategory category = ItemCategory.Normal;

    [SerializeField] private Sprite goldenSprite;
    [SerializeField] private GameObject goldenGlitter;
    [SerializeField] private Sprite gumSprite;
    [SerializeField] private Sprite gumGoldenSprite;
    [SerializeField] private Material diamondMaterial; // The diamond model applies this material.
    private Sprite _originalSprite;
    private Material _originalMaterial;

    // The bin this item is flying to, if any.
    public Bin targetBin;
    public bool binClaimed = false; // set true when it is known targetBin will accept; prevents the worker from retargeting on arrival.

    // BubbleGum state.
    public bool isBubbleGum = false;
    private bool _isBubbleGumTriggered = false;

    private PixelArtShadow pixelArtShadow;
    private Vector3 defaultPixelArtShadowOffset;
    private Animator _animator;
    private bool _worldHidden = false;
    private bool _throwHidden = false;

    [SerializeField] private bool isSuperTrash;
    [SerializeField] private GameObject hoverSuperTrashText; // Idle Text Animated
    [SerializeField] private float hoverDurationSuperTrash = 5f; // duration of hover required to destroy the super trash
    private float _hoverTimer;
    private bool _isHovering = false;
    private GameObject _hoverTextInstance;
    private TMP_Text[] _hoverTMPTexts;
    private int _lastHoverTextTenths = -1;

    private Transform[] _cachedChildTransforms;

    private int _defaultSortingLayerID;
    private int _defaultSortingOrder;

    public bool _dragFeedbackPlayed = false;

    private bool _firstSpawn = true; // True until Start() fires the first time. OnEnable reads this to skip visual reset since Awake already initialized.

    private bool _binFlightActive = false;
    private bool _binFlightGoingUp = true;
    private float _binFlightElapsed = 0f;
    private float _binFlightTotalElapsed = 0f;
    private Vector3 _binFlightStart;
    private Vector3 _binFlightPeak;
    private Vector3 _binFlightTarget;
    private float _binFlightRotDir = 1f;
    private bool _binFlightVisual = true;
    private bool _binDespawnPrecleaned = false;
    private const float _binFlightUpDuration = 0.4f;
    private const float _binFlightDownDuration = 0.5f;

    // ===== Golden Glitter toggle =====
    private const bool SpawnGoldenGlitter = false;

    private int _defaultMoneyValue;
    private int _defaultGumValue;
    private ItemBehavior _defaultBehaviour;

    // Hover fanfare: ~1s flash on the item when a worker hover charge completes 'isHoverReady'.
    private DG.Tweening.Tween _hoverFinishFlash;
    private bool _hoverFinishFlashPlayed = false;
    private const float _hoverFinishFlashDuration = 1f;

    // Hover idle motion: per-item wind shake + smooth fill-up breathe. Purely visual, scoped to
    // the child sprite's LOCAL rotation/scale so it coexists with the bin flight (which moves
    // the root transform) without conflict. Gated behind isSuperTrash — a plain trash hover shows
    // no extra motion.
    private const float _hoverShakeAngle = 6f;      // peak tilt, degrees
    private const float _hoverShakeSpeed = 22f;     // radians/sec; multiplied by the number of hoverers
    private const float _hoverBreatheScale = 0.03f; // slight uniform scale swell, in tandem with shake speed
    private const float _hoverBreatheSpeed = 8f;    // radians/sec; multiplied by the number of hoverers
    private const float _hoverPopYScale = 0.8f;     // extra height multiplier at the start of the shake, applied on top of the smooth breathe — fades to 0 over _hoverPopDuration
    private const float _hoverPopDuration = 0.25f;  // seconds the first-hover pop runs before fading out
    private float _hoverPopTimer = 0f;              // counts down from _hoverPopDuration, driving the Y-scale pop

    public int EntitiesHoverCount
    {
        get { return grabbable.EntitiesHoverCount; }
    }

    private void Awake()
    {
        stopAtY = UnityEngine.Random.Range(-5f, 4f);
        _defaultMoneyValue = moneyValue;
        _defaultGumValue = gumValue;
        // The defaults are read in Awake, before any change, so OnEnable can restore them on every
        // reuse.
        _defaultBehaviour = ItemBehaviourData; // Captured here so later changes survive across pool reuse of this GameObject.
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        _cachedChildTransforms = GetComponentsInChildren<Transform>(true);

        if (grabbable == null)
        {
            grabbable = GetComponent<Grabbable>();
        }

        // Grabbable asks this item whether a hover has finished charging. Plain trash always
        // reports ready.
        grabbable.IsHoverReadyDelegate = IsHoverReady;
        grabbable.OnHoverStarted += OnGrabbableHoverStarted;
        grabbable.OnHoverStopped += OnGrabbableHoverStopped;

        _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        _spriteTransform = _spriteRenderer.transform;
        _originalSprite = _spriteRenderer.sprite;
        _originalMaterial = _spriteRenderer.sharedMaterial;
        _defaultSortingLayerID = _spriteRenderer.sortingLayerID;
        _defaultSortingOrder = _spriteRenderer.sortingOrder;
        _animator = GetComponentInChildren<Animator>();

        pixelArtShadow = GetComponentInChildren<PixelArtShadow>();
        defaultPixelArtShadowOffset = pixelArtShadow.offset;
    }

    private void Start()
    {
        _firstSpawn = false;

        grabbable.isGrabbable = true;
        StartLifetime();

        gameManager.AddItem(transform.gameObject);

        gameManager.RegisterYSort(transform, _spriteRenderer, 0);
    }

    // Flips the item to its golden variant: swaps the sprite (if one is assigned) and freezes the animator.
    public void ToGolden()
    {
        // Diamond takes priority, so a golden call on a diamond item does nothing.
        if (isDiamond) { return; }
        if (isGolden) { return; }
        isGolden = true;

        // Bubble gums use gumGoldenSprite instead of the regular goldenSprite.
        Sprite target = goldenSprite;
        // For gum, target may be null when gumGoldenSprite is unset; the sprite then stays as it
        // is.
        if (isBubbleGum) { target = gumGoldenSprite; }

        if (target)
        {
            _spriteRenderer.sprite = target;
        }

        if (_animator)
        {
            _animator.enabled = false;
        }

        // Gum gold-up skips the Golden Trash achievement.
        if (!isBubbleGum)
        {
            // Golden items rolled on reuse also reach this call, so the achievement is requested
            // on every golden conversion of a non-gum item.
            AchievementManager.Unlock("ACH_GOLDEN_TRASH");
        }
    }

    // Diamond rarity — swaps the sprite material to diamondMaterial if assigned and freezes the animator.
    // Null diamondMaterial is tolerated so the prefab will not NRE if the inspector field is empty.
    public void ToDiamond()
    {
        if (isDiamond) { return; }
        isDiamond = true;
        category = ItemCategory.Diamond;

        Debug.Log("ToDiamond fired on item id=" + id + " diamondMaterial=" + diamondMaterial);
        if (diamondMaterial != null)
        {
            _spriteRenderer.material = diamondMaterial; // The diamond model applies this material.
        }

        if (_animator)
        {
            _animator.enabled = false;
        }
    }

    private void StopGlitter()
    {
        if (_glitterCoroutine != null)
        {
            StopCoroutine(_glitterCoroutine);
            _glitterCoroutine = null;
        }
    }

    // BubbleGum swap. Visual-only override.
    // Idempotent: subsequent calls during the same item lifetime are no-ops.
    public void ToBubbleGum()
    {
        if (_isBubbleGumTriggered) { return; }
        _isBubbleGumTriggered = true;
        isBubbleGum = true;

        if (_animator != null)
        {
            _animator.enabled = false;
        }

        if (isGolden)
        {
            if (gumGoldenSprite != null) { _spriteRenderer.sprite = gumGoldenSprite; }
        }
        else
        {
            if (gumSprite != null) { _spriteRenderer.sprite = gumSprite; }
        }
    }

    IEnumerator GoldenGlitter()
    {
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.3f, 0.6f));

            // Don't spawn a glitter while the world is hidden behind the sea or skill tree views.
            if (SeaManager.AtSea) { continue; }
            if (SkillTreeManager.SkillTreeOpen) { continue; }

            // Spawn at the world position, not as a child of the item.
            Vector3 offset = new Vector3(UnityEngine.Random.Range(-0.25f, 0.25f), UnityEngine.Random.Range(-0.5f, 0.5f), 0f);
            GameObject glitterInstance = LeanPool.Spawn(goldenGlitter,
                transform.position + offset,
                Quaternion.identity);
            // Each glitter is returned to its pool after 1s, independent of this item's lifetime.
            LeanPool.Despawn(glitterInstance, 1f);
        }
    }

    /// <summary>
    /// Pre-simulates a small arc: picks a random horizontal push, launches without physics.
    /// </summary>
    public void SimulateSmallArc()
    {
        _hasStopped = false;

        // Choose a random launch direction
        float velocityX = UnityEngine.Random.Range(-1.5f, 1.5f);

            // The upward push is fixed at 4 and only the sideways push is random, so the arc's
            // height is the same on every call.
            LaunchNoPhysics(new Vector2(velocityX, 4f));
    }

    /// <summary>
    /// Begins a non-physics simulation arc using the given 2D velocity.
    /// </summary>
    public float LaunchNoPhysics(Vector2 impulse)
    {
        _simVelocity = impulse;
        _simActive = true;

        gameManager.MouseInFlightItems.Add(this.gameObject);
        gameManager.RemoveFromGrid(this.gameObject);

        _hasStopped = false;
        gameManager.RegisterYSort(transform, _spriteRenderer, 0);
        if (pixelArtShadow != null)
        {
            pixelArtShadow.SetContinuousTick(true);
        }
        if (ItemManager.Instance != null)
        {
            ItemManager.Instance.RegisterArc(this);
        }

        if (gameManager != null && gameManager.ReduceTrashAnimation)
        {
            _throwHidden = true;
            ApplySeaVisibility(false);
        }

        // The returned time assumes the arc stops at stopAtY. A later DelayStopAt call lets the
        // arc run past that point, so this value would no longer match.
        return GetLandingTime();
    }

    /// <summary>
    /// Sets the Y at which the item's arc stops
    /// </summary>
    public void SetStopAtY(float stop)
    {
        stopAtY = stop;
    }

    /// <summary>
    /// Delay the "stop arc" getter for the item at a future time
    /// </summary>
    public void DelayStopAt(float delay)
    {
        if (_delayStopCoroutine != null)
        {
            StopCoroutine(_delayStopCoroutine);
        }

        // While this is set, StopAt ignores stopAtY and the item keeps falling. The arc only ends
        // when the coroutine calls StopArcNow. Restarting the call replaces the pending delay
        // instead of stacking a second one.
        _stopSuppressed = true;
        _delayStopCoroutine = StartCoroutine(DelayStopRoutine(delay));
    }

    private IEnumerator DelayStopRoutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        _stopSuppressed = false;
        _delayStopCoroutine = null;
        // StopArcNow returns early if the arc already ended, so the call is a no-op for an item
        // that is no longer simulating.
        StopArcNow();
    }

    /// <summary>
    /// Computes the time (in seconds) until the item's simulated arc reaches 'stopAtY'.
    /// </summary>
    public float GetLandingTime()
    {
        // y(t) = y0 + vy*t - 0.5*g*t^2
        // Solve for t when y(t) = stopAtY

        float a = -0.5f * _simGravity;                            // coefficient of t²
        float b = _simVelocity.y;                                 // coefficient of t
        // The landing time is measured from the current position, so call this after _simVelocity
        // is set, which LaunchNoPhysics does.
        float deltaY = transform.position.y - stopAtY;           // y0 - stopAtY
        float discriminant = b * b - 4 * a * deltaY;

        // A negative discriminant means the arc never reaches stopAtY, and the fixed 1s only gives
        // callers a positive wait. Since a < 0, this can only happen when the item already starts
        // below stopAtY with too little upward speed.
        if (discriminant < 0)
            return 1f; // Fallback: just return some positive time

        // a = -g/2 is negative, so (-b - sqrt) / 2a is the later root. Example: vy = 4, g = 17.15,
        // item 1 unit above stopAtY gives roots of about -0.18s and 0.65s, and Max picks 0.65s.
        float t1 = (-b + Mathf.Sqrt(discriminant)) / (2 * a);
        float t2 = (-b - Mathf.Sqrt(discriminant)) / (2 * a);

        // Return the larger positive value (later time)
        return Mathf.Max(t1, t2);
    }

    public void TickArc(float deltaTime)
    {
        if (_hasStopped) { return; }
        TickArcVisualRotation(deltaTime);
        SimulateArc(deltaTime);
        gameManager.RefreshYSort(transform, _spriteRenderer, 0);
        StopAt();
    }

    public void ConfigureArcVisualRotation(float degrees, float duration)
    {
        // It only rotates the child sprite, so the root arc position is unaffected.
        _arcVisualRotationActive = _spriteTransform != null && duration > 0f;
        _arcVisualRotationElapsed = 0f;
        _arcVisualRotationDuration = duration;
        _arcVisualRotationStart = _spriteTransform != null ? _spriteTransform.localEulerAngles.z : 0f;
        _arcVisualRotationDegrees = degrees;
    }

    private void TickArcVisualRotation(float deltaTime)
    {
        if (!_arcVisualRotationActive) { return; }

        _arcVisualRotationElapsed += deltaTime;
        // The rotation is linear from the starting local Z angle by the given number of degrees,
        // then it stops at progress 1. A zero duration never activates it, which avoids division
        // by zero.
        float progress = Mathf.Clamp01(_arcVisualRotationElapsed / _arcVisualRotationDuration);
        _spriteTransform.localRotation = Quaternion.Euler(0f, 0f, _arcVisualRotationStart + _arcVisualRotationDegrees * progress);

        if (progress >= 1f)
        {
            _arcVisualRotationActive = false;
        }
    }

    /// <summary>
    /// RotDir = +1 spins CCW, -1 spins CW. Caller captures peak so upward and downward halves share the exact same apex.
    /// </summary>
    public void StartBinFlight(Vector3 peak, Vector3 target, float rotDir)
    {
        _binFlightActive = true;
        _binFlightGoingUp = true;
        _binFlightElapsed = 0f;
        _binFlightTotalElapsed = 0f;
        // The visual/non-visual choice is fixed at launch; toggling ReduceTrashAnimation
        // mid-flight does not change an item already in flight.
        _binFlightVisual = gameManager == null || !gameManager.ReduceTrashAnimation;
        _binFlightStart = transform.position;
        _binFlightPeak = peak;
        _binFlightTarget = target;
        _binFlightRotDir = rotDir;

        if (pixelArtShadow != null)
        {
            pixelArtShadow.SetShadowVisible(false);
        }

        if (ItemManager.Instance != null)
        {
            ItemManager.Instance.RegisterBinFlight(this);
        }
    }

    public void TickBinFlight(float deltaTime)
    {
        if (!_binFlightActive) { return; }

        _binFlightTotalElapsed += deltaTime;

        if (!_binFlightVisual)
        {
            // Without the visual flight, the item arrives after the same total duration.
            if (_binFlightTotalElapsed >= _binFlightUpDuration + _binFlightDownDuration)
            {
                transform.position = _binFlightTarget;
                ArriveBinFlight();
            }
            return;
        }

        _binFlightElapsed += deltaTime;

        // ---- Update position (two-phase) ----
        if (_binFlightGoingUp)
        {
            // Ease-out over the first ~0.4s so the item decelerates into the top
            // (like a physical throw reaching its highest point with friction).
            float t = _binFlightElapsed / _binFlightUpDuration;
            if (t >= 1f)
            {
                _binFlightGoingUp = false;
                _binFlightElapsed = 0f;
                transform.position = _binFlightPeak;
            }
            else
            {
                // Ease-out: 1 - (1-t)^2. At t = 0.5 the item has covered 75% of the way to the
                // peak.
                float eased = 1f - (1f - t) * (1f - t);
                transform.position = Vector3.Lerp(_binFlightStart, _binFlightPeak, eased);
            }
        }
        else
        {
            // Ease-in (quadratic) over 0.5s so the item accelerates downward toward the bin.
            float t = _binFlightElapsed / _binFlightDownDuration;
            if (t >= 1f)
            {
                transform.position = _binFlightTarget;
                ArriveBinFlight();
                return;
            }

            // Ease-in: t^2. At t = 0.5 the item has covered only 25% of the drop.
            float eased = t * t;
            transform.position = Vector3.Lerp(_binFlightPeak, _binFlightTarget + new Vector3(0f, 1f, 0f), eased);
        }

        // ---- Rotation: 720° over 0.9s total, no shrink/scale change ----
        float posElapsed = _binFlightGoingUp ? _binFlightElapsed : (_binFlightUpDuration + _binFlightElapsed);
        const float duration = _binFlightUpDuration + _binFlightDownDuration;
        float rot = Mathf.Lerp(0f, 720f * _binFlightRotDir, posElapsed / duration);
        transform.rotation = Quaternion.Euler(0f, 0f, rot);

        // Scale stays at authored local scale so items move 1:1 from the pile to the bin.
        float normalizedTime = posElapsed / duration;
        float scale = Mathf.Lerp(1f, 1f, normalizedTime);
        transform.localScale = new Vector3(scale, scale, 1f);
    }

    private void ArriveBinFlight()
    {
        _binFlightActive = false;
        if (ItemManager.Instance != null)
        {
            ItemManager.Instance.UnregisterBinFlight(this);
        }

        Bin bin = targetBin;
        if (bin != null)
        {
            bin.RemoveFromFlight(gameObject);
            bin.ItemToBinLogic(this);
            targetBin = null;
        }

        StopGlitter();

        _binDespawnPrecleaned = true;
        LeanPool.Despawn(gameObject, 0f);
    }

    public void TickHover(float deltaTime, float time)
    {
        if (!isSuperTrash) { return; }
        if (!_isHovering) { return; }
        // The combined hover value speeds up the charge but never slows it below real time. For
        // example, two hoverers summing to 3 clear a 5s charge in about 1.7s.
        float hoverSpeed = grabbable.SumHoverValues();

        if (hoverSpeed < 1)
        {
            hoverSpeed = 1;
        }

        _hoverTimer += deltaTime * hoverSpeed;
        float effectiveDuration = EffectiveHoverDuration();
        HoverDurationText(effectiveDuration);
        TickHoverAnim(deltaTime, time);
        // The flash plays once per hover charge. _hoverFinishFlashPlayed is only reset in
        // OnDisable, so a finished super trash does not flash again on a later re-hover.
        if (_hoverTimer >= effectiveDuration)
        {
            if (!_hoverFinishFlashPlayed)
            {
                PlayHoverFinishFlash();
            }
            DestroyHoverText();
        }
    }

    private static readonly Color _hoverFinishFlashColor = Color.yellow;

    private void PlayHoverFinishFlash()
    {
        _hoverFinishFlashPlayed = true;
        if (_spriteRenderer == null) { return; }
        KillHoverFinishFlash();
        _spriteRenderer.color = _hoverFinishFlashColor;
        // The tween holds a closure over this renderer. KillHoverFinishFlash in OnDisable stops it
        // so it cannot recolor a pooled item.
        _hoverFinishFlash = _spriteRenderer.DOColor(Color.white, _hoverFinishFlashDuration)
            .OnComplete(() =>
            {
                _spriteRenderer.color = Color.white;
                _hoverFinishFlash = null;
            });
    }

    private void KillHoverFinishFlash()
    {
        if (_hoverFinishFlash != null)
        {
            _hoverFinishFlash.Kill();
            _hoverFinishFlash = null;
        }
    }

    // Per-item idle wind-shake + fill-up breathe, applied to the child sprite's LOCAL
    // transform only. Caller already gated against isSuperTrash and _isHovering.
    private void TickHoverAnim(float deltaTime, float time)
    {
        if (_spriteRenderer == null) { return; }
        Transform t = _spriteRenderer.transform;
        int hovererCount = grabbable.EntitiesHoverCount;
        // The speed scales with the hoverer count, clamped to at least 1. Three hoverers shake
        // three times faster.
        if (hovererCount < 1) { hovererCount = 1; }
        float hovererCountF = hovererCount;
        float angle = Mathf.Sin(time * _hoverShakeSpeed * hovererCountF) * _hoverShakeAngle;
        t.localRotation = Quaternion.Euler(0f, 0f, angle);

        float scale = 1f + Mathf.Sin(time * _hoverBreatheSpeed * hovererCountF) * _hoverBreatheScale;

        // First-hover pop: a one-shot extra Y-axis scale on top of the smooth breathe that
        // fades to zero over _hoverPopDuration. The timer is seeded where the hover starts
        // (OnGrabbableHoverStarted).
        float popY = 0f;
        if (_hoverPopTimer > 0f)
        {
            _hoverPopTimer -= deltaTime;
            if (_hoverPopTimer < 0f) { _hoverPopTimer = 0f; }
            // The pop starts at +0.8 Y scale and falls linearly to 0 over 0.25s. Halfway through
            // it adds 0.4.
            float popProgress = _hoverPopTimer / _hoverPopDuration;
            popY = _hoverPopYScale * popProgress;
        }

        t.localScale = new Vector3(scale, scale + popY, 1f);
    }

    // Stops the pop timer and snaps the child sprite back to its neutral pose so no stale
    // rotation/scale lingers when the hover ends mid-shake.
    private void ResetHoverAnim()
    {
        _hoverPopTimer = 0f; // cancels the pop timer to zero
        if (_spriteRenderer == null) { return; }
        Transform t = _spriteRenderer.transform;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
    }

    // Delegates registration to the discrete interaction component.
    public void StartHover(GameObject entity, float value = 1f)
    {
        grabbable.StartHover(entity, value);
    }

    public void StopHover(GameObject entity)
    {
        grabbable.StopHover(entity);
    }

    private void OnGrabbableHoverStarted(GameObject entity, float value)
    {
        _isHovering = true;
        if (isSuperTrash)
        {
            _hoverPopTimer = _hoverPopDuration;
        }
        if (ItemManager.Instance != null)
        {
            ItemManager.Instance.RegisterHover(this);
        }
    }

    private void OnGrabbableHoverStopped(GameObject entity, bool empty)
    {
        // Hover state is only torn down when the last hoverer leaves (empty is true). Progress
        // survives one of several hoverers leaving.
        if (!empty)
        {
            return;
        }
        _isHovering = false;
        _hoverTimer = 0f; // progress is reset
        DestroyHoverText();
        ResetHoverAnim();
        if (ItemManager.Instance != null)
        {
            ItemManager.Instance.UnregisterHover(this);
        }
    }

    public bool HasWorkerHovering()
    {
        return grabbable.HasWorkerHovering();
    }

    // Logical in-flight window — true while the arc runs, during a bin flight, or while the arc stop is delayed.
    public bool IsInFlight()
    {
        // _stopSuppressed counts as in flight even after a delayed arc could have stopped, so
        // other code does not treat the item as landed too early.
        return _simActive || _binFlightActive || _stopSuppressed;
    }

    public bool IsHoverReady()
    {
        if (!isSuperTrash) { return true; }
        return _hoverTimer >= EffectiveHoverDuration();
    }

    // The authored hover duration scaled by the item data's hoverDurationMultiplier for this id.
    private float EffectiveHoverDuration()
    {
        if (gameManager == null) { return hoverDurationSuperTrash; }
        int dataIdx = gameManager.GetItemData(id);
        if (dataIdx == -1) { return hoverDurationSuperTrash; }
        // Returns the base duration when the item id has no data entry (-1). For example, 5s × 1.5
        // gives 7.5s.
        return hoverDurationSuperTrash * gameManager.itemDatas[dataIdx].hoverDurationMultiplier;
    }

    private void HoverDurationText(float effectiveDuration)
    {
        if (!isSuperTrash) { return; }
        if (hoverSuperTrashText == null) { return; }

        // 1. Create the text object if it does not exist yet
        if (_hoverTextInstance == null)
        {
            // Calculate spawn position: current position + vertical offset
            Vector3 spawnPosition = transform.position + new Vector3(0, 2f, 0);

            // Instantiate the prefab as a child of this object so it moves along with the item
            _hoverTextInstance = Instantiate(hoverSuperTrashText, spawnPosition, Quaternion.identity, transform);
            
            _hoverTextInstance.transform.localScale = Vector3.one * 0.1f;
            _hoverTextInstance.transform.DOScale(1, 0.25f).SetEase(Ease.OutBack);

            // Cache the TMP_Text components for future text updates
            _hoverTMPTexts = _hoverTextInstance.GetComponentsInChildren<TMP_Text>(true);
            _lastHoverTextTenths = -1;
        }

        // 2. Calculate remaining duration in seconds with 1 decimal place
        float timeRemaining = effectiveDuration - _hoverTimer;
        if (timeRemaining < 0f)
        {
            timeRemaining = 0f;
        }

        // Round to 1 decimal place: no-op when the 0.1 s indicator hasn't changed.
        int tenths = Mathf.RoundToInt(timeRemaining * 10f);
        // The TMP text is only rewritten when the rounded tenth changes, which avoids rebuilding
        // the mesh every frame.
        if (tenths == _lastHoverTextTenths) { return; }
        _lastHoverTextTenths = tenths;
        string formattedTime = (tenths / 10f).ToString("0.0") + "s";

        // 3. Update every TMP_Text component
        for (int i = 0; i < _hoverTMPTexts.Length; i++)
        {
            _hoverTMPTexts[i].text = formattedTime;
        }
    }

    private void DestroyHoverText()
    {
        if (_hoverTextInstance == null) { return; }
        _hoverTextInstance.transform.DOKill();
        Destroy(_hoverTextInstance);
        _hoverTextInstance = null;
        _hoverTMPTexts = null;
        _lastHoverTextTenths = -1;
    }

    /// <summary>
    /// Advances the simulated item arc over time.
    /// </summary>
    private void SimulateArc(float deltaTime)
    {
        if (!_simActive) return;

        _simVelocity.y -= _simGravity * deltaTime;

        transform.position += (Vector3)(_simVelocity * deltaTime);
    }

    /// <summary>
    /// Deactivates arc simulation once item falls below its stopping Y.
    /// </summary>
    private void StopAt()
    {
        if (!_simActive) return;
        if (_stopSuppressed) return; // let the arc run past stopAtY until the delay elapses.
        if (transform.position.y <= stopAtY)
        {
            StopArcNow();
        }
    }

    private void StopArcNow()
    {
        // This guard makes StopArcNow idempotent. StopAt and DelayStopRoutine can both reach it,
        // and it must not add the item to the grid or worker list twice.
        if (!_simActive) return;

        if (_arcVisualRotationActive)
        {
            // Snaps to the final spin angle so an arc that lands before its rotation duration ends
            // still rests at the intended orientation.
            _spriteTransform.localRotation = Quaternion.Euler(0f, 0f, _arcVisualRotationStart + _arcVisualRotationDegrees);
            _arcVisualRotationActive = false;
        }

        _simActive = false;
        _hasStopped = true;
        // Reveals a thrown item hidden by ReduceTrashAnimation. _throwHidden is cleared first,
        // because ApplySeaVisibility reads it to decide the new state.
        if (_throwHidden)
        {
            _throwHidden = false;
            ApplySeaVisibility(false);
        }

        gameManager.MouseInFlightItems.Remove(this.gameObject);
        if (ItemManager.Instance != null)
        {
            ItemManager.Instance.UnregisterArc(this);
        }

        // Guards against duplicates, because workersItem is a list and this item may already be in
        // it from an earlier landing.
        if (!gameManager.workersItem.Contains(gameObject))
            gameManager.workersItem.Add(gameObject);

        gameManager.AddToGrid(this.gameObject);
        RefreshPositionDependentVisuals();
        // A landed item stops being re-sorted every frame. RefreshPositionDependentVisuals above
        // sets its final sort order first.
        gameManager.UnregisterYSort(_spriteRenderer);
        if (pixelArtShadow != null)
        {
            pixelArtShadow.SetContinuousTick(false);
        }

        // On-land behaviours fire once when the arc ends.
        if (ItemBehaviourData != null && ItemBehaviourData.executionTiming == ItemBehaviorExecution.OnLanded)
        {
            // The field is nulled before Execute, so the behaviour runs only once per spawn even
            // if Execute starts another arc. OnEnable restores _defaultBehaviour on reuse.
            var capturedBehaviour = ItemBehaviourData;
            ItemBehaviourData = null;
            capturedBehaviour.Execute(gameObject);
        }
    }

    public void RefreshPositionDependentVisuals()
    {
        if (gameManager != null)
        {
            gameManager.RefreshYSort(transform, _spriteRenderer, 0);
        }
        if (pixelArtShadow != null)
        {
            pixelArtShadow.TickShadow();
        }
    }

    private void ApplySeaVisibility(bool targetWorldHidden)
    {
        // The argument is ignored; visibility is recomputed from global sea/skill-tree state plus
        // _throwHidden. This lets the same method serve as the handler for both toggle events.
        bool shouldBeHidden = SeaManager.AtSea || SkillTreeManager.SkillTreeOpen || _throwHidden;
        bool visibilityChanged = shouldBeHidden != _worldHidden;
        _worldHidden = shouldBeHidden;

        if (_spriteRenderer != null)
        {
            _spriteRenderer.enabled = !shouldBeHidden;
        }
        if (pixelArtShadow != null)
        {
            pixelArtShadow.SetShadowVisible(!shouldBeHidden);
        }

        // The animator state is saved only when moving into hidden. This keeps repeated hide calls
        // from overwriting the saved state with "false", so showing again restores golden/diamond
        // items to a frozen animator.
        if (visibilityChanged && _animator != null)
        {
            if (shouldBeHidden)
            {
                _animatorEnabledBeforeSea = _animator.enabled;
                _animator.enabled = false;
            }
            else
            {
                _animator.enabled = _animatorEnabledBeforeSea;
            }
        }
    }

    private void OnEnable()
    {
        SeaManager.OnSeaToggled += ApplySeaVisibility;
        SkillTreeManager.OnSkillTreeToggled += ApplySeaVisibility;
        // Both hidden flags are reset before ApplySeaVisibility, so a reused item starts from
        // "visible" and only hides if the sea or skill tree is open right now.
        _worldHidden = false;
        _throwHidden = false;
        ApplySeaVisibility(false);

        // On the first spawn Awake and Start do the initialization, so the pool-reuse reset below is skipped.
        if (_firstSpawn) { return; }

        // reset visual tweens/local-transform leaks before re-arming
        if (_dragFeedbackPlayed)
        {
            dragFeedback.StopFeedbacks();
            dragFeedback.ResetFeedbacks();
            _dragFeedbackPlayed = false;
        }

        for (int i = 0; i < _cachedChildTransforms.Length; i++)
        {
            Transform child = _cachedChildTransforms[i];
            if (child.localScale != Vector3.one) { child.localScale = Vector3.one; }
            if (child.localRotation != Quaternion.identity) { child.localRotation = Quaternion.identity; }
        }
        if (transform.localScale != Vector3.one) { transform.localScale = Vector3.one; }
        // The bin flight spins the root transform, so a reused item would otherwise keep the last
        // flight angle.
        if (transform.rotation != Quaternion.identity) { transform.rotation = Quaternion.identity; }

        // reset physics/state locals in case a pool reuse skipped the matching cleanup (OnDisable)
        _hasStopped = false;
        _simActive = false;
        _arcVisualRotationActive = false;
        _loseValueActive = false;
        _simVelocity = Vector2.zero;
        _binFlightActive = false;
        _isBubbleGumTriggered = false;
        _binDespawnPrecleaned = false;
        // The flags below are cleared again even though OnDisable also does it. This covers an
        // item that is disabled without passing through Despawn.
        gumValue = _defaultGumValue;

        grabbable.grabbedByWorker = null;
        grabbable.preGrabByWorker = null;
        grabbable.hoveringWorker = null;
        grabbable.beingStolen = false;

        targetBin = null;
        grabbable.mouseClaimed = false;
        binClaimed = false;

        grabbable.ClearHover();

        _workerOffset = Vector3.zero;
        isGolden = false;
        isDiamond = false;
        category = ItemCategory.Normal;

        // Clear all altered fields back to their defaults
        if (_spriteRenderer.sharedMaterial != _originalMaterial)
        {
            // Assigning .material gives the renderer its own instance. The comparison uses
            // sharedMaterial so that a renderer already on the original is left alone.
            _spriteRenderer.material = _originalMaterial;
        }
        moneyValue = _defaultMoneyValue;
        ItemBehaviourData = _defaultBehaviour;
        _stopSuppressed = false;
        // stopAtY is re-rolled into the range [-5, 4) for each reuse, as Awake does for the first
        // spawn.
        stopAtY = UnityEngine.Random.Range(-5f, 4f);

        var color = _spriteRenderer.color;
        if (color.a != 1f)
        {
            _spriteRenderer.color = new Color(color.r, color.g, color.b, 1f);
        }

        // restore sorting layer/order
        if (_spriteRenderer.sortingLayerID != _defaultSortingLayerID)
        {
            _spriteRenderer.sortingLayerID = _defaultSortingLayerID;
        }
        if (_spriteRenderer.sortingOrder != _defaultSortingOrder)
        {
            _spriteRenderer.sortingOrder = _defaultSortingOrder;
        }

        // re-roll gold/diamond on reuse
        RollRarity();

        grabbable.isGrabbable = true;
        StartLifetime();
        pixelArtShadow.offset = defaultPixelArtShadowOffset;

        // repopulate lists/sort
        gameManager.AddItem(transform.gameObject);
        gameManager.RegisterYSort(transform, _spriteRenderer, 0);
        if (pixelArtShadow != null)
        {
            pixelArtShadow.SetContinuousTick(true);
        }
    }

    // Rarity roll at spawn: diamond first, then items that are always golden, then the golden chance.
    // Diamond short-circuits before the gold roll so the two never stack visually.
    private void RollRarity()
    {
        // A Range(0,100) sample is compared to the percent. For example, DiamondRarityPercent 2.5
        // succeeds about 2.5% of the time. The > 0 check skips the random draw entirely when the
        // feature is off.
        if (gameManager.DiamondRarityPercent > 0f && UnityEngine.Random.Range(0f, 100f) < gameManager.DiamondRarityPercent)
        {
            ToDiamond();
            return;
        }
        // Always-golden items skip the golden roll. They can still become diamond, since the
        // diamond roll runs first.
        if (gameManager.IsItemAlwaysGolden(id))
        {
            ToGolden();
            return;
        }
        if (gameManager.GoldenRarityPercent > 0f && UnityEngine.Random.Range(0f, 100f) < gameManager.GoldenRarityPercent)
        {
            ToGolden();
        }
    }

    public bool IsGolden() => isGolden;
    public bool IsDiamond() => isDiamond;
    public bool IsSuperTrash() => isSuperTrash;

    public void StartLoseValue(float duration)
    {
        _loseValueStart = moneyValue;
        // The value halves over the duration, with rounding half to even. For example, 5 ends at
        // 2, and a start of 1 ends at 0.
        _loseValueEnd = Mathf.RoundToInt(moneyValue * 0.5f);
        _loseValueStartTime = Time.time;
        // Clamping avoids division by zero in TickLoseValue when the duration is 0; the value then
        // drops on the next tick.
        _loseValueDuration = Mathf.Max(0.001f, duration);
        _loseValueActive = true;
        if (ItemManager.Instance != null)
        {
            ItemManager.Instance.RegisterValue(this);
        }
    }

    public void TickLoseValue(float time)
    {
        if (!_loseValueActive) { return; }
        float t = (time - _loseValueStartTime) / _loseValueDuration;
        if (t >= 1f)
        {
            moneyValue = _loseValueEnd;
            _loseValueActive = false;
            if (ItemManager.Instance != null)
            {
                ItemManager.Instance.UnregisterValue(this);
            }
            return;
        }
        // The value is linear in time and rounded each tick. For example, 10 to 5 at t = 0.5 gives
        // 7.5, which rounds to 8.
        moneyValue = Mathf.RoundToInt(Mathf.Lerp(_loseValueStart, _loseValueEnd, t));
    }

    public void CancelDestroyTimer()
    {
        _lifetimeActive = false;
        if (ItemManager.Instance != null)
        {
            ItemManager.Instance.UnregisterLifetime(this);
        }
    }

    // Pool-aware despawn. Does nothing if the instance is already inactive, so a second call is harmless.
    public void Despawn()
    {
        // An inactive item is already back in the pool, or about to be, so a second despawn
        // request is dropped here.
        if (!gameObject.activeInHierarchy) { return; }
        CancelDestroyTimer();
        LeanPool.Despawn(gameObject, 0f);
    }

    private void OnDisable()
    {
        SeaManager.OnSeaToggled -= ApplySeaVisibility;
        SkillTreeManager.OnSkillTreeToggled -= ApplySeaVisibility;

        // Clear active lose-value tick so the item starts at full value when re-enabled from the pool.
        _loseValueActive = false;
        if (ItemManager.Instance != null)
        {
            ItemManager.Instance.UnregisterValue(this);
        }

        if (gameManager == null) { return; }

        if (targetBin != null)
        {
            targetBin.RemoveFromFlight(gameObject);
            targetBin = null;
        }

        _isBubbleGumTriggered = false;

        // ArriveBinFlight sets _binDespawnPrecleaned before despawning, because Bin.ItemToBinLogic
        // is taken to have already handled the list removals. Those removals are skipped only for
        // that cycle.
        if (_binDespawnPrecleaned == false)
        {
            gameManager.allItems.Remove(this.gameObject);
        }
        gameManager.MouseInFlightItems.Remove(this.gameObject);
        if (_binDespawnPrecleaned == false)
        {
            gameManager.workersItem.Remove(this.gameObject);
            gameManager.RemoveFromGrid(this.gameObject);
        }
        isGolden = false;
        isDiamond = false;
        category = ItemCategory.Normal;
        isBubbleGum = false;
        isSuperPollution = false;

        if (_spriteRenderer.color != Color.white)
        {
            _spriteRenderer.color = Color.white;
        }
        if (_spriteRenderer.sprite != _originalSprite)
        {
            _spriteRenderer.sprite = _originalSprite;
        }
        if (_spriteRenderer.sharedMaterial != _originalMaterial)
        {
            _spriteRenderer.material = _originalMaterial;
        }
        if (!_spriteRenderer.enabled)
        {
            _spriteRenderer.enabled = true;
        }

        grabbable.isGrabbable = false;
        // Re-enabling the animator undoes the freeze applied by ToGolden/ToDiamond/ToBubbleGum,
        // before the item is reused.
        if (_animator)
        {
            _animator.enabled = true;
        }

        // Stop the golden glitter loop (already stopped on bin arrival).
        if (_binDespawnPrecleaned == false)
        {
            StopGlitter();
        }

        if (_delayStopCoroutine != null)
        {
            StopCoroutine(_delayStopCoroutine);
            _delayStopCoroutine = null;
        }
        _stopSuppressed = false;

        _isHovering = false;
        _hoverTimer = 0f;
        grabbable.ClearHover();
        KillHoverFinishFlash();
        _hoverFinishFlashPlayed = false;
        DestroyHoverText();

        _binFlightActive = false;
        if (ItemManager.Instance != null)
        {
            ItemManager.Instance.UnregisterArc(this);
            ItemManager.Instance.UnregisterHover(this);
            ItemManager.Instance.UnregisterLifetime(this);
            if (_binDespawnPrecleaned == false)
            {
                ItemManager.Instance.UnregisterBinFlight(this);
            }
        }

        if (_binDespawnPrecleaned == false)
        {
            gameManager.UnregisterYSort(_spriteRenderer);
        }

        if (_dragFeedbackPlayed)
        {
            dragFeedback.CancelInvoke();
        }

        // Clear the per-instance despawn-pre-clean flag last — steps above treat a true value as "already cleaned up" for this cycle only.
        _binDespawnPrecleaned = false;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.tag == "MouseArea")
        {
            return;
        }
    }

    public IEnumerator ThrowItem()
    {
        float throwUpStrenght = UnityEngine.Random.Range(2.5f, 5f);
        // Range(-2, -3) returns a value between -3 and -2, so the throw always goes left.
        float throwSideStrenght = UnityEngine.Random.Range(-2f, -3f);
        float flightTime = UnityEngine.Random.Range(0.25f, 0.75f);

        this.LaunchNoPhysics(new Vector2(throwSideStrenght, throwUpStrenght));

        yield return new WaitForSeconds(flightTime);
        // This only stops the simulation. The item is not marked as stopped and is not taken out
        // of MouseInFlightItems or the arc registry.
        this._simActive = false;
    }

    private void StartLifetime()
    {
        float lifetime = 10f; // Regular = 10s
        if (isSuperTrash)
        {
            lifetime = 20f;
        }
        // The lifetime counts from the moment of (re)enable, so a pooled item gets a fresh 10s (or
        // 20s for super trash) on every reuse.
        _lifetimeFadeAt = Time.time + lifetime;
        _lifetimeActive = true;
        if (ItemManager.Instance != null)
        {
            ItemManager.Instance.RegisterLifetime(this);
        }
    }

    public void TickLifetime(float time)
    {
        // Ticked by ItemManager only while registered. Nothing changes before _lifetimeFadeAt;
        // after it, alpha drops linearly over LifetimeFadeDuration (0.25s) and then the item
        // despawns to the pool. Example: fade starts at 10.0s, so at 10.1s the alpha is 1 - 0.4 =
        // 0.6.
        if (!_lifetimeActive || time < _lifetimeFadeAt) { return; }
        float fadeProgress = (time - _lifetimeFadeAt) / LifetimeFadeDuration;
        if (fadeProgress < 1f)
        {
            Color fadeColor = _spriteRenderer.color;
            fadeColor.a = 1f - fadeProgress;
            _spriteRenderer.color = fadeColor;
        }
        else
        {
            _lifetimeActive = false;
            // The despawn goes straight to LeanPool, so OnDisable does the list and registry
            // cleanup. _lifetimeActive is cleared first so a further tick on this frame cannot
            // despawn twice.
            LeanPool.Despawn(gameObject, 0f);
        }
    }
}
