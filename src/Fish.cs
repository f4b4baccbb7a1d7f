using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives one fish. Each frame it electrifies nearby drowned bags, then either chases a claimed bag
/// (auto-targeting) or gathers at the cursor over the bags, or wanders. All movement stays clamped
/// to the sea bounds.
/// </summary>
public class Fish : MonoBehaviour
{
    private const string SharkLookLogPrefix = "[FishSharkLook]";

    // --- Movement -----------------------------------------------------------
    // Acceleration and velocity cap are in world units per second. The fish
    // keeps inertia: it accelerates toward its target and asymptotically
    // approaches it (no overshoot), so its travel range stays tightly bounded
    // around the point it is targeting.
    private const float _maxSpeed = 6f;
    // While swimming toward a sell bag the fish gets a speed boost and stronger
    // steering, so it arrives at the bag faster.
    private const float _bagSpeedMultiplier = 8f;
    private const float _bagReactivity = 2.5f;
    private const float _gatherRadius = 2f;

    [SerializeField]
    private float speedBoost = 0.5f;

    // World-space velocity of the fish, carried frame to frame so it can steer
    // and decelerate smoothly (the inertia).
    private Vector3 _velocity = Vector3.zero;

    /// <summary>
    /// OnEnable and OnDisable keep these two totals balanced, so every enabled fish is counted
    /// exactly once.
    /// </summary>
    public static int Count = 0;
    public static float TotalSpeedBoost = 0f;

    // --- Behaviour ----------------------------------------------------------
    private const float _fleeDistance = 5f;            // how far the fish bolts from the cursor when the gather ends
    private const float _swirlStrength = 2.5f;         // how wide the circling distortion is
    private const float _swirlDecay = 2f;              // ...and how quickly it dies down
    private const float _steerAccel = 30f;             // acceleration in world units per second squared
    private const float _arriveDistance = 1.5f;        // distance over which the fish eases into a stop at its target
    private const float _rotateMinSpeed = 0.5f;        // below this speed the fish just eases back upright

    // --- Wandering (while idle) ---------------------------------------------
    private const float _wanderRadius = 4f;            // how far from its anchor point the fish drifts
    private const float _wanderSpeed = 0.35f;          // how fast its random roaming point changes
    private const float _swimWiggleAmount = 1.6f;      // strength of the swim wiggle
    private const float _swimWiggleSpeed = 9f;         // tail-beat speed of the wiggle
    private const float _turnSmoothing = 8f;           // how smoothly the sprite leans into its heading
    private const float _randomness = 0.4f;            // personal speed variation per fish

    // When the gather ends, the velocity is blended this far toward the flee
    // velocity; the remaining 15% keeps some of the fish's current heading so
    // the bolt does not snap off-axis.
    private const float _fleeVelocityBlend = 0.85f;

    // --- Sell-target claiming -----------------------------------------------
    // A sea bag counts as "in contact" with the fish once the fish is within
    // this distance of it. The fish then stays locked on (pinned by the
    // latch below) until the sale happens.
    private const float _pushContactRadius = 1f;
    // When multiple fish chase the same drifting item, each one locks onto a
    // slightly different orbital offset so they end up spreading around the
    // shared target instead of all pushing on the exact same point.
    private const float _autoTargetSpread = 0.6f;

    // While the shark is unlocked, the current boost a fish contributes to its
    // bag is multiplied by this.
    private const float _sharkPushMultiplier = 2f;

    // Fish thunder: drowned bags within this radius are electrified and pushed
    // with this boost (divided by the bag's weight).
    private const float _thunderRadius = 4f;
    private const float _thunderBoost = 2f;

    private Mouse _mouse;
    private GameManager _gameManager;
    private SeaManager _seaManager;
    private SpriteRenderer _spriteRenderer;
    private Sprite _defaultSprite;
    private Animator _animator;
    private RuntimeAnimatorController _defaultAnimator;
    // Point the fish wanders around while idle.
    private Vector3 _wanderAnchor;
    private bool _wasHovering;
    // How long the fish has been gathering at the bags; drives the swirl decay.
    private float _hoverTime;
    // Random offset around the cursor so the whole group circles together instead
    // of stacking on the exact same point, plus a per-fish speed factor so no two
    // fish move identically.
    private Vector3 _gatherOffset = Vector3.zero;
    private float _speedVariation = 1f;
    // Scales steering acceleration and rotation smoothing; higher while heading to a bag.
    private float _reactivity = 1f;
    
    private float _seed; // personal offset so each fish has its own random path

    // The bag this fish has claimed, and whether it has touched it yet.
    private SeaItem _chasedTarget;
    private bool _pushLatched;

    // Drowned bags this fish is currently electrifying: electrify ones in range,
    // extinguish ones it has left.
    private readonly HashSet<SeaItem> _thunderBagsThisFrame = new HashSet<SeaItem>();
    /// <summary>
    /// This holds the set electrified on the previous tick. It is compared with
    /// _thunderBagsThisFrame to find bags that must be switched off.
    /// </summary>
    private readonly HashSet<SeaItem> _thunderBags = new HashSet<SeaItem>();

    // How many fish currently target each bag, so newly claimed fish can prefer
    // less crowded bags instead of everyone piling onto the same target.
    private static readonly Dictionary<SeaItem, int> _targetCounts = new Dictionary<SeaItem, int>();

    // Live fish, for RefreshSharkLook (buy/sell while fish are active).
    private static readonly List<Fish> _active = new List<Fish>();

    // Caps how many shark-look debug lines get logged.
    private static int _debugSharkLookLogsRemaining = 20;

    public static void RefreshSharkLook()
    {
        Debug.Log($"{SharkLookLogPrefix} RefreshSharkLook activeFish={_active.Count}");
        for (int i = 0; i < _active.Count; i++)
        {
            if (_active[i] != null)
            {
                _active[i].ApplySharkLook();
            }
        }
    }

    /// <summary>
    /// Statics survive between play sessions when domain reload is off, so they are reset before
    /// any scene loads. The 20 here must match the field initializer.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void ResetStatics()
    {
        Count = 0;
        TotalSpeedBoost = 0f;
        _targetCounts.Clear();
        _active.Clear();
        _debugSharkLookLogsRemaining = 20;
    }

    /// <summary>
    /// A bag with no entry counts as zero targeters.
    /// </summary>
    private static int TargetCount(SeaItem item)
    {
        return _targetCounts.TryGetValue(item, out int count) ? count : 0;
    }

    private static void AddTargeter(SeaItem item)
    {
        _targetCounts[item] = TargetCount(item) + 1;
    }

    /// <summary>
    /// The entry is removed once the count reaches zero, so the dictionary does not keep sold bags
    /// alive. Removing an unknown bag gives -1 and is also just removed.
    /// </summary>
    private static void RemoveTargeter(SeaItem item)
    {
        int count = TargetCount(item) - 1;
        if (count <= 0)
        {
            _targetCounts.Remove(item);
        }
        else
        {
            _targetCounts[item] = count;
        }
    }

    /// <summary>
    /// The default sprite and animator are captured here, before ApplySharkLook can swap them, so
    /// the look can be reverted later.
    /// </summary>
    private void Awake()
    {
        _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        if (_spriteRenderer != null)
        {
            _defaultSprite = _spriteRenderer.sprite;
        }

        _animator = GetComponentInChildren<Animator>();
        if (_animator != null)
        {
            _defaultAnimator = _animator.runtimeAnimatorController;
        }

        // The seed spans 0..100. SwirlOffset splits the spin direction at 50, and WanderPoint uses
        // the seed as a noise row.
        _seed = Random.Range(0f, 100f);
        // +/- 40% around the base speed (0.6 .. 1.4) gives every fish its own rhythm.
        _speedVariation = 1f + Random.Range(-_randomness, _randomness);

        // This lookup happens in Awake because OnEnable, which runs before Start, already needs
        // _gameManager for ApplySharkLook.
        var gameManagerGO = GameObject.FindGameObjectWithTag("GameManager");
        if (gameManagerGO != null)
            _gameManager = gameManagerGO.GetComponent<GameManager>();
    }

    private void OnEnable()
    {
        Count++;
        TotalSpeedBoost += speedBoost;
        // The Contains check keeps a re-enabled fish from being listed twice.
        if (!_active.Contains(this))
        {
            _active.Add(this);
        }

        if (_seaManager == null)
        {
            _seaManager = FindObjectOfType<SeaManager>();
        }

        // Any fish that ends up outside the sea area is pulled back inside
        // right away so it never lingers on top of the bins.
        transform.position = ClampToSeaBounds(transform.position);

        ApplySharkLook();
    }

    /// <summary>
    /// Releasing the claim here keeps _targetCounts from counting fish that are no longer active.
    /// </summary>
    private void OnDisable()
    {
        Count--;
        TotalSpeedBoost -= speedBoost;
        _active.Remove(this);
        ReleaseTarget();
        StopFishThunder();
    }

    /// <summary>
    /// Swaps between the shark visuals and the cached defaults. It is called on enable and from
    /// RefreshSharkLook, so it must be safe to call repeatedly.
    /// </summary>
    private void ApplySharkLook()
    {
        if (_gameManager == null)
        {
            LogSharkLook("skipped: GameManager is null");
            return;
        }

        // GameManager must invoke this after SharkUnlocked is already true,
        // or useShark stays false.
        bool useShark = _gameManager.SharkUnlocked
                        && _gameManager.SharkSprite != null;

        if (_spriteRenderer != null)
        {
            // If Awake found no sprite yet, the first sprite seen here becomes the default to
            // restore.
            if (_defaultSprite == null)
            {
                _defaultSprite = _spriteRenderer.sprite;
            }

            if (useShark)
            {
                _spriteRenderer.sprite = _gameManager.SharkSprite;
            }
            else
            {
                _spriteRenderer.sprite = _defaultSprite;
            }
        }

        if (_animator != null)
        {
            // The shark sprite can be applied without a shark animator, in which case the default
            // controller is kept.
            if (useShark && _gameManager.SharkAnimator != null)
            {
                _animator.runtimeAnimatorController = _gameManager.SharkAnimator;
            }
            else
            {
                _animator.runtimeAnimatorController = _defaultAnimator;
            }
        }

        LogSharkLook(
            $"applied useShark={useShark}, SharkUnlocked={_gameManager.SharkUnlocked}, " +
            $"SharkSprite={_gameManager.SharkSprite != null}, " +
            $"SharkAnimator={_gameManager.SharkAnimator != null}, " +
            $"spriteRenderer={_spriteRenderer != null}, animator={_animator != null}, " +
            $"activeFish={_active.Count}");
    }

    /// <summary>
    /// The budget is static, so the 20 lines are shared by all fish rather than given to each one.
    /// </summary>
    private void LogSharkLook(string message)
    {
        if (_debugSharkLookLogsRemaining <= 0)
        {
            return;
        }

        _debugSharkLookLogsRemaining--;
        Debug.Log($"{SharkLookLogPrefix} {name}: {message}");
    }

    // Releases this fish's current sell-target claim, if any. Called when the
    // fish disables, hands control back to the wander logic while chasing a
    // target that is no longer valid, or stops chasing on its own.
    private void ReleaseTarget()
    {
        // The reference itself is checked: a destroyed bag compares equal to null but still
        // holds an entry in _targetCounts.
        if ((object)_chasedTarget != null)
        {
            RemoveTargeter(_chasedTarget);
        }

        _chasedTarget = null;
        _pushLatched = false;
    }

    // While fish thunder is on, electrifies every drowned bag within range of
    // this fish and pushes it with a boost divided by the bag's weight. Bags
    // leaving this fish's range, or the buff expiring, are extinguished so the
    // aura never lingers after its push has worn off.
    private void TickFishThunder()
    {
        if (_gameManager == null)
            return;

        if (!_gameManager.FishThunder)
        {
            StopFishThunder();
            return;
        }

        // This frame's set is rebuilt from scratch; only bags in range now stay electrified.
        _thunderBagsThisFrame.Clear();
        float radiusSqr = _thunderRadius * _thunderRadius;
        Vector3 pos = transform.position;

        for (int k = 0; k < SeaItem.Active.Count; k++)
        {
            SeaItem item = SeaItem.Active[k];
            if (item == null || !item.isDrowned)
            {
                continue;
            }

            Vector3 delta = item.transform.position - pos;
            if (delta.sqrMagnitude > radiusSqr)
            {
                continue;
            }

            item.SetElectrified(
                _gameManager.FishThunderElectricPrefab,
                _gameManager.FishThunderElectrifiedMaterial,
                true);

            // The boost is divided by weight, e.g. weight 4 gives 2 / 4 = 0.5. A weight of zero or
            // less leaves the full 2.
            float thunderBoost = _thunderBoost;
            float weight = item.FinalWeight;
            if (weight > 0f)
            {
                thunderBoost /= weight;
            }
            item.ReportDriftBoost(thunderBoost);

            _thunderBagsThisFrame.Add(item);
        }

        // Bags that were lit last tick but are out of range now are switched off. Destroyed
        // entries are skipped.
        foreach (SeaItem item in _thunderBags)
        {
            if (item == null)
            {
                continue;
            }

            if (_thunderBagsThisFrame.Contains(item))
            {
                continue;
            }

            item.SetElectrified(
                _gameManager.FishThunderElectricPrefab,
                _gameManager.FishThunderElectrifiedMaterial,
                false);
        }

        // This frame's set is copied into _thunderBags so the next tick can diff against it.
        _thunderBags.Clear();
        foreach (SeaItem item in _thunderBagsThisFrame)
        {
            _thunderBags.Add(item);
        }
    }

    // Extinguishes the electric effect on every bag this fish is still
    // electrifying, for example when its buff has just expired or the fish
    // itself disabled.
    private void StopFishThunder()
    {
        // With nothing lit, the early return skips work on every tick while the buff is off.
        if (_thunderBags.Count == 0)
        {
            return;
        }

        foreach (SeaItem item in _thunderBags)
        {
            // Without a GameManager the prefab and material cannot be passed, so those bags are
            // only dropped from the set.
            if (item == null || _gameManager == null)
            {
                continue;
            }

            item.SetElectrified(
                _gameManager.FishThunderElectricPrefab,
                _gameManager.FishThunderElectrifiedMaterial,
                false);
        }

        _thunderBags.Clear();
        _thunderBagsThisFrame.Clear();
    }

    void Start()
    {
        // Grab the mouse and both managers once up front instead of searching
        // for them per frame.
        _mouse = FindObjectOfType<Mouse>();
        var gameManagerGO = GameObject.FindGameObjectWithTag("GameManager");
        if (gameManagerGO != null)
            _gameManager = gameManagerGO.GetComponent<GameManager>();
        
        if (_seaManager == null)
        {
        _seaManager = FindObjectOfType<SeaManager>();
        }

        // Make sure even a fish spawned outside the sea starts its life on the
        // sea side of the bins.
        transform.position = ClampToSeaBounds(transform.position);

        // Wander around the fish's own starting point in the sea.
        _wanderAnchor = transform.position;
    }

    void Update()
    {
        TickFishThunder();

        bool hoveringBags = _mouse != null && _mouse.IsHoveringBags;

        // Auto-targeting sends the fish after drowned bags in the sea, unless
        // the cursor is over the bags, where the hover behaviour takes over.
        bool autoTargeting = _gameManager != null && _gameManager.FishAutoTargeting && !hoveringBags;
        // The early return skips the hover and wander logic below. UpdateAutoTargeting steers and
        // moves the fish itself.
        if (autoTargeting)
        {
            UpdateAutoTargeting();
            return;
        }

        // Not auto-targeting: drop any claimed bag.
        ReleaseTarget();

        Vector3 target;
        if (hoveringBags)
        {
            // _gatherOffset and _hoverTime are set only on the first hovering frame, so each fish
            // keeps one gather spot and the swirl decays from arrival.
            if (!_wasHovering)
            {
                // Just arrived at the bags: pick a random spot to gather at.
                Vector2 spot = Random.insideUnitCircle * _gatherRadius;
                _gatherOffset = new Vector3(spot.x, spot.y, 0f);
                _hoverTime = 0f;
            }
            _hoverTime += Time.deltaTime;

            // Swim to the fish's own gather spot near the cursor, swirling
            // around it at first.
            Vector3 bagsPosition = GetCursorPosition() + _gatherOffset;

            target = bagsPosition + SwirlOffset(bagsPosition);
            // The anchor follows the fish while gathering, so wandering resumes from wherever it
            // ends up.
            _wanderAnchor = transform.position;

            // While at the sell bags, the shark sells drowned bags it touches.
            TrySharkSellNearby();
        }
        else
        {
            // This is the frame the hover ended; it also fires after auto-targeting stops, since
            // auto-targeting sets _wasHovering.
            if (_wasHovering)
            {
                // Just released: bolt away from the cursor. The away direction
                // points from the cursor through the fish's current position;
                // if the fish sits right on the cursor a random direction is used.
                Vector3 away = transform.position - GetCursorPosition();
                if (away.sqrMagnitude < 0.0001f)
                    away = Random.insideUnitCircle;
                away.z = 0f;
                away.Normalize();

                // Kick the velocity toward a fast flee velocity and move the
                // wander anchor out along the away vector, so the fish bolts
                // cleanly away from the cursor.
                Vector3 fleeBoostVelocity = away * _maxSpeed * 8f;
                _velocity = Vector3.Lerp(_velocity, fleeBoostVelocity, _fleeVelocityBlend);
                _wanderAnchor = ClampToSeaBounds(transform.position + away * _fleeDistance);
            }

            target = WanderPoint();
        }

        // This must be stored after the branch above, because the branch compares against the
        // previous frame's value.
        _wasHovering = hoveringBags;

        Steer(target, hoveringBags);

        ApplyMovement();
    }

    // Each tick: re-claim a drifting bag if the previous target was sold or
    // disappeared, then head straight at it with a personal orbital offset so
    // multiple fish spread around a single shared target.
    private void UpdateAutoTargeting()
    {
        // Drop the claim if the bag is gone or no longer drowned, so a new
        // target gets picked this frame.
        if (_chasedTarget == null || !_chasedTarget.isDrowned)
        {
            ReleaseTarget();
            _chasedTarget = ClaimSeaItem();
            if (_chasedTarget != null)
            {
                // The orbit offset is picked once per claim, so a fish keeps the same spot around
                // its bag.
                Vector2 orbit = Random.insideUnitCircle * _autoTargetSpread;
                _gatherOffset = new Vector3(orbit.x, orbit.y, 0f);
            }
        }

        // With no drowned bag at all, the fish wanders. _wasHovering is cleared so no flee fires
        // later.
        if (_chasedTarget == null)
        {
            _wasHovering = false;
            Steer(WanderPoint(), false);
            ApplyMovement();
            return;
        }

        Vector3 targetPos = _chasedTarget.transform.position;
        _wanderAnchor = transform.position;

        float contactDistSqr = _pushContactRadius;
        bool nowInContact = (targetPos - transform.position).sqrMagnitude <= contactDistSqr;

        // Once a fish gets within contact range of its bag, it stays latched
        // to that bag until the claim is released.
        if (nowInContact) _pushLatched = true;

        // While latched, the fish pours its speed boost into the bag every
        // frame, divided by however much that bag currently weighs. The shark,
        // when unlocked, contributes a bigger push.
        if (_pushLatched)
        {
            // Example: boost 0.5, multiplier 1, shark ×2 gives 1.0; a bag of weight 4 then
            // receives 0.25.
            float currentSpeedBoost = speedBoost;
            if (_gameManager != null)
                currentSpeedBoost *= _gameManager.fishCurrentBoostMultiplier;

            if (_gameManager != null && _gameManager.SharkUnlocked)
                currentSpeedBoost *= _sharkPushMultiplier;

            float currentEffectWeight = _chasedTarget.FinalWeight;
            if (currentEffectWeight > 0f)
                currentSpeedBoost /= currentEffectWeight;

            _chasedTarget.ReportDriftBoost(currentSpeedBoost);
        }

        // The shark sells the bag as soon as the fish makes contact.
        if (nowInContact)
            TrySharkSell(_chasedTarget);

        // Chasing counts as hovering, so when auto-targeting turns off the next Update runs the
        // flee kick.
        _wasHovering = true;
        Steer(targetPos + _gatherOffset, true);
        ApplyMovement();
    }

    private void TrySharkSell(SeaItem item)
    {
        if (item == null)
            return;

        // The shark only eats bags that have drowned in the sea.
        if (!item.isDrowned)
            return;

        // SharkSellsId also returns false until the shark is unlocked.
        if (!SharkSellsId(item.id))
            return;

        if (_seaManager == null)
            return;

        _seaManager.SellSeaItemToNearestPickup(item);
    }

    // The shark only hunts items whose id is in its sell list, and only once
    // it has been unlocked.
    private bool SharkSellsId(int id)
    {
        if (_gameManager == null)
            return false;

        return _gameManager.SharkUnlocked
               && _gameManager.SharkSellIds.Contains(id);
    }

    // While at the sell bags, the shark checks drowned sea items within contact
    // range of where it is swimming and sells them to the nearest pickup.
    private void TrySharkSellNearby()
    {
        if (_gameManager == null)
            return;

        if (!_gameManager.SharkUnlocked)
            return;

        // An empty sell list skips scanning every sea item.
        if (_gameManager.SharkSellIds.Count == 0)
            return;

        float contactDistSqr = _pushContactRadius;
        for (int i = 0; i < SeaItem.Active.Count; i++)
        {
            SeaItem item = SeaItem.Active[i];
            if (item == null || !item.isDrowned)
                continue;

            if (!SharkSellsId(item.id))
                continue;

            if ((item.transform.position - transform.position).sqrMagnitude > contactDistSqr)
                continue;

            TrySharkSell(item);
        }
    }

    // Picks the least-contested bag still roaming the sea (fewest fish already
    // targeting it), preferring the nearest of those. The fish then holds that
    // bag until it catches it, even if another fish comes closer later.
    private SeaItem ClaimSeaItem()
    {
        if (_seaManager == null)
            return null;

        // Two candidates are tracked: the nearest bag no fish has claimed, and the least-claimed
        // bag with distance breaking ties.
        float nearestFreeDistSqr = float.MaxValue;
        SeaItem nearestFree = null;
        int fewestTargeters = int.MaxValue;
        float fewestDistSqr = float.MaxValue;
        SeaItem fewestTargeted = null;

        for (int i = 0; i < SeaItem.Active.Count; i++)
        {
            SeaItem item = SeaItem.Active[i];
            if (item == null || !item.isDrowned)
                continue;

            float d = (item.transform.position - transform.position).sqrMagnitude;
            int count = TargetCount(item);

            if (count == 0 && d < nearestFreeDistSqr)
            {
                nearestFreeDistSqr = d;
                nearestFree = item;
            }

            // Track a fallback even if every bag already has a chaser, so the
            // fish still gets a target when no bag is free.
            if (count < fewestTargeters || (count == fewestTargeters && d < fewestDistSqr))
            {
                fewestTargeters = count;
                fewestDistSqr = d;
                fewestTargeted = item;
            }
        }

        // A free bag always wins. Otherwise the least-crowded bag is chosen. With no drowned bags
        // this is null and nothing is counted.
        SeaItem chosen = nearestFree ?? fewestTargeted;
        if (chosen != null)
        {
            AddTargeter(chosen);
        }

        return chosen;
    }

    // While the cursor rests on the bag drop zone, the fish swim out to a spot
    // near the cursor and then *circle* around it. The circling is a local,
    // temporary distortion that is strongest right after the fish arrives and
    // decays away over time, so after a short swirl they settle into a calm,
    // steady gather around the cursor. The offset is perpendicular to the
    // fish→gather-point direction, so the fish keeps stable distance — no
    // radial overshoot.
    private Vector3 SwirlOffset(Vector3 gatherPoint)
    {
        Vector3 toGather = gatherPoint - transform.position;
        toGather.z = 0f;
        if (toGather.sqrMagnitude < 0.0001f)
            return Vector3.zero;

        Vector3 direction = toGather.normalized;
        // Half of the fish circle one way, the other half the other way.
        float spin = _seed < 50f ? 1f : -1f;
        Vector3 perpendicular = new Vector3(-direction.y, direction.x, 0f) * spin;
        // The swirl decays exponentially; e.g. after 0.5 s it is exp(-1) ≈ 0.37, giving an offset
        // of 2.5 × 0.37 ≈ 0.92.
        float decay = Mathf.Exp(-_hoverTime * _swirlDecay);
        return perpendicular * _swirlStrength * decay;
    }

    private Vector3 GetCursorPosition()
    {
        // Fall back to the fish's own position if there is no mouse, so nothing
        // swims off into the corner.
        if (_mouse != null)
            return _mouse.transform.position;

        return transform.position;
    }

    // Wander point comes from a slowly scrolling Perlin noise per fish, so
    // the point drifts around smoothly around the wander anchor and never stays
    // fixed too long. `seed` gives each fish its own unique noise pattern.
    private Vector3 WanderPoint()
    {
        // Scrolling slowly along the noise keeps the point moving smoothly instead of jumping.
        float t = Time.time * _wanderSpeed;
        // A second, shifted noise row is sampled for the y axis so the two
        // axes aren't identical.
        float offsetX = Mathf.PerlinNoise(_seed, t) - 0.5f;
        float offsetY = Mathf.PerlinNoise(_seed + 50f, t) - 0.5f;
        // Noise lies in 0..1, so each offset is within ±0.5. Multiplied by 4 × 2 that gives ±4,
        // which is the wander radius.
        return _wanderAnchor + new Vector3(offsetX, offsetY, 0f) * _wanderRadius * 2f;
    }

    // Updates the velocity by accelerating toward the target. Because the
    // desired speed shrinks with the remaining distance, the fish slows down
    // smoothly as it nears the target and never blows past it.
    // `swimmingToBag` gives a stronger steer and a big speed boost so the fish
    // reaches the bags faster.
    private void Steer(Vector3 target, bool swimmingToBag)
    {
        // Never steer toward a point outside the sea, otherwise the fish would
        // accelerate at the wall (pushing against the bins) and spend a lot of
        // time nudging back.
        target = ClampToSeaBounds(target);

        Vector3 toTarget = target - transform.position;
        toTarget.z = 0f;
        float distance = toTarget.magnitude;

        // Slow down as it gets close to the target (arrive behaviour), and is
        // capped so a far-away target never accelerates it past the max speed.
        float speedCap = _maxSpeed * _speedVariation;
        if (swimmingToBag)
        {
            speedCap *= _bagSpeedMultiplier;
        }
        // Toward a bag both the cap and the easing distance grow ×8. For example, with no speed
        // variation the cap goes from 6 to 48 and the easing distance from 1.5 to 12.
        float arriveScale = _arriveDistance;
        if (swimmingToBag)
        {
            arriveScale *= _bagSpeedMultiplier;
        }
        // Beyond the arrive distance the scale is 1; inside it, desired speed falls linearly to 0
        // at the target.
        float scale = Mathf.Clamp01(distance / arriveScale);
        float desiredSpeed = speedCap * scale;

        Vector3 desiredDirection = distance > 0.0001f ? toTarget / distance : Vector3.zero;
        Vector3 desiredVelocity = desiredDirection * desiredSpeed;

        if (swimmingToBag)
        {
            // A little extra side-to-side motion while heading to the bag so it
            // looks lively instead of only changing speed in a straight line.
            Vector3 travelDir = _velocity.sqrMagnitude > 0.0001f ? _velocity.normalized : desiredDirection;
            Vector3 side = new Vector3(-travelDir.y, travelDir.x, 0f);
            float wiggle = Mathf.Sin(Time.time * _swimWiggleSpeed + _seed * 10f) * _swimWiggleAmount;
            desiredVelocity += side * wiggle * scale;
        }

        // Steering reacts faster while heading to a bag.
        _reactivity = swimmingToBag ? _bagReactivity : 1f;

        // MoveTowards limits each frame's velocity change to 30 × reactivity × dt, which gives the
        // inertia.
        _velocity = Vector3.MoveTowards(_velocity, desiredVelocity, _steerAccel * _reactivity * Time.deltaTime);

        // Never exceed the speed cap.
        if (_velocity.magnitude > speedCap)
        {
            _velocity = _velocity.normalized * speedCap;
        }
    }

    // Moves the fish by its current velocity for this frame, then guarantees it
    // never ends up outside the sea: if integrating the velocity carried it past
    // a boundary, it is clamped back and the velocity on that axis is removed.
    private void ApplyMovement()
    {
        // Keep the fish on the wander anchor's z plane so moving a fish only
        // ever changes its position in x/y.
        Vector3 desired = transform.position + _velocity * Time.deltaTime;
        // x/y come from the velocity; z is pinned to the anchor's plane.
        desired.z = _wanderAnchor.z;
        Vector3 clamped = ClampToSeaBounds(desired);

        // If the clamp changed an axis, the fish wanted to move past a bound:
        // zero out that axis's velocity so it does not keep pushing against
        // the bound, then keep only the in-area part of the step.
        if (!Mathf.Approximately(desired.x, clamped.x))
            _velocity.x = 0f;
        if (!Mathf.Approximately(desired.y, clamped.y))
            _velocity.y = 0f;

        transform.position = clamped;

        RotateToHeading();
    }

    // Returns `point` pulled back into the sea area in x/y, so any
    // steering/wander/flee target can never send a fish outside the bins' line.
    private Vector3 ClampToSeaBounds(Vector3 point)
    {
        // These fallback bounds apply only when no SeaManager was found.
        Vector2 xBounds = new Vector2(-10f, 10f);
        Vector2 yBounds = new Vector2(-5f, 5f);

        if (_seaManager != null)
        {
            xBounds = _seaManager.seaAreaXBounds;
            yBounds = _seaManager.seaAreaYBounds;
        }

        point.x = Mathf.Clamp(point.x, xBounds.x, xBounds.y);
        point.y = Mathf.Clamp(point.y, yBounds.x, yBounds.y);
        return point;
    }

    private void RotateToHeading()
    {
        // Below 0.5 the velocity direction is unreliable, so the heading is not taken from it.
        if (_velocity.magnitude < _rotateMinSpeed)
        {
            // Too slow to read a useful heading: ease back to upright. The sprite
            // keeps its own mirrored facing (flipX), so upright is 0 either way.
            Quaternion uprightRot = Quaternion.identity;
            // Scaled by _reactivity so the ease back to upright tracks the
            // same speed modes as the steering.
            transform.rotation = Quaternion.Lerp(transform.rotation, uprightRot, _turnSmoothing * _reactivity * Time.deltaTime);
            return;
        }

        float angle = Mathf.Atan2(_velocity.y, _velocity.x) * Mathf.Rad2Deg;

        // Fish face +x when angle is 0. Flip the sprite when heading left so it
        // faces left instead of swimming upside-down, and compensate the angle
        // by 180 so it still points along its velocity.
        bool movingLeft = Mathf.Abs(angle) > 90f;
        // The flip applies at headings beyond ±90°. The +180 then keeps the rotated sprite along
        // the velocity within -90..90.
        if (_spriteRenderer != null)
            _spriteRenderer.flipX = movingLeft;
        if (movingLeft)
            angle += 180f;

        Quaternion targetRot = Quaternion.Euler(0f, 0f, angle);
        // Smoothed rotation, scaled by _reactivity like the steering.
        transform.rotation = Quaternion.Lerp(transform.rotation, targetRot, _turnSmoothing * _reactivity * Time.deltaTime);
    }
}
