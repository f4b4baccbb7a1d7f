using System;
using DG.Tweening;
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using System.Linq;
using Random = UnityEngine.Random;
using UnityEngine.UIElements;
using UnityEngine.Assertions;
using Unity.Mathematics;
using UnityEngine.Localization;
using System.Runtime.CompilerServices;
using LeanPool = Lean.Pool.LeanPool;
using UnityEngine.Localization.Settings;
using Steamworks;
using Unity.Profiling;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using MoreMountains.Tools;

/// <summary>
/// Cursor that hovers, picks up and bins items, and electrifies drowned bags at sea.
/// </summary>
public class Mouse : MonoBehaviour
{
    bool hasDoneBinAnimation;

    [SerializeField, Range(-1, 1)] float gainTextShadowDilate;
    [Header("Gain Feedback")]

    [SerializeField] Vector3 gainTextOffset = new Vector3(0f, 2f, 0f);
    [SerializeField] Color gainTextColor = Color.yellow;
    [SerializeField] bool gainTextUseShadow = true;
    [SerializeField] Color gainTextShadowColor = new Color(0f, 0f, 0f, 0.85f);
    [SerializeField] Vector2 gainTextShadowOffset = new Vector2(0.2f, -0.2f);
    [SerializeField, Range(0f, 1f)] float gainTextShadowSoftness = 0.15f;
    public List<GameObject> itemsInArea = new List<GameObject>();
    private List<GameObject> _inFlightSnapshot = new List<GameObject>();
    private List<GameObject> _landedSnapshot = new List<GameObject>();

    // Items queued this tick, sent to the closest bin as one burst.
    private List<GameObject> _pickupBatch = new List<GameObject>();
    private HashSet<GameObject> _pickupBatchSet = new HashSet<GameObject>();
    private HashSet<Grabbable> _hoveredItems = new HashSet<Grabbable>();
    private HashSet<Grabbable> _hoveredThisFrame = new HashSet<Grabbable>();
    [SerializeField] private AudioSource grabSound;
    [SerializeField] private AudioSource sellSound;
    [SerializeField] private AudioSource lightningHitSound;
    [SerializeField] Dictionary<GameObject, bool> bins = new Dictionary<GameObject, bool>();
    [SerializeField] TMP_FontAsset tMP_FontAsset;
    GameManager gameManager;
    SeaManager seaManager;
    bool hasSold;
    [SerializeField] private bool _touchBin;
    private GameObject _touchedBinObject;

    [SerializeField] private UIDocument upgradesUI;
    #region UI

    private VisualElement upgradePanel;
    #endregion
    #region Scripts
    #endregion
    #region Circle Collider Var
    private CircleCollider2D circleCollider2D;
    [SerializeField] private int mouseMaxHolding;
    #endregion
    #region Disable Mouse

    public bool DisableMouse;
    public bool DisablePickup;
    public bool MouseLightning;
    #endregion

    #region Lightning Chain
    // lighting related crap
    [SerializeField] private float _lightningRadius = 6f;
    [SerializeField] private GameObject electricPrefab;
    // magnet-pull speed for drowned bags caught in the lightning radius.
    [SerializeField] private float _lightningMagnetSpeed = 6f;
    [SerializeField] private Material electrifiedMaterial;
    // bags electrified last frame. Kept separate from the per-frame set so
    // we can detect transitions (new entrants vs. bags leaving range)
    // and only toggle the visual where state actually changed.
    private readonly HashSet<SeaItem> _electrifiedBags = new HashSet<SeaItem>();
    private readonly HashSet<SeaItem> _electrifiedThisFrame = new HashSet<SeaItem>();
    #endregion

    #region Hover Half-Drowned Bags
    private HashSet<SeaItem> _hoveredBags = new HashSet<SeaItem>();
    // Per-frame scratch set — kept as a field instead of a local `new()` so the
    // physics query loop below doesn't allocate ~50-200 bytes every frame.
    private HashSet<SeaItem> _hoveredBagsThisFrame = new HashSet<SeaItem>();
    // Single closest hovered sea item, refreshed each frame HoverDrownedBags
    // runs. Exposed publicly so other systems can target the bag the mouse
    // is actually intersecting instead of scanning nearby items.
    private SeaItem _closestHoveredBag;
    public bool IsHoveringBags => _hoveredBags.Count > 0;
    public int HoveredBagCount => _hoveredBags.Count;
    public SeaItem ClosestHoveredBag => _closestHoveredBag;
    public IReadOnlyCollection<SeaItem> HoveredBags => _hoveredBags;
    #endregion

    private float currentRotation;

    public static event Action<double> OnGetMoney;

    private void Start()
    {
        // Get circleCollider2D component
        circleCollider2D = GetComponent<CircleCollider2D>();

        // Get gameManager and seaManager objects and components
        gameManager = GameObject.FindGameObjectWithTag("GameManager")
            .GetComponent<GameManager>();
        var seaManagerObj = GameObject.FindGameObjectWithTag("SeaManager");
        // The sea manager is optional. Without it, the mouse is never counted as in the sea and
        // shark selling is skipped.
        if (seaManagerObj != null)
        {
            seaManager = seaManagerObj.GetComponent<SeaManager>();
        }
        SkillTreeManager.OnUpgraded += UpdateUpgrades;

        // The panel and its children don't exist until LocalizedDocument has built
        // the runtime tree, so wait for localization init before querying it.
        StartCoroutine(SetupUI());

    }

    private IEnumerator SetupUI()
    {
        // Waits for localization init before looking up the panel. If the document or its root is
        // missing, the panel is left null.
        yield return LocalizationSettings.InitializationOperation;
        if (upgradesUI == null) yield break;
        VisualElement root = upgradesUI.rootVisualElement;
        if (root == null) yield break;
        upgradePanel = root.Q<VisualElement>("panel");
    }

    private void UpdateUpgrades(UpgradeState upgradeState)
    {

    }

    private void OnDestroy()
    {
        // Unsubscribes the static upgrade event, which would otherwise keep a reference to this
        // destroyed cursor.
        SkillTreeManager.OnUpgraded -= UpdateUpgrades;
    }

    // marker, enabling us to profile performance easier at actual runtime
    static readonly ProfilerMarker _hoverDrownedBagsMarker =
        new ProfilerMarker("GarbageGrowth.Mouse.HoverDrownedBags");
    static readonly ProfilerMarker _checkItemsInRangeMarker =
        new ProfilerMarker("GarbageGrowth.Mouse.CheckItemsInRange");

    private void Update()
    {
        // Drowned-bag hover runs every rendered frame rather than at the
        // fixed physics rate. CheckItemsInRange stays in FixedUpdate.
        using (_hoverDrownedBagsMarker.Auto())
        {
            HoverDrownedBags();
        }
        TickMouseLightning();
    }

    /// <summary>
    /// Electrifies drowned bags within the lightning radius while the mouse is in
    /// the sea. Out of the sea, nothing is electrified. Plays the hit sound only on
    /// the rising edge of each bag's electrified state.
    /// </summary>
    private void TickMouseLightning()
    {
        _electrifiedThisFrame.Clear();

        // The current set is cleared above even when lightning is off or the mouse is out of the
        // sea. That leaves it empty, so every previously electrified bag is switched off below.
        if (MouseLightning && IsMouseInSea())
        {
            BuildLightningChain();
            print($"[Lightning] in sea | radius={_lightningRadius} electrified={_electrifiedThisFrame.Count} prefab={electricPrefab != null}");
        }

        // Turn the visual on for new entrants; magnet-pull every current member so
        // the chain drags bags toward the mouse the whole time it's held.
        foreach (var bag in _electrifiedThisFrame)
        {
            if (bag == null) continue;
            bag.SetElectrified(electricPrefab, electrifiedMaterial, true);
            bag.ReportLightningPull(transform.position, _lightningMagnetSpeed);
            // The sound plays only for bags that were not electrified last frame. A bag that stays
            // in range stays silent.
            if (!_electrifiedBags.Contains(bag))
            {
                PlayLightningHitSound();
            }
        }

        // Turn the visual off for bags that just left the chain.
        foreach (var bag in _electrifiedBags)
        {
            if (bag == null) continue;
            if (!_electrifiedThisFrame.Contains(bag))
            {
                bag.SetElectrified(electricPrefab, electrifiedMaterial, false);
            }
        }

        // Copy this frame's members into the tracked set so the next frame can compare against it.
        // An empty frame clears the set, so every bag gets its visual turned off the frame after
        // the chain stops.
        _electrifiedBags.Clear();
        foreach (var bag in _electrifiedThisFrame)
        {
            _electrifiedBags.Add(bag);
        }
    }

    private void PlayLightningHitSound()
    {
        if (lightningHitSound == null)
        {
            return;
        }

        if (lightningHitSound.clip == null)
        {
            return;
        }
        lightningHitSound.pitch = Random.Range(1.25f, 1.5f);
        lightningHitSound.Play();
    }

    private bool IsMouseInSea()
    {
        if (!SeaManager.AtSea)
        {
            return false;
        }
        if (seaManager == null)
        {
            return false;
        }
        return seaManager.SeaContains(transform.position);
    }

    private void BuildLightningChain()
    {
        float radiusSq = _lightningRadius * _lightningRadius;
        // Only drowned bags left of the cursor and within the radius.
        float mouseX = transform.position.x;
        Vector3 mousePos = transform.position;
        for (int i = 0; i < SeaItem.Active.Count; i++)
        {
            var bag = SeaItem.Active[i];
            if (bag == null) continue;
            if (!bag.isDrowned) continue;
            // Only bags whose x is strictly less than the cursor's count. A bag at the same x is
            // skipped.
            if (bag.transform.position.x >= mouseX) continue;
            if ((bag.transform.position - mousePos).sqrMagnitude > radiusSq) continue;
            _electrifiedThisFrame.Add(bag);
        }
    }

    private void FixedUpdate()
    {
        // The cursor moves before the range check so pickup uses this tick's position.
        ToCursor();
        using (_checkItemsInRangeMarker.Auto())
        {
            CheckItemsInRange();
        }
    }

    /// <summary>
    /// Hovers over drowned sea bags once the player is at sea.
    ///
    /// Exited bags release their hover and the tracking set is rebuilt from scratch,
    /// and the nearest one is tracked for systems that want to react to the bag the
    /// cursor is actually on.
    /// </summary>
    private void HoverDrownedBags()
    {
        if (DisableMouse) return;

        // On leaving the sea, every bag that is still hovered gets released once. After that the
        // early return keeps later frames cheap while the set is empty.
        if (!SeaManager.AtSea)
        {
            if (_hoveredBags.Count == 0) return;
            foreach (var prev in _hoveredBags)
            {
                if (prev != null) prev.HoverPushStop();
            }
            _hoveredBags.Clear();
            _hoveredBagsThisFrame.Clear();
            _closestHoveredBag = null;
            return;
        }

        _hoveredBagsThisFrame.Clear();
        _closestHoveredBag = null;
        float closestDist = float.MaxValue;
        for (int i = 0; i < SeaItem.Active.Count; i++)
        {
            var bag = SeaItem.Active[i];
            if (bag == null) continue;
            if (!bag.isDrowned) continue;
            if (!bag.OverlapsCollider(circleCollider2D)) continue;

            // Bags the shark sells go straight to the nearest pickup.
            if (seaManager != null && gameManager != null && gameManager.SharkUnlocked
                && gameManager.SharkSellIds.Contains(bag.id))
            {
                seaManager.SellSeaItemToNearestPickup(bag);
                continue;
            }

            bag.HoverPush();
            _hoveredBagsThisFrame.Add(bag);
            float dist = Vector2.Distance(transform.position, bag.transform.position);
            if (dist < closestDist)
            {
                closestDist = dist;
                _closestHoveredBag = bag;
            }
        }

        // Bags that were hovered last frame but aren't overlapped now get exactly one stop call.
        // After that the set is rebuilt from this frame's hits.
        foreach (var prev in _hoveredBags)
        {
            if (prev == null) continue;
            if (_hoveredBagsThisFrame.Contains(prev)) continue;
            prev.HoverPushStop();
        }

        _hoveredBags.Clear();
        foreach (var bag in _hoveredBagsThisFrame)
        {
            _hoveredBags.Add(bag);
        }
    }

    public void EnableCollision(bool enable)
    {
        circleCollider2D.enabled = enable;
    }

    private void ToCursor()
    {
        // Without a main camera the cursor stays where it is this tick.
        if (Camera.main == null) return;

        var mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // Z is forced to 0 so the cursor sits on the 2D plane and distance checks aren't affected
        // by camera depth.
        mousePosition.z = 0;
        transform.position = mousePosition;
    }
    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Legacy trigger pickup is disabled now that CheckItemsInRange
        // drives claims directly. No-op intentionally.
    }
    private void CheckItemsInRange()
    {
        if (DisableMouse) return;
        if (DisablePickup) return;

        // Item-touch radius, slightly bigger than the cursor collider the player
        // sees so items begin pulsing just before the cursor physically lands.
        float pickupRadius = circleCollider2D.radius * transform.lossyScale.x + 0.35f;
        float pickupRadiusSq = pickupRadius * pickupRadius;
        Vector3 cursorPos = transform.position;

        // Grid lookup: only the cells around the cursor are scanned, so the
        // cost scales with cells touched, not total landed trash on the field.
        Vector2Int center = gameManager.GetGridCell(cursorPos);
        // The +1 covers an edge cell the radius can reach when the cursor sits near a cell border.
        // For example, a radius of 1.2 with cells of 1 gives span 3, which scans a 7x7 block.
        int span = Mathf.CeilToInt(pickupRadius / gameManager.gridCellSize) + 1;

        // Reset the per-tick hover and batch state.
        _hoveredThisFrame.Clear();
        _pickupBatch.Clear();
        _pickupBatchSet.Clear();

        // Snapshot cell contents before iterating, since handling an item
        // can change the grid sets while they are being enumerated.
        _landedSnapshot.Clear();
        for (int dx = -span; dx <= span; dx++)
        {
            for (int dy = -span; dy <= span; dy++)
            {
                var cell = new Vector2Int(center.x + dx, center.y + dy);
                if (gameManager.workersItemInGrid.TryGetValue(cell, out var set))
                    _landedSnapshot.AddRange(set);
            }
        }
        foreach (var obj in _landedSnapshot)
        {
            if (obj == null) continue;
            if (!obj.TryGetComponent<Grabbable>(out var g)) continue;
            if (g.mouseClaimed) continue;
            if ((cursorPos - obj.transform.position).sqrMagnitude > pickupRadiusSq)
                continue;
            HandleHoveredGrabbable(obj, g);
        }

        // Scan items currently in flight with the same radius check.
        // Snapshot into a reusable list, since handling an item can change
        // the underlying collection while it is being enumerated.
        _inFlightSnapshot.Clear();
        _inFlightSnapshot.AddRange(gameManager.MouseInFlightItems);
        foreach (var obj in _inFlightSnapshot)
        {
            if (obj == null) continue;
            if (!obj.TryGetComponent<Grabbable>(out var g)) continue;
            if (g.mouseClaimed) continue;
            if ((cursorPos - obj.transform.position).sqrMagnitude > pickupRadiusSq)
                continue;
            HandleHoveredGrabbable(obj, g);
        }

        // Release items we were pulsing the tick before but are out of trigger range now.
        foreach (var grabbable in _hoveredItems)
        {
            if (grabbable == null) continue;
            // Inactive objects are skipped without a StopHover. They still drop out of the tracked
            // set when it is rebuilt below.
            if (!grabbable.gameObject.activeInHierarchy) continue;
            if (_hoveredThisFrame.Contains(grabbable)) continue;

            // Super trash that leaves the radius while hover-ready goes to the bin on exit. If a
            // worker is also hovering it, the item is left for the worker.
            if (grabbable.TryGetComponent<Item>(out var item) && item.IsSuperTrash() && item.IsHoverReady() && !grabbable.HasWorkerHovering())
            {
                QueueItemForBin(item);
            }

            grabbable.StopHover(gameObject);
        }

        _hoveredItems.Clear();
        foreach (var grabbable in _hoveredThisFrame) _hoveredItems.Add(grabbable);

        // Send the full dragged cluster to the closest bin as a burst once no
        // additional items are being hovered this frame.
        SendPickupBatchToClosestBin();
    }

    private void HandleHoveredGrabbable(GameObject obj, Grabbable grabbable)
    {
        TrackHover(grabbable);

        // Items go into the bin batch; other grabbables are claimed directly.
        if (obj.TryGetComponent<Item>(out var item))
        {
            QueueItemForBin(item);
            return;
        }

        // Non-item grabbables are claimed only if they are grabbable and hover-ready. Otherwise
        // they just keep pulsing from TrackHover.
        if (!grabbable.isGrabbable) return;

        if (!grabbable.IsHoverReady()) return;

        // The flag is set before Claim so both scans skip this object from now on and it is never
        // claimed twice.
        grabbable.mouseClaimed = true;
        grabbable.Claim(gameObject);
    }

    private void TrackHover(Grabbable grabbable)
    {
        // Check starthover stops the pulse from restarting on stale
        // state, and avoids piling multiple hover counts per-item
        if (!_hoveredItems.Contains(grabbable))
        {
            grabbable.StartHover(gameObject, gameManager.MouseHoverValue);
        }

        _hoveredThisFrame.Add(grabbable);
    }

    // Batch trash into the shared one-shot burst instead of calling AddTrash
    // per item. Per-item calls each STARTED their own arc burst, so a cluster
    // of N items spawned N overlapping cascades that jumbled and bumped each other.
    // One burst for the whole cluster keeps it tidy and synced
    private void QueueItemForBin(Item item)
    {
        // Items a worker is holding are left alone, and so are super trash items a worker is
        // hovering, so the mouse and the worker never both take one.
        if (item == null || item.grabbable.grabbedByWorker != null) return;
        if (item.IsSuperTrash() && item.grabbable.HasWorkerHovering()) return;
        if (!item.grabbable.isGrabbable) return;

        // Same gate as claiming.
        if (!item.IsHoverReady()) return;

        // Set.Add returns false on a duplicate, so an item reached from both the landed-grid scan
        // and the in-flight scan in one tick is batched once, and the list keeps first-seen order
        // for AddTrash.
        if (!_pickupBatchSet.Add(item.gameObject)) return;
        _pickupBatch.Add(item.gameObject);
    }

    private void SendPickupBatchToClosestBin()
    {
        // An empty batch returns early, so no bin search or sound happens on ticks with nothing to
        // pick up.
        if (_pickupBatch.Count == 0) return;

        var closestBin = FindClosestBin();
        // When every bin is full or none exist, the items stay unclaimed and only get an arc. They
        // can be batched again on a later tick.
        if (closestBin == null)
        {
            // No bin available — nudge each item with a small arc.
            foreach (var entry in _pickupBatch)
            {
                if (entry != null && entry.TryGetComponent<Item>(out var item))
                    item.SimulateSmallArc();
            }
            return;
        }

        // Grab sound only plays on land.
        if (!SeaManager.AtSea)
        {
            grabSound.pitch = Random.Range(.75f, 1.25f);
            grabSound.Play();
        }
        foreach (var entry in _pickupBatch)
        {
            if (entry != null && entry.TryGetComponent<Item>(out var item))
            {
                item.grabbable.mouseClaimed = true;
            }
        }
        // Whatever AddTrash hands back did not go into the bin, so those items lose their claim
        // and get a small arc. Claims are set on the whole batch first so neither scan picks them
        // up again next tick.
        var rejected = closestBin.AddTrash(_pickupBatch, false, 0f);
        foreach (var entry in rejected)
        {
            if (entry != null && entry.TryGetComponent<Item>(out var item))
            {
                item.grabbable.mouseClaimed = false;
                item.SimulateSmallArc();
            }
        }
    }

    // Closest non-full bin.
    private Bin FindClosestBin()
    {
        // MaxValue starts the comparison so the first non-full bin always wins the first check.
        float shortestDistance = float.MaxValue;
        Bin closestBin = null;

        foreach (var binObj in gameManager.bins)
        {
            var bin = binObj.GetComponent<Bin>();
            // Full bins are skipped. If all of them are full this returns null.
            if (bin.CheckTrashFilled()) continue;
            float distance = Vector3.Distance(binObj.transform.position, transform.position);
            if (distance < shortestDistance)
            {
                shortestDistance = distance;
                closestBin = bin;
            }
        }
        return closestBin;
    }
}
