/*
 * Drives one trash-collecting worker: it picks a nearby item, walks to it, hovers it until the
 * item reports ready, then hands that item and any extra items in range to the closest bin that is
 * not full. TickTargeting chooses a target whenever NeedsTargeting holds. Tick runs the cooldown,
 * movement, sprite facing, stuck detection and grabbing, in that order. Claims live on each item's
 * grabbable preGrabByWorker and grabbedByWorker fields, which other workers also read, so leaving
 * a target goes through ClearChaseItem to release them. Coroutines add temporary stops, knockback,
 * and speed and money boosts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GarbageGrowth;

/// <summary>
/// Pairs a worker type with the sprite and animator controller for it; CheckGolden looks up the
/// Golden entry in workerSprites.
/// </summary>
[System.Serializable]
public class WorkerSprite
{
    public WorkerType workerType;
    public Sprite Sprite;
    public RuntimeAnimatorController AnimatorController;
}

public class Worker : MonoBehaviour
{
    [SerializeField] private float speed = 1f;
    [SerializeField] private float pickupCooldown = 0.5f;
    /// <summary>
    /// Base reach for grabbing. GetEffectiveGrabDistance multiplies it by 1.5 for super trash, and
    /// Move stops at 65% of the effective value, so the worker arrives inside grab range.
    /// </summary>
    private float grabDistance = 1f;
    private GameManager gameManager;
    /// <summary>
    /// Current target; null means idle, and NeedsTargeting depends on it together with _isStopped
    /// and the cooldown.
    /// </summary>
    public GameObject chaseItem;
    private Item chaseItemComponent;
    /// <summary>
    /// Splits workers into two kinds: with this set, CanTargetItem and GrabNearbyItems accept only
    /// super trash, and without it they reject super trash.
    /// </summary>
    [SerializeField] private bool CanPickupSuperTrash = false;
    [SerializeField] private bool CanPickupGolden = false;
    [SerializeField] private bool CanPickupDiamond = false;
    [SerializeField] private float pickupRadius;
    /// <summary>
    /// Counts down in Tick after each delivery; while above zero, ChooseItem and NeedsTargeting
    /// refuse a new target.
    /// </summary>
    private float _pickupCooldownTimer;
    private GameObject bin;
    private Mouse mouse;
    private Vector3 currentPos;
    private Vector3 lastPos;
    /// <summary>
    /// Movement over the last frame, computed by FlipSprite and read by AntiStuck later in the same
    /// Tick.
    /// </summary>
    private Vector3 posDelta;
    private SpriteRenderer spriteRenderer;
    private Bin closestBin;
    public float afkTime = 0.0f;
    private Animator _animator;
    public int id;
    [SerializeField] private GameObject workerPersonalBin;
    public AudioSource grabSound;
    public List<WorkerSprite> workerSprites = new List<WorkerSprite>();
    private bool isGolden = false;
    /// <summary>
    /// Last value sent to the animator's Walking bool; null means unknown, so AntiStuck sends the
    /// next value whatever it is.
    /// </summary>
    private bool? _isWalking;
    private bool _isHoveringChase = false;
    /// <summary>
    /// True when the target was already pre-grabbed by another worker. A helper hovers the item but
    /// does not grab it, unless the owner's claim is released first.
    /// </summary>
    private bool _isTeamworkHelping = false;
    /// <summary>
    /// True only when the worker is not stopped, has no target and has no pickup cooldown left.
    /// </summary>
    public bool NeedsTargeting => !_isStopped && chaseItem == null && _pickupCooldownTimer <= 0f;
    private bool Teamwork = false;
    private bool _isStopped = false;
    private Coroutine _temporaryStopCoroutine;
    private Coroutine _knockbackCoroutine;
    private Coroutine _hoverScaleCoroutine;
    private Vector3 _hoverStartScale;
    private Coroutine _tempSpeedBoostCoroutine;
    private float _tempSpeedBoost = 0f;
    private Coroutine _tempMoneyMultCoroutine;
    private float _tempMoneyMult = 1f;
    [SerializeField] private SpriteRenderer workerAuraSprite;
    private static readonly int _walkingHash = Animator.StringToHash("Walking");
    private WorkerInfo _workerInfo;
    /// <summary>
    /// Unit direction, different per worker, used to offset the approach point so workers heading
    /// for the same item stop at different spots around it.
    /// </summary>
    private Vector2 _approachDirection;
    /// <summary>
    /// Reused list for each delivery, filled with the target first and then any nearby extras.
    /// </summary>
    private readonly List<GameObject> _pickupBuffer = new List<GameObject>();
    private readonly WaitForSeconds _goldenCheckDelay = new WaitForSeconds(1f);

    private void Start()
    {
        _animator = GetComponentInChildren<Animator>();
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        SetAuraSpriteVisible(false);
        mouse = GameObject.FindGameObjectWithTag("MouseArea").GetComponent<Mouse>();
        bin = GameObject.FindGameObjectWithTag("Bin");
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        // The worker info may not exist yet; CheckGolden tries the lookup again when it runs.
        gameManager.workerInfos.TryGetValue(id, out _workerInfo);
        gameManager.AllWorkersObj.Add(gameObject);
        SkillTreeManager.OnUpgraded += CheckGolden;
        StartCoroutine(DelayedCheckGolden());
        gameManager.RegisterYSort(transform, spriteRenderer, 0);
        if (WorkerManager.Instance != null)
        {
            WorkerManager.Instance.RegisterWorker(this);
        }
        // The fractional part of the instance id times 0.618034 spreads workers over the circle;
        // for id -1000, 618.034 leaves 0.034, an angle of about 0.21 radians.
        float angle = Mathf.Abs(GetInstanceID() * 0.618034f) % 1f * Mathf.PI * 2f;
        _approachDirection = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
    }

    /// <summary>
    /// Runs one golden check a second after Start, so a worker whose info is already golden changes
    /// appearance without waiting for an upgrade event.
    /// </summary>
    private IEnumerator DelayedCheckGolden()
    {
        yield return _goldenCheckDelay;
        CheckGolden(null);
    }

    /// <summary>
    /// Undoes Start's registrations and releases any claimed item. It also clears the stop,
    /// knockback, boost and hover state and restores speed, rotation and scale, so a later enable
    /// does not carry them over.
    /// </summary>
    private void OnDisable()
    {
        SkillTreeManager.OnUpgraded -= CheckGolden;

        if (gameManager != null)
        {
            gameManager.AllWorkersObj.Remove(gameObject);
        }

        ClearChaseItem();
        _isStopped = false;
        _temporaryStopCoroutine = null;
        _knockbackCoroutine = null;
        _tempSpeedBoostCoroutine = null;
        _tempSpeedBoost = 0f;
        _tempMoneyMultCoroutine = null;
        _tempMoneyMult = 1f;
        SetAuraSpriteVisible(false);
        if (_hoverScaleCoroutine != null)
        {
            spriteRenderer.transform.localScale = _hoverStartScale;
            _hoverScaleCoroutine = null;
        }

        if (_animator != null)
        {
            _animator.speed = 1f;
        }

        if (spriteRenderer != null)
        {
            spriteRenderer.transform.rotation = Quaternion.identity;
        }

        if (gameManager != null)
        {
            gameManager.UnregisterYSort(spriteRenderer);
        }

        if (WorkerManager.Instance != null)
        {
            WorkerManager.Instance.UnregisterWorker(this);
        }
    }

    public void SetTeamwork(bool value) => Teamwork = value;

    /// <summary>
    /// Handler for upgrade events and for the delayed startup check; the state argument is not
    /// read. Only a worker whose info says golden is changed: it is marked golden, and the Golden
    /// sprite and animator controller are swapped in where they are set.
    /// </summary>
    private void CheckGolden(UpgradeState state)
    {
        if (_workerInfo == null && !gameManager.workerInfos.TryGetValue(id, out _workerInfo))
        {
            return;
        }

        if (!_workerInfo.isGolden)
        {
            return;
        }

        var goldenSprites = workerSprites.Find(w => w.workerType == WorkerType.Golden);
        // isGolden is set even when no Golden entry exists, so golden rolls on pickup still happen
        // without the new look.
        isGolden = true;

        if (goldenSprites == null)
        {
            return;
        }

        if (goldenSprites.Sprite != null)
        {
            spriteRenderer.sprite = goldenSprites.Sprite;
        }

        if (goldenSprites.AnimatorController != null)
        {
            _animator.runtimeAnimatorController = goldenSprites.AnimatorController;
            _isWalking = null; //the current state was destroyed, so reset it
        }
    }

    public void TickTargeting()
    {
        if (!NeedsTargeting)
        {
            return;
        }

        ChooseItem();
    }

    /// <summary>
    /// Commits only when there is both a non-full bin and a target; the bin is stored for
    /// TryGrabItem. An unclaimed item is pre-grabbed by this worker. An already-claimed one can
    /// only come from the teamwork fallback, so this worker just helps with it.
    /// </summary>
    private void ChooseItem()
    {
        if (chaseItem != null)
        {
            return;
        }

        if (_pickupCooldownTimer > 0f)
        {
            return;
        }

        Bin bin = FindClosestBin();

        if (bin == null)
        {
            return;
        }

        Item item = FindClosestAvailableItem();

        if (item == null)
        {
            return;
        }

        closestBin = bin;
        chaseItemComponent = item;

        if (chaseItemComponent.grabbable.preGrabByWorker == null)
        {
            chaseItemComponent.grabbable.preGrabByWorker = gameObject;
            _isTeamworkHelping = false;
        }
        else
        {
            _isTeamworkHelping = true;
        }

        chaseItem = item.gameObject;
    }

    /// <summary>
    /// Searches grid rings outward from the worker's cell, up to ring 12, and returns the closest
    /// valid item in the first ring that has one. Because rings measure cell distance, an item in
    /// ring 0 wins over a slightly nearer item across the border in ring 1.
    /// </summary>
    private Item FindClosestAvailableItem()
    {
        bool isGoldenWorker = _workerInfo != null && _workerInfo.isGolden;
        Vector3 workerPos = transform.position;
        Vector2Int cell = gameManager.GetGridCell(workerPos);
        float bestDist = float.MaxValue;
        Item bestItem = null;

        for (int ring = 0; ring <= 12; ring++)
        {
            for (int dx = -ring; dx <= ring; dx++)
            {
                for (int dy = -ring; dy <= ring; dy++)
                {

                    // Ring r visits only the border cells of its (2r+1)-wide square; for example,
                    // ring 2 skips (1,0) but checks (2,0), and ring 1 checks the 8 neighbours.
                    if (ring > 0 && Mathf.Abs(dx) != ring && Mathf.Abs(dy) != ring)
                    {
                        continue;
                    }

                    Vector2Int key = new Vector2Int(cell.x + dx, cell.y + dy);

                    if (!gameManager.workerItemsInGrid.TryGetValue(key, out var cellSet))
                    {
                        continue;
                    }

                    foreach (var item in cellSet)
                    {
                        if (!CanTargetItem(item, isGoldenWorker))
                        {
                            continue;
                        }

                        float dist = (workerPos - item.transform.position).sqrMagnitude;

                        if (dist >= bestDist)
                        {
                            continue;
                        }

                        bestDist = dist;
                        bestItem = item;
                    }
                }
            }

            if (bestItem != null)
            {
                return bestItem;
            }
        }

        // Fallback for teamwork super-trash workers when no free item was found: join the nearest
        // super-trash item that other workers are hovering, from the whole hover list with no
        // distance limit, unless it is grabbed, being stolen or already pre-grabbed by this
        // worker.
        if (Teamwork && CanPickupSuperTrash)
        {
            float bestHoverDist = float.MaxValue;
            Item bestHoverItem = null;

            foreach (var itemObj in gameManager.workersHoveredItems)
            {
                if (itemObj == null)
                {
                    continue;
                }

                if (!itemObj.TryGetComponent<Item>(out var item))
                {
                    continue;
                }

                if (!item.IsSuperTrash())
                {
                    continue;
                }

                if (item.IsGolden() && !isGoldenWorker && !CanPickupGolden)
                {
                    continue;
                }

                if (item.IsDiamond() && !CanPickupDiamond)
                {
                    continue;
                }

                if (item.grabbable.grabbedByWorker || item.grabbable.beingStolen)
                {
                    continue;
                }

                if (item.grabbable.preGrabByWorker == gameObject)
                {
                    continue;
                }

                float dist = (workerPos - itemObj.transform.position).sqrMagnitude;

                if (dist >= bestHoverDist)
                {
                    continue;
                }

                bestHoverDist = dist;
                bestHoverItem = item;
            }

            if (bestHoverItem != null)
            {
                return bestHoverItem;
            }
        }

        return null;
    }

    /// <summary>
    /// Accepts only free items: active, still in the workers' item set, grabbable, not in flight,
    /// not tied to a bin, allowed by the golden and diamond permissions, matching the super-trash
    /// setting, and not claimed by a worker or a theft. Golden items need a golden worker or
    /// CanPickupGolden.
    /// </summary>
    private bool CanTargetItem(Item item, bool isGoldenWorker)
    {
        if (item == null || !item.gameObject.activeInHierarchy)
        {
            return false;
        }

        if (!gameManager.workersItem.Contains(item.gameObject))
        {
            return false;
        }

        if (!item.grabbable.isGrabbable)
        {
            return false;
        }

        if (item.IsInFlight())
        {
            return false;
        }

        if (item.binClaimed || item.targetBin != null)
        {
            return false;
        }

        if (item.IsGolden() && !isGoldenWorker && !CanPickupGolden)
        {
            return false;
        }

        if (item.IsDiamond() && !CanPickupDiamond)
        {
            return false;
        }

        if (CanPickupSuperTrash && !item.IsSuperTrash())
        {
            return false;
        }

        if (!CanPickupSuperTrash && item.IsSuperTrash())
        {
            return false;
        }

        if (item.grabbable.preGrabByWorker != null || item.grabbable.grabbedByWorker != null)
        {
            return false;
        }

        if (item.grabbable.beingStolen)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Mirrors the sprite with a 180° Y rotation when moving left and resets it when moving right;
    /// with no x movement the last facing stays.
    /// </summary>
    private void FlipSprite()
    {
        currentPos = transform.position;
        posDelta = currentPos - lastPos;

        if (posDelta.x < 0)
        {
            spriteRenderer.transform.rotation = Quaternion.Euler(0, 180, 0);
        }
        else if (posDelta.x > 0)
        {
            spriteRenderer.transform.rotation = Quaternion.Euler(0, 0, 0);
        }

        lastPos = transform.position;
    }

    /// <summary>
    /// Drops the target once it goes airborne, leaves the workers' item set, is grabbed or stolen,
    /// or, for the owner, loses this worker's pre-grab claim. A helper skips that last check
    /// because another worker owns the claim.
    /// </summary>
    private void Move(float deltaTime)
    {
        if (!chaseItem)
        {
            return;
        }

        if (chaseItemComponent.IsInFlight())
        {
            ClearChaseItem();
            return;
        }

        if (_isTeamworkHelping)
        {
            if (chaseItemComponent.grabbable.grabbedByWorker || chaseItemComponent.grabbable.beingStolen)
            {
                ClearChaseItem();
                return;
            }
        }
        else
        {
            if (chaseItemComponent.grabbable.preGrabByWorker != gameObject || chaseItemComponent.grabbable.grabbedByWorker ||
                chaseItemComponent.grabbable.beingStolen)
            {
                ClearChaseItem();
                return;
            }
        }

        if (!gameManager.workersItem.Contains(chaseItem))
        {
            ClearChaseItem();
            return;
        }

        // With grab distance 1 and ordinary trash, the worker aims 0.65 from the item along its
        // approach direction.
        float approachDist = GetEffectiveGrabDistance() * 0.65f;
        Vector3 targetPos = chaseItem.transform.position + new Vector3(_approachDirection.x, _approachDirection.y, 0) * approachDist;

        // 0.0064 is 0.08 squared: within 0.08 of the approach point the worker stops moving, which
        // AntiStuck then treats as standing still.
        if ((transform.position - targetPos).sqrMagnitude <= 0.0064f)
        {
            return;
        }

        float extraSpeed = _workerInfo != null ? _workerInfo.extraSpeed : 0f;
        // Base speed, the extra speed from worker info and any temporary boost are added together;
        // for example, 1 + 0.5 + 0 gives 1.5 units per second.
        Vector3 newPos = Vector3.MoveTowards(transform.position, targetPos,
            (speed + extraSpeed + _tempSpeedBoost) * deltaTime);
        transform.position = newPos;
        gameManager.RefreshYSort(transform, spriteRenderer, 0);
    }

    /// <summary>
    /// For example, a base of 1 becomes 1.5 while the target is super trash.
    /// </summary>
    private float GetEffectiveGrabDistance()
    {
        float distance = grabDistance;

        if (chaseItemComponent != null && chaseItemComponent.IsSuperTrash())
        {
            distance *= 1.5f;
        }

        return distance;
    }

    /// <summary>
    /// Releases only what this worker holds: its own pre-grab claim and, if it was hovering, its
    /// hover on the item, the item's hovering-worker field and the game manager's hover record. It
    /// then resets all chase state; with no target it only resets the flags.
    /// </summary>
    private void ClearChaseItem()
    {
        if (chaseItemComponent != null && chaseItemComponent.grabbable.preGrabByWorker == gameObject)
        {
            chaseItemComponent.grabbable.preGrabByWorker = null;
        }

        if (chaseItemComponent != null && _isHoveringChase)
        {
            chaseItemComponent.grabbable.StopHover(gameObject);

            if (chaseItemComponent.grabbable.hoveringWorker == gameObject)
            {
                chaseItemComponent.grabbable.hoveringWorker = null;
            }

            gameManager.RemoveWorkerHover(chaseItem);
        }

        _isHoveringChase = false;
        _isTeamworkHelping = false;
        chaseItem = null;
        chaseItemComponent = null;
    }

    /// <summary>
    /// Returns null when there are no bins or every bin reports full, in which case ChooseItem
    /// picks nothing.
    /// </summary>
    private Bin FindClosestBin()
    {
        List<Bin> bins = gameManager.binComponents;

        if (bins.Count == 0)
        {
            return null;
        }

        float closestDistance = float.MaxValue;
        Bin bestBin = null;

        foreach (Bin bin in bins)
        {
            if (bin.CheckTrashFilled())
            {
                continue;
            }

            float distance = (bin.transform.position - transform.position).sqrMagnitude;

            if (distance < closestDistance)
            {
                closestDistance = distance;
                bestBin = bin;
            }
        }

        return bestBin;
    }

    /// <summary>
    /// Only one breathing coroutine runs at a time; later calls while it is active do nothing.
    /// </summary>
    private void StartHoverScale()
    {
        if (_hoverScaleCoroutine != null)
        {
            return;
        }

        if (spriteRenderer == null)
        {
            return;
        }

        _hoverScaleCoroutine = StartCoroutine(HoverScaleRoutine());
    }

    /// <summary>
    /// Stretches the sprite vertically between 1x and 1.2x of its starting height while hovering.
    /// The sine is shifted by a quarter turn so the wave is 0 at the start, 1 at 0.15 s and 0 again
    /// at 0.3 s. The starting scale is restored once hovering ends.
    /// </summary>
    private IEnumerator HoverScaleRoutine()
    {
        float breatheScale = 1.2f;
        float breatheDuration = 0.15f;
        Transform t = spriteRenderer.transform;
        // The starting scale is also kept in a field so OnDisable can restore it if the coroutine
        // is cut short.
        Vector3 startScale = _hoverStartScale = t.localScale;
        float time = 0f;

        while (_isHoveringChase)
        {
            time += Time.deltaTime;
            float wave = (Mathf.Sin((time * Mathf.PI / breatheDuration) - (Mathf.PI / 2f)) + 1f) / 2f;
            float scaleY = Mathf.Lerp(startScale.y, startScale.y * breatheScale, wave);
            t.localScale = new Vector3(startScale.x, scaleY, startScale.z);
            yield return null;
        }

        t.localScale = startScale;
        _hoverScaleCoroutine = null;
    }

    /// <summary>
    /// The stop is shortened by the game manager's reduction and floored at 0; duration 2 with a
    /// reduction of 0.5 stops the worker for 1.5 s. A new stop replaces a running one, so the timer
    /// restarts rather than adding up.
    /// </summary>
    public void TemporaryStop(float duration)
    {
        float stopDuration = duration - gameManager.workerStopCooldownReduction;

        if (stopDuration < 0f)
        {
            stopDuration = 0f;
        }

        if (_temporaryStopCoroutine != null)
        {
            StopCoroutine(_temporaryStopCoroutine);
        }

        _temporaryStopCoroutine = StartCoroutine(TemporaryStopRoutine(stopDuration));
    }

    /// <summary>
    /// While stopped, Tick returns early and NeedsTargeting is false. The target is released,
    /// animation is frozen and the sprite is turned upside down with a 180° Z rotation until the
    /// wait ends.
    /// </summary>
    private IEnumerator TemporaryStopRoutine(float duration)
    {
        _isStopped = true;
        ClearChaseItem();
        _animator.speed = 0f;
        spriteRenderer.transform.rotation = Quaternion.Euler(0f, 0f, 180f);

        yield return new WaitForSeconds(duration);

        _isStopped = false;
        _animator.speed = 1f;
        spriteRenderer.transform.rotation = Quaternion.identity;
        _temporaryStopCoroutine = null;
    }

    public bool IsAuraBoosted => _tempMoneyMult > 1f;
    public float AuraMoneyMult => _tempMoneyMult;

    /// <summary>
    /// A new boost replaces the running one, both amount and timer, instead of stacking.
    /// </summary>
    public void ApplyTemporarySpeedBoost(float amount, float duration)
    {
        if (_tempSpeedBoostCoroutine != null)
        {
            StopCoroutine(_tempSpeedBoostCoroutine);
        }

        _tempSpeedBoostCoroutine = StartCoroutine(TemporarySpeedBoostRoutine(amount, duration));
    }

    private IEnumerator TemporarySpeedBoostRoutine(float amount, float duration)
    {
        _tempSpeedBoost = amount;
        yield return new WaitForSeconds(duration);
        _tempSpeedBoost = 0f;
        _tempSpeedBoostCoroutine = null;
    }

    public void ApplyTemporaryMoneyMult(float multiplier, float duration)
    {
        if (_tempMoneyMultCoroutine != null)
        {
            StopCoroutine(_tempMoneyMultCoroutine);
        }

        _tempMoneyMultCoroutine = StartCoroutine(TemporaryMoneyMultRoutine(multiplier, duration));
    }

    /// <summary>
    /// The aura shows only for a multiplier above 1; after the duration the multiplier falls back
    /// to 1.
    /// </summary>
    private IEnumerator TemporaryMoneyMultRoutine(float multiplier, float duration)
    {
        _tempMoneyMult = multiplier;
        SetAuraSpriteVisible(IsAuraBoosted);
        yield return new WaitForSeconds(duration);
        _tempMoneyMult = 1f;
        SetAuraSpriteVisible(false);
        _tempMoneyMultCoroutine = null;
    }

    private void SetAuraSpriteVisible(bool visible)
    {
        if (workerAuraSprite != null)
        {
            workerAuraSprite.enabled = visible;
        }
    }

    public void Knockback(Vector3 origin, float force)
    {
        if (_knockbackCoroutine != null)
        {
            StopCoroutine(_knockbackCoroutine);
        }

        _knockbackCoroutine = StartCoroutine(KnockbackRoutine(origin, force));
    }

    /// <summary>
    /// Moves the worker horizontally away from origin by force units over 0.4 s along an arc that
    /// peaks at half the force; with force 2 and origin on the left, it lands 2 to the right after
    /// rising 1 at the midpoint. Within 0.01 of origin horizontally, the direction is random. The
    /// last frame's t can go past 1, so the position is snapped to endPos afterwards.
    /// </summary>
    private IEnumerator KnockbackRoutine(Vector3 origin, float force)
    {
        float directionX = transform.position.x - origin.x;

        if (Mathf.Abs(directionX) < 0.01f)
        {
            directionX = Random.Range(-1f, 1f);
        }

        directionX = Mathf.Sign(directionX);

        Vector3 startPos = transform.position;
        Vector3 endPos = startPos + new Vector3(directionX * force, 0f, 0f);
        float arcHeight = force * 0.5f;
        float duration = 0.4f;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            Vector3 pos = Vector3.Lerp(startPos, endPos, t);
            pos.y += Mathf.Sin(t * Mathf.PI) * arcHeight;
            transform.position = pos;
            gameManager.RefreshYSort(transform, spriteRenderer, 0);
            yield return null;
        }

        transform.position = endPos;
        gameManager.RefreshYSort(transform, spriteRenderer, 0);
        _knockbackCoroutine = null;
    }

    /// <summary>
    /// The order matters: Move changes position, FlipSprite turns that into posDelta, AntiStuck
    /// reads posDelta, and TryGrabItem acts on whatever target is still set.
    /// </summary>
    public void Tick(float deltaTime)
    {
        if (_isStopped)
        {
            return;
        }

        if (_pickupCooldownTimer > 0f)
        {
            _pickupCooldownTimer -= deltaTime;
        }

        Move(deltaTime);
        FlipSprite();
        AntiStuck(deltaTime);
        TryGrabItem();
    }

    private void TryGrabItem()
    {
        if (chaseItem == null)
        {
            return;
        }

        if (closestBin == null)
        {
            return;
        }

        if (!gameManager.workersItem.Contains(chaseItem))
        {
            ClearChaseItem();
            return;
        }

        if (!chaseItemComponent.grabbable.isGrabbable)
        {
            return;
        }

        if (chaseItemComponent.IsInFlight())
        {
            return;
        }

        // A helper whose item has lost its pre-grab owner takes over the claim and becomes the
        // owner.
        if (_isTeamworkHelping && chaseItemComponent.grabbable.preGrabByWorker == null)
        {
            chaseItemComponent.grabbable.preGrabByWorker = gameObject;
            _isTeamworkHelping = false;
        }

        // Items pre-grabbed by another worker are left alone unless this worker is helping.
        if (!_isTeamworkHelping && chaseItemComponent.grabbable.preGrabByWorker != gameObject)
        {
            return;
        }

        float effectiveGrabDist = GetEffectiveGrabDistance();

        if ((transform.position - chaseItem.transform.position).sqrMagnitude > effectiveGrabDist * effectiveGrabDist)
        {
            return;
        }

        // Runs once per target, when it first comes within reach: it starts the hover, marks this
        // worker as the hovering worker and records the hover with the game manager.
        // _isHoveringChase then stays true until ClearChaseItem.
        if (!_isHoveringChase)
        {
            float hoverStrength = _workerInfo != null ? _workerInfo.hoverStrength : 1f;
            chaseItemComponent.grabbable.StartHover(gameObject, hoverStrength);
            chaseItemComponent.grabbable.hoveringWorker = gameObject;
            gameManager.AddWorkerHover(chaseItem);
            _isHoveringChase = true;
            StartHoverScale();
        }

        // Helpers only add their hover; grabbing is left to the owner.
        if (_isTeamworkHelping)
        {
            return;
        }

        // Until the item reports hover ready, the worker keeps hovering it on every tick.
        if (!chaseItemComponent.IsHoverReady())
        {
            return;
        }

        chaseItemComponent.grabbable.grabbedByWorker = gameObject;
        chaseItemComponent.grabbable.preGrabByWorker = null;

        if (isGolden)
        {
            RollGolden(chaseItemComponent);
        }

        _pickupBuffer.Clear();
        _pickupBuffer.Add(chaseItem);
        if (pickupRadius > 0f)
        {
            GrabNearbyItems(chaseItem, _pickupBuffer);
        }
        // AddTrash returns the items the bin did not accept. If any are left over, this worker's
        // claims on them are released and the sound and cooldown are skipped.
        List<GameObject> leftover = closestBin.AddTrash(_pickupBuffer, isWorker: true);

        if (leftover.Count > 0)
        {
            ReleaseLeftover(leftover);
            ClearChaseItem();
            return;
        }

        // The grab sound plays with a pitch between 0.75 and 1.25, except while SeaManager.AtSea
        // is set.
        if (!SeaManager.AtSea)
        {
            grabSound.pitch = Random.Range(0.75f, 1.25f);
            grabSound.Play();
        }

        float cooldownReduction = _workerInfo != null ? _workerInfo.workerReduceCooldown : 0f;
        // For example, a cooldown of 0.5 with a reduction of 0.2 waits 0.3 s; a reduction of 0.5
        // or more gives 0, and the next item is chosen at once below.
        _pickupCooldownTimer = Mathf.Max(0f, pickupCooldown - cooldownReduction);
        ClearChaseItem();

        if (_pickupCooldownTimer <= 0f)
        {
            ChooseItem();
        }
    }

    /// <summary>
    /// Clears only the grabbed and pre-grab fields that point at this worker, so claims held by
    /// other workers stay in place.
    /// </summary>
    private void ReleaseLeftover(List<GameObject> leftover)
    {
        foreach (GameObject obj in leftover)
        {
            if (obj == null)
            {
                continue;
            }

            if (!obj.TryGetComponent<Item>(out var item))
            {
                continue;
            }

            if (item.grabbable.grabbedByWorker == gameObject)
            {
                item.grabbable.grabbedByWorker = null;
            }

            if (item.grabbable.preGrabByWorker == gameObject)
            {
                item.grabbable.preGrabByWorker = null;
            }
        }
    }

    /// <summary>
    /// Adds extra items within pickupRadius of the grabbed item, scanning the full square of cells
    /// that covers the radius; radius 2.5 with cell size 1 gives 3 rings, a 7x7 block. Unlike
    /// CanTargetItem, it takes items pre-grabbed by other workers and clears that claim, and each
    /// taken item is marked grabbed by this worker.
    /// </summary>
    private void GrabNearbyItems(GameObject centerItem, List<GameObject> pickup)
    {
        bool isGoldenWorker = _workerInfo != null && _workerInfo.isGolden;
        Vector3 center = centerItem.transform.position;
        Vector2Int cell = gameManager.GetGridCell(center);
        int ringCount = Mathf.CeilToInt(pickupRadius / gameManager.gridCellSize);
        float radiusSq = pickupRadius * pickupRadius;

        for (int dx = -ringCount; dx <= ringCount; dx++)
        {
            for (int dy = -ringCount; dy <= ringCount; dy++)
            {
                Vector2Int key = new Vector2Int(cell.x + dx, cell.y + dy);

                if (!gameManager.workerItemsInGrid.TryGetValue(key, out var cellSet))
                {
                    continue;
                }

                foreach (var item in cellSet)
                {
                    if (item == null)
                    {
                        continue;
                    }

                    if (item.gameObject == centerItem)
                    {
                        continue;
                    }

                    if (item.IsGolden() && !isGoldenWorker && !CanPickupGolden)
                    {
                        continue;
                    }
                    if (item.IsDiamond() && !CanPickupDiamond)
                    {
                        continue;
                    }
                    if (CanPickupSuperTrash && !item.IsSuperTrash())
                    {
                        continue;
                    }
                    if (!CanPickupSuperTrash && item.IsSuperTrash())
                    {
                        continue;
                    }
                    if (!item.grabbable.isGrabbable)
                    {
                        continue;
                    }
                    if (item.IsInFlight())
                    {
                        continue;
                    }
                    if (item.grabbable.grabbedByWorker || item.grabbable.beingStolen)
                    {
                        continue;
                    }

                    if ((center - item.transform.position).sqrMagnitude > radiusSq)
                    {
                        continue;
                    }

                    item.grabbable.grabbedByWorker = gameObject;
                    item.grabbable.preGrabByWorker = null;

                    if (isGolden)
                    {
                        RollGolden(item);
                    }

                    pickup.Add(item.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Each item grabbed by a golden worker has a 5% chance to be turned golden.
    /// </summary>
    private void RollGolden(Item item)
    {
        if (Random.value < 0.05f)
        {
            item.ToGolden();
        }
    }

    /// <summary>
    /// Sends the Walking bool only when it changes; while _isWalking is null, the ?? fallback
    /// equals !isMoving, so the first value is always sent. A worker standing still beside a target
    /// whose hover is not ready keeps afkTime at 0 and is not dropped. Otherwise, 0.5 s of standing
    /// still releases the target so targeting can choose again, and any movement resets the timer.
    /// </summary>
    private void AntiStuck(float deltaTime)
    {
        bool isMoving = posDelta != Vector3.zero;

        if (isMoving != (_isWalking ?? !isMoving))
        {
            _isWalking = isMoving;
            _animator.SetBool(_walkingHash, isMoving);
        }

        if (!isMoving)
        {
            if (chaseItemComponent != null && !chaseItemComponent.IsHoverReady())
            {
                afkTime = 0f;
                return;
            }

            afkTime += deltaTime;

            if (afkTime >= 0.5f)
            {
                afkTime = 0f;
                ClearChaseItem();
            }

            return;
        }

        afkTime = 0f;
    }
}
