using UnityEngine;
using UnityEngine.Serialization;
using Lean.Pool;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;

[UnityEngine.Scripting.APIUpdating.MovedFromAttribute(true, null, null, "TrashBag")]
public class SeaItem : MonoBehaviour
{
    [Header("Visuals")]
    [FormerlySerializedAs("trashBagRenderer")][SerializeField] private SpriteRenderer itemRenderer;
    [SerializeField] private Animator animator;
    [SerializeField] private PolygonCollider2D hoverCollider;
    private const string defaultSortingLayer = "New Layer 8";
    private const string thrownSortingLayer = "New Layer 6";
    private const string carriedSortingLayer = "AboveShadow";
    // DecayStage animator values.
    private const int _stageIdle = 0;          // Floating — freshly spawned or sold
    private const int _stageDrowned = 1;       // Drowned — just submerged, more than 50% value remains
    private const int _stageDecay50 = 2;       // Decaying50 — ValueDecay passed 50%
    private const int _stageDecay25 = 3;       // Decaying25 — ValueDecay reached 25%, last cracks
    private const int _stageDespawning = 4;    // Despawning — ValueDecay finished, fade and pool-return imminent

    public int id;
    [Header("Achievement")]
    [AchievementId][SerializeField] private string pickupAchievement;
    [AchievementId][SerializeField] private string specialPickupAchievement;
    [SerializeField] private AudioSource splashSound;
    public ItemBehavior seaItemBehaviour;

   
    [Header("Special")]
    [SerializeField] private float specialProbability = 0f;
    [SerializeField] private Sprite specialSprite;
    [SerializeField] private RuntimeAnimatorController specialAnimator;
    [SerializeField] private bool SpecialTriggerGoldenPopup = false;

    private bool _isSpecial = false;
    private Sprite _defaultSprite;
    private RuntimeAnimatorController _defaultAnimator;

    public bool isDrowned = false;
    public float throwStopAtY = 0f; // Y where this bag comes to rest on the field (randomised per instance)
    private bool _throwActive = false;
    private const float _throwSimGravity = 25.15f;
    private PixelArtShadow _pixelArtShadow;
    private Vector3 _defaultShadowOffset;
    private float _defaultShadowTransparency;
    private GameManager gameManager;
    private SeaManager seaManager;
    private Mouse mouse;
    public double binTrashValue;
    /// <summary>Player gum added when the bag is sold (before special + BinGumValueMultiplier). Separate from trash/gold.</summary>
    public double BinGumValue;
    private bool _consumed = false;
    private bool _behaviourFired = false;
    // The running ValueDecay, so a grab can stop it.
    private Coroutine _valueDecay;

    private const float _hoverDriftSpeed = 6f;
    /// <summary>The hovered-bag count is divided by this factor when splitting the fish hover boost.</summary>
    private const float HoverSplitFactor = 1.5f;
    private const float _atCenterThreshold = 0.25f;
    /// <summary>How fast DriftVelocity lerps toward its target each LateUpdate — higher = snappier direction/speed changes.</summary>
    private const float _driftSpeedSmoothing = 8f;

    private bool _mouseHoverPushing = false;
    private bool _backgroundDrift = false;
    private float _backgroundDriftSpeed = 1f;
    /// <summary>When true, this bag pushes AGAINST the sea current instead of with it
    /// (Counter Current shop upgrade). Cleared on OnEnable so the next
    /// pool spawn doesn't carry a stale flag across.</summary>
    private bool _counterCurrent = false;
    private float _counterCurrentSpeed = 0f;
    /// <summary>One-shot world-space velocity (m/s) added by <see cref="ApplyKnockback"/> and
    /// damped back toward zero in <see cref="LateUpdate"/>.</summary>
    private Vector3 _knockbackVelocity = Vector3.zero;
    private const float _knockbackDamping = 4f;
    /// <summary>Target position set by <see cref="ReportLightningPull"/>; the bag moves
    /// toward it once in the next <see cref="LateUpdate"/>.</summary>
    private Vector3 _lightningPullTarget = Vector3.zero;
    private float _lightningPullSpeed = 6f;
    private bool _lightningPullActive;
    private GameObject _electricVisual;
    private Material _preElectrifiedMaterial;
    /// <summary>Sum of the drift boosts reported this frame (fish escorts, fan auras).
    /// Stacks with mouse hover, sea current and counter current. Reset in
    /// <see cref="LateUpdate"/> after consumption — reporters re-report every frame.</summary>
    private float _driftBoostSpeed = 0f;
    private int _fanBoostCount = 0;
    /// <summary>Maximum number of fan-drift boosts accepted per frame.</summary>
    private const int _maxFanBoosts = 2;
    private const float _despawnFadeDuration = 2f;
    private const float _pickupArcDuration = 0.5f;
    private const float _pickupArcHeight = 2.5f;
    private const float _pickupSpinSpeed = 540f;
    private const float _pickupTargetXOffset = 1.5f;
    private bool _snatchedBySeabird;
    private const float _dropFallSpeed = 9f;

    [Header("Throw")]
    [SerializeField] private float throwGravity = 40f;
    [SerializeField] private float throwPeakAboveTarget = 4f; // Apex kept this many units above the landing Y during the throw (world units)
    [SerializeField] private Vector2 fieldLandingYRange = new Vector2(-5f, 2f); // Random Y range a freshly tossed bag stops at
    [Header("Drowned State")]
    /// <summary>Seconds binTrashValue decays linearly to 0 after the bag drowns at sea.
    /// Reaching 0 fades the bag out and returns it to the pool.</summary>
    [SerializeField] private float valueDecayDuration = 10f;
    [SerializeField] private float weight = 1f;
    // Multipliers that kick in when isSpecial is true.
    [SerializeField] private float specialMultIncome = 2f;
    [SerializeField] private float specialMultGum = 2f;
    [SerializeField] private float specialMultWeight = 1f;
    private float _specialIncomeMult = 1f;
    private float _specialGumMult = 1f;
    private float _specialWeightMult = 1f;

    /// <summary>World-space drift velocity (m/s) applied to this bag in <see cref="LateUpdate"/>
    /// while drowned.</summary>
    public Vector3 DriftVelocity { get; private set; } = Vector3.zero;

    /// <summary>Every enabled bag — kept up to date by OnEnable/OnDisable.</summary>
    public static readonly List<SeaItem> Active = new List<SeaItem>();

    // Cached singleton params for SetDecayStage — Animator.StringToHash on every call is wasteful.
    private static readonly int _decayStageParam = Animator.StringToHash("DecayStage");

    /// <summary>Domain reload disabled? Reset the active-bag pool manually since
    /// OnDisable/OnEnable don't fire across play-mode boundaries on a fresh static field.</summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetActiveItems() => Active.Clear();

    // Velocity of the one-shot field throw, integrated in Update.
    private Vector2 _throwVelocity = Vector2.zero;
    // Bag income × this when sold (stacks with the special income multiplier).
    [SerializeField]
    private float BinTrashValueMultiplier = 1f;

    // Gum gained when selling this bag × this (stacks with the special gum multiplier).
    [SerializeField]
    private float BinGumValueMultiplier = 1f;

    /// <summary>Adds a one-shot world-space knockback velocity, additive with the sea drift
    /// and damped back toward zero in LateUpdate. The applied magnitude is
    /// <paramref name="force"/> divided by <see cref="FinalWeight"/> (heavier bag moves less).</summary>
    public void ApplyKnockback(Vector3 direction, float force)
    {
        // A near-zero direction can't be normalized into a usable direction, so the call is
        // ignored.
        if (direction.sqrMagnitude < 0.0001f) return;
        float effectiveForce = force;
        // A weight of zero or below applies the raw force, avoiding a divide by zero.
        if (FinalWeight > 0f) effectiveForce /= FinalWeight;
        _knockbackVelocity += direction.normalized * effectiveForce;
    }

    /// <summary>Divisor for drift and knockback speed: the bag's weight times the
    /// special weight multiplier. Heavier bag = slower.</summary>
    public float FinalWeight => weight * _specialWeightMult;

    public bool IsSpecial => _isSpecial;

    public bool IsBackgroundDrift => _backgroundDrift;

    public bool trashBag = true;

    private void Awake()
    {
        GameObject gameManagerObject = GameObject.FindGameObjectWithTag("GameManager");
        if (gameManagerObject != null) gameManager = gameManagerObject.GetComponent<GameManager>();
        GameObject seaManagerObject = GameObject.FindGameObjectWithTag("SeaManager");
        if (seaManagerObject != null) seaManager = seaManagerObject.GetComponent<SeaManager>();
        GameObject mouseObject = GameObject.FindGameObjectWithTag("MouseArea");
        if (mouseObject != null) mouse = mouseObject.GetComponent<Mouse>();

        if (itemRenderer == null) itemRenderer = GetComponentInChildren<SpriteRenderer>();
        if (animator == null) animator = GetComponentInChildren<Animator>();
        if (hoverCollider == null) hoverCollider = GetComponentInChildren<PolygonCollider2D>();
        RandomizeStopAtY();

        if (itemRenderer != null) _defaultSprite = itemRenderer.sprite;
        if (animator != null) _defaultAnimator = animator.runtimeAnimatorController;

        _pixelArtShadow = GetComponentInChildren<PixelArtShadow>();
        if (_pixelArtShadow != null)
        {
            _defaultShadowOffset = _pixelArtShadow.offset;
            _defaultShadowTransparency = _pixelArtShadow.transparency;
        }
    }

    private void SetDecayStage(int stage)
    {
        if (animator == null) return;
        animator.SetInteger(_decayStageParam, stage);
    }

    private void RollSpecial()
    {
        float chance = specialProbability;
        // The per-id extra probability from GameManager is added on top of the serialized chance.
        if (gameManager != null) chance += gameManager.GetSeaItemExtraSpecialProbability(id);
        if (chance <= 0f) return;
        // The chance is a percentage: 5 means about a 5 % roll. Anything at or above 100 always
        // hits.
        if (Random.Range(0f, 100f) > chance) return;
        ApplySpecial();
    }

    private void ApplySpecial()
    {
        _isSpecial = true;
        _specialIncomeMult = specialMultIncome;
        _specialGumMult = specialMultGum;
        _specialWeightMult = specialMultWeight;
        if (specialSprite != null && itemRenderer != null) itemRenderer.sprite = specialSprite;
        if (specialAnimator != null && animator != null) animator.runtimeAnimatorController = specialAnimator;
    }

    private void ClearSpecial()
    {
        _isSpecial = false;
        _specialIncomeMult = 1f;
        _specialGumMult = 1f;
        _specialWeightMult = 1f;
        if (itemRenderer != null) itemRenderer.sprite = _defaultSprite;
        if (animator != null) animator.runtimeAnimatorController = _defaultAnimator;
    }

    private void TryExecuteBehaviour(ItemBehaviorExecution timing)
    {
        if (_behaviourFired) return;
        if (seaItemBehaviour == null) return;
        if (seaItemBehaviour.executionTiming != timing) return;
        _behaviourFired = true;
        seaItemBehaviour.Execute(gameObject);
    }

    void Update()
    {
        SimulateThrowField();
        StopAt();
    }

    void LateUpdate()
    {
        TickDrownDrift();
        TickKnockback();
        TickLightningPull();
    }

    private void TickLightningPull()
    {
        if (!_lightningPullActive) return;
        // The pull is one-shot: the flag clears every tick, so the bag only keeps moving while the
        // caller reports each frame.
        _lightningPullActive = false;
        transform.position = Vector3.MoveTowards(transform.position, _lightningPullTarget,
                                                 _lightningPullSpeed * Time.deltaTime);
        RefreshYSort();
    }

    /// <summary>Hands call this each frame while dragging the bag toward a target
    /// (e.g. lightning blobs racing to the next free spot).</summary>
    public void ReportLightningPull(Vector3 worldTarget, float speed)
    {
        _lightningPullActive = true;
        _lightningPullTarget = worldTarget;
        _lightningPullSpeed = speed;
    }

    private void TickKnockback()
    {
        if (_knockbackVelocity.sqrMagnitude < 0.0001f)
        {
            _knockbackVelocity = Vector3.zero;
            return;
        }
        transform.position += _knockbackVelocity * Time.deltaTime;
        RefreshYSort();
        // Frame-rate dependent exponential damping; once the speed drops under 0.01 squared it is
        // zeroed by the branch above.
        _knockbackVelocity = Vector3.Lerp(_knockbackVelocity, Vector3.zero, _knockbackDamping * Time.deltaTime);
    }

    private void TickDrownDrift()
    {
        // Drift boost (escort + fan auras) is collected every frame. Snapshot and reset
        // before any early return so the reporters re-emit next frame.
        float driftBoostThisFrame = _driftBoostSpeed;
        _driftBoostSpeed = 0f;
        // The fan cap counts per frame; resetting it here lets up to _maxFanBoosts fan reports
        // through again on the next frame.
        _fanBoostCount = 0;

        if (_backgroundDrift)
        {
            transform.position += _backgroundDriftSpeed * Time.deltaTime * Vector3.right;
            // Background drift skips the pickup-area steering, clamping and Y-sort and just
            // scrolls until it goes offscreen.
            if (IsPastRightEdge()) LeanPool.Despawn(gameObject);
            return;
        }

        // Bag must actually be floating in the sea — not grabbed, trashed, or still tossed mid-throw.
        if (!isDrowned) return;
        float driftSpeed = seaManager != null ? seaManager.seaCurrentSpeed : 0.3f;
        // While the mouse hovers, add a flat boost plus the fish boost split across the hovered bags.
        if (_mouseHoverPushing)
        {
            // Mouse hover: additive flat boost — fixed at _hoverDriftSpeed, no per-hover scaling.
            driftSpeed += _hoverDriftSpeed;
            float fishBoost = Fish.TotalSpeedBoost;
            if (gameManager != null) fishBoost *= gameManager.fishCurrentBoostMultiplier;
            int hoverCount = 1;
            if (mouse != null && mouse.HoveredBagCount > 0) hoverCount = mouse.HoveredBagCount;
            // Splits the fish boost across hovered bags, scaled by 1.5: one hovered bag gets
            // fishBoost × 1.5, two get fishBoost × 0.75 each, three get fishBoost × 0.5. hoverCount
            // is at least 1, so the divisor is never zero.
            driftSpeed += fishBoost / (hoverCount / HoverSplitFactor);
        }
        // Pick drift direction by nearest Trash-bag PickupArea center; otherwise
        // default to the sea current's natural +X drift.
        Vector3 dir = Vector3.right;
        Vector3 distDir = Vector3.right;
        PickupArea target = FindClosestTrashBagPickupArea();
        if (target != null)
        {
            Vector3 toCenter = target.Center - transform.position;
            // Inside 0.25 units of the area center the bag stops and drift velocity snaps to zero
            // rather than easing out.
            if (toCenter.sqrMagnitude <= _atCenterThreshold * _atCenterThreshold)
            {
                DriftVelocity = Vector3.zero;
                return;
            }
            dir = toCenter.normalized;
            distDir = dir;
        }
        // Counter Current replaces the base drift with a leftward push unless the mouse is hovering;
        // the drift boost still follows the pickup direction.
        if (_counterCurrent && !_mouseHoverPushing)
        {
            distDir = Vector3.left;
            // This replaces the hover and current sum; the escort and fan boosts below still push
            // along the pickup direction.
            driftSpeed = _counterCurrentSpeed;
        }
        // Heavier bags drift more slowly.
        if (FinalWeight > 0) driftSpeed /= FinalWeight;
        // Lerp toward the target velocity rather than snapping, so direction/speed flips look smooth.
        Vector3 targetVelocity = driftSpeed * distDir;
        if (driftBoostThisFrame > 0f) targetVelocity += driftBoostThisFrame * dir;
        DriftVelocity = Vector3.Lerp(DriftVelocity, targetVelocity, _driftSpeedSmoothing * Time.deltaTime);
        transform.position += DriftVelocity * Time.deltaTime;
        // Clamping runs after the move, so the bag can't leave the sea area even under strong
        // boosts.
        ClampToSeaBounds();
        RefreshYSort();
    }

    /// <summary>Counter Current: this bag pushes AGAINST the sea current at
    /// <paramref name="speed"/> m/s. Cleared on OnEnable so the next pool spawn
    /// doesn't carry a stale flag.</summary>
    public void SetCounterCurrent(bool enabled, float speed)
    {
        _counterCurrent = enabled;
        _counterCurrentSpeed = speed;
    }

    /// <summary>Keep this bag's shadow glued to the field at <paramref name="groundY"/>:
    /// the shadow offset is re-anchored around the bag's CURRENT position so it stays put
    /// while the bag moves vertically. The default offset preserves the placement's shadow tweaks.</summary>
    public void PinShadowToGround(float groundY)
    {
        if (_pixelArtShadow == null) return;
        float absY = groundY + _defaultShadowOffset.y;
        Vector3 o = _defaultShadowOffset;
        // Sets the offset so shadow world Y equals groundY plus the default offset Y, whatever the
        // bag's height.
        o.y = absY - transform.position.y;
        _pixelArtShadow.offset = o;
    }

    /// <summary>Starts a one-shot field throw with the given impulse; the bag stops at throwStopAtY.</summary>
    public void LaunchThrowField(Vector2 impulse)
    {
        _throwVelocity = impulse;
        _throwActive = true;
        if (gameManager != null) gameManager.RemoveFromGrid(gameObject);
    }

    /// <summary>
    /// Advances the field throw arc in Update so the bag renders at that spot this frame.
    /// </summary>
    void SimulateThrowField()
    {
        if (!_throwActive) return;
        _throwVelocity.y -= _throwSimGravity * Time.deltaTime;
        transform.position += (Vector3)(_throwVelocity * Time.deltaTime);
        RefreshYSort();
    }


    void StopAt()
    {
        if (!_throwActive) return;
        // The landing test uses the randomized throwStopAtY, so tossed bags spread across
        // fieldLandingYRange.
        if (transform.position.y <= throwStopAtY)
        {
            _throwActive = false;
            Vector3 pos = transform.position;
            pos.y = throwStopAtY;
            transform.position = pos;
            RefreshYSort();
            // Re-added to the grid only on landing; LaunchThrowField took it off at throw start.
            if (gameManager != null) gameManager.AddToGrid(gameObject);
        }
    }
    
    private void CheckSeaSpot()
    {
        if (seaManager == null) return;
        
        float closestDist = float.MaxValue;
        SeaSpot closestSpot = null;
        foreach (SeaSpot spot in seaManager.allSeaSpots)
        {
            if (spot == null) continue;
            float dist = Vector2.Distance(transform.position, spot.transform.position);
            if (dist < closestDist)
            {
                closestDist = dist;
                closestSpot = spot;
            }
        }
        
        // A spot only triggers when it is the closest one and lies within 3 units.
        if (closestSpot != null && closestDist < 3f)
            closestSpot.ExecuteLogic(gameObject);
    }
    

    public void Drowned()
    {
        if (gameManager != null) gameManager.RemoveFromGrid(gameObject);
        if (itemRenderer != null) itemRenderer.sortingLayerName = defaultSortingLayer;
        transform.rotation = Quaternion.identity;
        if (_pixelArtShadow != null) _pixelArtShadow.SetShadowVisible(false);
        CheckSeaSpot();
        // isDrowned is set after CheckSeaSpot, so spot logic sees the bag as not yet floating.
        isDrowned = true;
        SetDecayStage(_stageDrowned);
        // The splash only plays while the game is at sea.
        if (SeaManager.AtSea && splashSound != null) { splashSound.pitch = Random.Range(0.9f, 1.1f); splashSound.Play(); }
        TryExecuteBehaviour(ItemBehaviorExecution.OnLanded);
        // Each call starts a fresh decay coroutine; the value starts from whatever binTrashValue
        // holds at this moment.
        _valueDecay = StartCoroutine(ValueDecay());
    }

    private IEnumerator ValueDecay()
    {
        double startValue = binTrashValue;
        float elapsed = 0f;
        // -1 matches no stage, so the first loop pass always pushes a stage to the animator.
        int stage = -1; // force first DecayStage push to a non-current value
        while (elapsed < valueDecayDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / valueDecayDuration;
            // Linear decay: with startValue 100 and valueDecayDuration 10, the value is 50 at 5 s
            // and 25 at 7.5 s. A zero duration skips the loop and despawns at once.
            binTrashValue = startValue * (1f - t); // linear: value ∝ remaining time
            if (binTrashValue < 0d) binTrashValue = 0d;
            // Stage thresholds: above 50% remaining, above _atCenterThreshold, then the last moments.
            float remaining = 1f - t;
            int newStage = DecayStageForRemaining(remaining);
            if (newStage != stage)
            {
                stage = newStage;
                SetDecayStage(stage);
            }
            // The coroutine runs for as long as the bag stays enabled; a sale that starts the
            // pickup arc doesn't stop it, and DespawnDecayed's _consumed guard then blocks the
            // double despawn.
            yield return null;
        }
        binTrashValue = 0d;
        DespawnDecayed();
    }

    private int DecayStageForRemaining(float remaining)
    {
        if (remaining > 0.5f) return _stageDrowned;   // more than 50 % left
        // _atCenterThreshold is 0.25, so this is the 25 %-remaining boundary; changing that drift
        // constant also shifts this decay stage.
        if (remaining > _atCenterThreshold) return _stageDecay50; // < 50 % left
        return _stageDecay25;                          // < 25 % left (cracks)
    }

    private void DespawnDecayed()
    {
        // _consumed is shared with SellInstant, so a bag that was already sold is not despawned a
        // second time by the decay path, and the reverse.
        if (_consumed) return;
        _consumed = true;
        if (gameManager != null)
        {
            gameManager.RemoveFromGrid(gameObject);
            gameManager.allSeaItems.Remove(gameObject);
        }
        if (seaManager != null) seaManager.allSeaItems.Remove(gameObject);
        SetDecayStage(_stageDespawning);
        if (itemRenderer == null)
        {
            LeanPool.Despawn(gameObject);
            return;
        }
        // The fade returns the bag to the pool on completion.
        itemRenderer.DOFade(0f, _despawnFadeDuration).OnComplete(() => LeanPool.Despawn(gameObject));
    }

    private void RandomizeStopAtY()
    {
        throwStopAtY = Random.Range(fieldLandingYRange.x, fieldLandingYRange.y);
    }
    
    private void Start()
    {
    }
    
    private void OnEnable()
    {
        // Contains keeps a re-enable from adding the bag twice; OnDisable removes it.
        if (!Active.Contains(this)) Active.Add(this);
        // OnEnable fires on EVERY pool re-activate, so all per-spawn state is reset here.
        isDrowned = false;
        _consumed = false;
        _throwActive = false;
        _snatchedBySeabird = false;
        ClaimedBySeabird = false;
        IsMidAirThrow = false;
        DriftVelocity = Vector3.zero;
        binTrashValue = 0;
        BinGumValue = 0;
        _behaviourFired = false;
        _knockbackVelocity = Vector3.zero;
        // Counter-current flags are cleared so a previous spawn's state doesn't bleed through.
        _counterCurrent = false;
        _counterCurrentSpeed = 0f;
        _driftBoostSpeed = 0f;
        _backgroundDrift = false;
        // Kills tweens left on the transform, such as the DOScale started by the pickup arc,
        // before this pooled reuse.
        DG.Tweening.DOTween.Kill(transform);
        if (transform.parent != null)
            transform.SetParent(null);
        // Reset transform — pooled bags may have been reparented, rotated or scaled.
        transform.rotation = Quaternion.identity;
        transform.localScale = Vector3.one;
        if (itemRenderer != null)
        {
            itemRenderer.sortingLayerName = defaultSortingLayer;
            // Clear any in-flight DOTween left from the despawn fade — without this
            // reclaimed bags sometimes spawn translucent.
            DG.Tweening.DOTween.Kill(itemRenderer);
            Color fresh = itemRenderer.color;
            fresh.a = 1f;
            itemRenderer.color = fresh;
        }
        // Restore the shadow state captured in Awake.
        if (_pixelArtShadow != null)
        {
            _pixelArtShadow.offset = _defaultShadowOffset;
            _pixelArtShadow.SetTransparency(_defaultShadowTransparency);
            _pixelArtShadow.SetShadowVisible(true);
        }
        // Special state is cleared before rerolling so a bag that was special last spawn only
        // stays special if the new roll hits.
        ClearSpecial();
        RollSpecial();
        SetDecayStage(_stageIdle);
        if (gameManager != null && itemRenderer != null) gameManager.RegisterYSort(transform, itemRenderer);
        // The spawn behaviour runs after every per-spawn reset, including the _behaviourFired
        // flag, so it fires once per spawn.
        TryExecuteBehaviour(ItemBehaviorExecution.OnSpawn);
    }

    /// <summary>World-space trigger overlap using the bag's actual sprite shape.</summary>
    public bool OverlapsCollider(Collider2D other)
    {
        if (hoverCollider == null) return false;
        if (other == null) return false;
        return hoverCollider.Distance(other).isOverlapped;
    }

    /// <summary>Drifts the bag rightward at <paramref name="speed"/> until it passes the
    /// right camera edge, then despawns it. `isDrowned` is set so the bag counts as floating.</summary>
    public void StartBackgroundDrift(float speed)
    {
        _backgroundDrift = true;
        _backgroundDriftSpeed = speed;
        isDrowned = true;
        if (_pixelArtShadow != null)
        {
            _pixelArtShadow.SetShadowVisible(false);
        }
        // Enter Drowned state directly — skip the throw/landing path. Forcing the update lets
        // the bag render in the Drowned anim on its first frame instead of one frame later.
        SetDecayStage(_stageDrowned);
        if (animator != null) animator.Update(0f);
    }

    public void HoverPush()
    {
        _mouseHoverPushing = true;
    }

    public void HoverPushStop() => _mouseHoverPushing = false;

    /// <summary>
    /// Additive per-FRAME drift boost. Consumed and cleared by <see cref="TickDrownDrift"/>,
    /// so a reporter that stops reporting fades out within one frame without leaving
    /// residual push. Boosts from several reporters are summed.
    /// </summary>
    public void ReportDriftBoost(float speed)
    {
        _driftBoostSpeed += speed;
    }

    /// <summary>
    /// Fan-drift aura reporter. Stacks onto <see cref="ReportDriftBoost"/>
    /// until <see cref="_maxFanBoosts"/> are reported in a single frame.
    /// </summary>
    public void ReportFanDriftBoost(float speed)
    {
        if (_fanBoostCount >= _maxFanBoosts) return;
        _fanBoostCount++;
        _driftBoostSpeed += speed;
    }

    /// <summary>
    /// Toggles the lightning hand's prefab parented to the bag plus a shared flash
    /// material on the item renderer. Idempotent — only spawns once per bag.
    /// </summary>
    public void SetElectrified(GameObject electricPrefab, Material flashMaterial, bool on)
    {
        if (on)
        {
            // A second on-call while already electrified does nothing, so it can't stack visuals
            // or overwrite the saved material.
            if (_electricVisual != null) return;
            if (electricPrefab == null) return;
            _electricVisual = LeanPool.Spawn(electricPrefab, transform.position, Quaternion.identity);
            _electricVisual.transform.SetParent(transform);
            if (flashMaterial != null && itemRenderer != null && _preElectrifiedMaterial == null)
            {
                _preElectrifiedMaterial = itemRenderer.sharedMaterial;
                itemRenderer.sharedMaterial = flashMaterial;
            }
        }
        else
        {
            if (_electricVisual != null)
            {
                // Unparented before despawning so the pooled visual isn't left as this bag's
                // child.
                _electricVisual.transform.SetParent(null);
                LeanPool.Despawn(_electricVisual);
                _electricVisual = null;
            }
            if (_preElectrifiedMaterial != null && itemRenderer != null)
                itemRenderer.sharedMaterial = _preElectrifiedMaterial;
            _preElectrifiedMaterial = null;
        }
    }

    // Closest Trash-bag PickupArea to this bag (distance to area's world-space center).
    // Returns null if no Trash-bag area is currently visible.
    private PickupArea FindClosestTrashBagPickupArea()
    {
        float best = float.MaxValue;
        PickupArea closest = null;
        foreach (PickupArea a in PickupArea.All)
        {
            if (a == null || a.Target != PickupTarget.TrashBags) continue;
            float d = (a.Center - transform.position).sqrMagnitude;
            if (d < best) { best = d; closest = a; }
        }
        return closest;
    }

    private void ClampToSeaBounds()
    {
        if (seaManager == null) return;
        Vector3 p = transform.position;
        p.x = Mathf.Clamp(p.x, seaManager.seaAreaXBounds.x, seaManager.seaAreaXBounds.y);
        p.y = Mathf.Clamp(p.y, seaManager.seaAreaYBounds.x, seaManager.seaAreaYBounds.y);
        transform.position = p;
    }

    private bool IsPastRightEdge()
    {
        Camera cam = GetRenderCamera();
        if (cam == null) return false;
        float halfWidth = cam.orthographicSize * cam.aspect;
        float rightEdge = cam.transform.position.x + halfWidth;
        return transform.position.x > rightEdge + 2f;
    }

    private Camera GetRenderCamera()
    {
        // Cutscenes and any moving camera need the live render camera, not a bounds snapshot.
        // Fall back to the first active camera so this also works when Camera.main isn't tagged.
        if (Camera.main != null) return Camera.main;
        foreach (Camera c in Object.FindObjectsByType<Camera>(FindObjectsSortMode.None))
        {
            if (c != null && c.isActiveAndEnabled) return c;
        }
        return null;
    }

    public void Grabbed()
    {
        isDrowned = false;
        // A held bag keeps its value; Drowned starts the decay afresh once it floats again.
        if (_valueDecay != null) StopCoroutine(_valueDecay);
    }

    /// <summary>
    /// Cashes this bag in immediately: pays the income/gum, shows the popups at the
    /// nearest bin, then the bag jumps+spins to the pickup center and pools.
    /// </summary>
    /// <returns>true if the sale happened (bag wasn't already consumed).</returns>
    public bool SellInstant(Vector3 pickupCenter)
    {
        if (_consumed) return false;
        if (gameManager == null) return false;

        // Marked consumed before any payout so a repeat call in the same frame returns false.
        _consumed = true;
        GameStats.SeaItemsSold++;
        if (!string.IsNullOrEmpty(pickupAchievement))
            AchievementManager.Unlock(pickupAchievement);
        if (_isSpecial && !string.IsNullOrEmpty(specialPickupAchievement))
            AchievementManager.Unlock(specialPickupAchievement);

        // Income stacks base value × special multiplier × serialized multiplier before GameManager
        // applies its own per-id rules; a fully decayed bag sells for that rule's result on zero.
        double trashAmount = binTrashValue * _specialIncomeMult * BinTrashValueMultiplier;
        double moneyAmount = gameManager.CalculateSeaItemIncome(id, trashAmount);
        gameManager.AddMoney(moneyAmount);

        double gumValue = BinGumValue * _specialGumMult * BinGumValueMultiplier;
        double gumAmount = gameManager.CalculateSeaItemGumIncome(id, gumValue);

        Bin popupBin = FindPopupBin();
        if (popupBin != null)
        {
            bool triggerGolden = _isSpecial && SpecialTriggerGoldenPopup;
            popupBin.ShowSellPopup(moneyAmount, transform.position, triggerGolden);
            popupBin.ShowGumPopup(gumAmount, transform.position);
        }

        gameManager.RemoveFromGrid(gameObject);
        gameManager.allSeaItems.Remove(gameObject);
        if (seaManager != null) seaManager.allSeaItems.Remove(gameObject);

        isDrowned = false;
        _knockbackVelocity = Vector3.zero;
        // The arc coroutine then owns the bag until it despawns; isDrowned is false, so drift
        // stops moving it.
        SetDecayStage(_stageIdle); // reset to clean for pool reuse
        StartCoroutine(ArcToCenterAndDespawn(pickupCenter));
        return true;
    }

    private IEnumerator ArcToCenterAndDespawn(Vector3 pickupCenter)
    {
        Vector3 start = transform.position;
        // Land at the right edge of the pickup area — far enough that the sell-popup clearly
        // detaches from the area's interior and reads as "handed off", then despawn.
        Vector3 target = new Vector3(pickupCenter.x + _pickupTargetXOffset, pickupCenter.y, start.z);
        float duration = _pickupArcDuration;
        // Multiplying the scale by 1 leaves it unchanged, so this tween has no visible effect.
        transform.DOScale(transform.localScale * 1f, duration);
        float spinDir = Random.value < 0.5f ? -1f : 1f;
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float f = Mathf.Clamp01(elapsed / duration);
            Vector3 pos = Vector3.Lerp(start, target, f);
            // 4·f·(1-f) peaks at 1 when f = 0.5, so the arc rises exactly _pickupArcHeight at
            // mid-flight and is back to zero at both ends.
            pos.y += _pickupArcHeight * f * (1f - f) * 4f;
            transform.position = pos;
            RefreshYSort();
            transform.Rotate(0f, 0f, spinDir * _pickupSpinSpeed * Time.deltaTime);
            yield return null;
        }
        transform.position = target;
        RefreshYSort();
        LeanPool.Despawn(gameObject);
    }

    private Bin FindPopupBin()
    {
        List<Bin> bins = gameManager.binComponents;
        if (bins.Count == 0) return null;
        float best = float.MaxValue;
        Bin closest = null;
        foreach (Bin bin in bins)
        {
            if (bin == null) continue;
            float dist = Vector3.Distance(bin.transform.position, transform.position);
            if (dist < best) { best = dist; closest = bin; }
        }
        return closest;
    }

    /// <summary>
    /// True while <see cref="ThrowBagArc"/> is animating this bag through the air.
    /// Only such a bag can be snatched by a seabird.
    /// </summary>
    public bool IsMidAirThrow { get; private set; }

    /// <summary>True while a seabird has claimed this bag.</summary>
    public bool ClaimedBySeabird { get; private set; }

    /// <summary>
    /// Claims the bag for a seabird. Returns false if a seabird already claimed it.
    /// </summary>
    public bool TryClaimBySeabird()
    {
        if (ClaimedBySeabird) return false;
        ClaimedBySeabird = true;
        return true;
    }

    /// <summary>Releases a seabird claim without destroying the bag.
    /// No other state change on the bag itself.</summary>
    public void ReleaseSeabirdClaim() => ClaimedBySeabird = false;

    /// <summary>
    /// Parabolic throw from <paramref name="start"/> to <paramref name="target"/>, peaking
    /// throwPeakAboveTarget above the landing point. Invokes <paramref name="onLanded"/> on
    /// arrival unless a seabird snatched the bag mid-air.
    /// </summary>
    public IEnumerator ThrowBagArc(Vector3 start, Vector3 target, System.Action onLanded = null)
    {
        // The apex sits at least throwPeakAboveTarget above `start` and that much above the landing Y.
        // rise = v/g, fall = sqrt(2·(peak - target)/g).
        float riseHeight = target.y - start.y + throwPeakAboveTarget;
        // With a target below the start, target.y - start.y + peak falls under the peak; the clamp
        // keeps the apex at least throwPeakAboveTarget above start, and the fall then lasts longer
        // than the rise.
        if (riseHeight < throwPeakAboveTarget) riseHeight = throwPeakAboveTarget;
        float upSpeed = Mathf.Sqrt(2f * throwGravity * riseHeight);
        float peakY = start.y + riseHeight;
        float riseTime = upSpeed / throwGravity;
        // Falling from peakY to target.y under throwGravity takes sqrt(2·drop/g). Example: g = 40,
        // riseHeight = 4 gives upSpeed ≈ 17.9, riseTime ≈ 0.45 s; if the drop is also 4, fallTime
        // ≈ 0.45 s and totalTime ≈ 0.9 s.
        float fallTime = Mathf.Sqrt(2f * (peakY - target.y) / throwGravity);
        float totalTime = riseTime + fallTime;
        // Constant horizontal velocity across the whole arc, sized so the bag arrives at
        // target.X exactly when the rise+fall timer expires — no parabolic X wobble.
        float horizSpeed = (target.x - start.x) / totalTime;

        Vector3 velocity = new Vector3(horizSpeed, upSpeed, 0f);
        Vector3 pos = start;
        float elapsed = 0f;

        if (itemRenderer != null)
            itemRenderer.sortingLayerName = thrownSortingLayer;

        IsMidAirThrow = true;
        while (elapsed < totalTime)
        {
            // A seabird snatch takes over the bag's position from here — just bail.
            if (_snatchedBySeabird) yield break;
            velocity.y -= throwGravity * Time.deltaTime;
            pos += velocity * Time.deltaTime;
            transform.position = pos;
            RefreshYSort();
            elapsed += Time.deltaTime;
            yield return null;
        }

        // IsMidAirThrow drops to false before the snatch check, so a seabird can only claim the
        // bag while the arc is still in flight.
        IsMidAirThrow = false;

        // A snatch on the last arc frame still skips the snap to target and the onLanded call.
        if (_snatchedBySeabird) yield break;

        transform.position = target;
        RefreshYSort();
        onLanded?.Invoke();
    }

    /// <summary>
    /// Seabird snatch of a bag that is currently in its throw arc. Returns false if the
    /// bag isn't mid-air or was already snatched.
    /// </summary>
    public bool SnatchBySeabird()
    {
        if (!IsMidAirThrow) return false;
        if (_snatchedBySeabird) return false;
        _snatchedBySeabird = true;
        // Clearing the flag at once stops a second bird from snatching the same bag.
        IsMidAirThrow = false;
        // Pull it off the grid + allSeaItems so other scans don't see the same bag.
        if (gameManager != null)
        {
            gameManager.RemoveFromGrid(gameObject);
            gameManager.allSeaItems.Remove(gameObject);
        }
        if (seaManager != null) seaManager.allSeaItems.Remove(gameObject);
        return true;
    }

    public void DespawnFromSeabird()
    {
        // The bag may be a bird's child; it is unparented first so the pool doesn't keep it under
        // the bird.
        transform.SetParent(null);
        LeanPool.Despawn(gameObject);
    }

    /// <summary>
    /// Drops a bag the seabird is carrying: reparents it to world space, then lets it fall
    /// straight down to <paramref name="fallTargetY"/> and drown like any dropped sea bag.
    /// </summary>
    public void DropAndDrown(float fallTargetY, System.Action onDrowned = null)
    {
        // Reparent out of the bird — otherwise the per-frame position write would be
        // relative to the bird.
        transform.SetParent(null);
        if (itemRenderer != null)
            itemRenderer.sortingLayerName = thrownSortingLayer;
        // Re-register Y-sort under the new parent.
        if (gameManager != null && itemRenderer != null)
        {
            gameManager.UnregisterYSort(itemRenderer);
            gameManager.RegisterYSort(transform, itemRenderer);
        }
        // The snatch removed this bag from allSeaItems; put it back (deduped via Contains).
        if (gameManager != null && !gameManager.allSeaItems.Contains(gameObject))
            gameManager.allSeaItems.Add(gameObject);
        if (seaManager != null && !seaManager.allSeaItems.Contains(gameObject))
            seaManager.allSeaItems.Add(gameObject);
        StartCoroutine(FallThenDrown(fallTargetY, onDrowned));
    }

    private System.Collections.IEnumerator FallThenDrown(float fallTargetY, System.Action onDrowned)
    {
        // Plain Y-only fall. PinShadowToGround keeps the shadow anchored to the ground
        // at the landing Y while the bag falls.
        Vector3 pos = transform.position;
        // If the bag already sits at or below the target, the loop is skipped and it snaps to
        // fallTargetY.
        while (pos.y > fallTargetY)
        {
            pos.y = Mathf.MoveTowards(pos.y, fallTargetY, _dropFallSpeed * Time.deltaTime);
            transform.position = pos;
            RefreshYSort();
            PinShadowToGround(fallTargetY);
            yield return null;
        }
        pos.y = fallTargetY;
        transform.position = pos;
        RefreshYSort();
        // Drowned runs before the callback, so the caller sees the bag already floating and
        // decaying.
        Drowned();
        onDrowned?.Invoke();
    }

    /// <summary>
    /// Asks GameManager to re-sort the bag's SpriteRenderer so its sortingOrder
    /// matches its current world Y. Called every frame while the bag moves.
    /// </summary>
    public void RefreshYSort()
    {
        if (gameManager != null && itemRenderer != null)
            gameManager.RefreshYSort(transform, itemRenderer);
    }

    /// <summary>Puts the carried bag on the carried sorting layer until ResetSortingLayer.</summary>
    public void SetCarriedSortingLayer()
    {
        if (itemRenderer != null)
            itemRenderer.sortingLayerName = carriedSortingLayer;
    }

    public void ResetSortingLayer()
    {
        if (itemRenderer != null)
            itemRenderer.sortingLayerName = defaultSortingLayer;
    }

    void OnDisable()
    {
        // Passing null is fine when turning off: the off branch never reads the prefab or the
        // material.
        SetElectrified(null, null, false);
        Active.Remove(this);
        // Y-sort unregistering needs GameManager; without one, only the static list is kept up to
        // date.
        if (gameManager == null) return;
        if (itemRenderer != null) gameManager.UnregisterYSort(itemRenderer);
    }
}
