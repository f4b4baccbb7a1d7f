using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Collection zone: at each scan it collects matching targets inside its radius; once storage
/// reaches the cap it slides away, resets, and slides back.
/// </summary>
public class PickupArea : MonoBehaviour
{
    // Central registry of all active pickup areas.
    public static readonly List<PickupArea> All = new List<PickupArea>();

    [SerializeField] private CircleCollider2D areaCollider;
    [SerializeField] private PickupTarget target;
    [SerializeField] private float radius = 3f;
    [SerializeField] private float scanInterval = 0.1f;
    [SerializeField] private int maxStorage = 10;

    [SerializeField] private AudioSource pickupSound;
    [SerializeField] private AudioSource pickupSound2;
    [SerializeField] private AudioSource pickupSound3;
    [SerializeField] private AudioSource sharkPickupSound;

    [SerializeField] private AudioSource storageFullSound;

    [SerializeField] private Animator animator;
    [SerializeField] private float columnSpacing = 4f;
    [SerializeField] private int columnGizmoSlots = 6;
    [Header("Column layout")]
    [SerializeField] private bool isColumnCenter;

    private GameManager gameManager;
    private float _scanTimer;
    
    private int _storageCount;   
    private bool _isEmptying;  
   
    private const float EmptyMoveDistance = 5f;
    private const float EmptyForthDuration = 2f;
    private const float EmptyBackDuration = 2f;

    // Animator fill states:
    //   0 = below 25%
    //   1 = 25-75%
    //   2 = 75-100%
    //   3 = full
    private static readonly int FilledHash = Animator.StringToHash("Filled");

    // Track the rest X-position so we can animate back to it after an emptying sweep.
    private float _anchorX;
    private bool _anchorCaptured;
    private Sequence _emptySequence;

    public PickupTarget Target => target;
    /// <summary>
    /// True while the area is emptying, which is the only window in which pickups are refused.
    /// </summary>
    public bool IsFull => _isEmptying;

    public float ColumnSpacing => columnSpacing;
    public bool IsColumnCenter => isColumnCenter;

    // True for the extra areas instantiated at runtime (not authored in the scene).
    public bool IsSpawnedExtra { get; set; }

    // Maps a slot index to its world column position. Slot 0 is the center; alternating
    // outward by pairs: 1 goes +spacing, 2 goes -spacing, 3 +2*spacing, 4 -2*spacing, etc.
    public static Vector3 ColumnSlotPosition(Vector3 center, float spacing, int slotIndex)
    {
        // Slot 0 and any negative index map to the center.
        if (slotIndex <= 0) return center;
        int pair = (slotIndex + 1) / 2;            // 1,1 -> 1; 2,3 -> 2; 4,5 -> 3 ...
        float dir = (slotIndex % 2 == 1) ? 1f : -1f; // odd slots up, even slots down
        return center + new Vector3(0f, pair * spacing * dir, 0f);
    }

    /// <summary>
    /// With a collider present, reach follows its radius scaled by the X scale only, so uneven
    /// scaling is ignored.
    /// </summary>
    public float Radius => areaCollider == null ? radius : areaCollider.radius * transform.lossyScale.x;

    public Vector3 Center => transform.position;

    // Rest X-position, captured once.
    private void CaptureAnchor()
    {
        // Taken only once, so a call made while the area is displaced cannot overwrite the rest
        // position.
        if (_anchorCaptured) return;
        _anchorX = transform.position.x;
        _anchorCaptured = true;
    }

    public Vector3 AnchorCenter
    {
        get
        {
            if (!_anchorCaptured) return transform.position;
            var p = transform.position;
            p.x = _anchorX;
            return p;
        }
    }

    public bool Contains(Vector3 point)
    {
        float r = Radius;
        return (point - Center).sqrMagnitude <= r * r;
    }

    private void Start()
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        // The cap is pulled from GameManager again each frame, so upgrades apply without
        // re-enabling the area.
        maxStorage = gameManager.PickupStorage;
        CaptureAnchor();
    }

    private void OnEnable()
    {
        if (!All.Contains(this))
            All.Add(this);
    }

    private void OnDisable()
    {
        // Leaving the registry first ensures a disabled area is never offered while its state is
        // being reset.
        All.Remove(this);

        // If the area was disabled mid-emptying, kill the tween and reset.
        if (_isEmptying)
            RecoverFromEmptying();
    }

    // Abort an in-flight emptying safely: revert to anchor, zero the count and animation, drop the tween handle.
    private void RecoverFromEmptying()
    {
        if (_emptySequence != null)
        {
            _emptySequence.Kill();
            _emptySequence = null;
        }
        if (_anchorCaptured)
        {
            var p = transform.position;
            p.x = _anchorX;
            transform.position = p;
        }
        _storageCount = 0;
        _isEmptying = false;
        UpdateFillState();
    }

    private void Update()
    {
        // Start has not run yet; until it does, the area stays idle.
        if (gameManager == null) return;
        maxStorage = gameManager.PickupStorage;

        // If the emptying tween died without running its callback, _isEmptying would
        // stay true and the area would reject every future pickup. Detect the dead tween and recover.
        if (_isEmptying)
        {
            // An emptying tween killed from outside never reaches its final callback, so this
            // check prevents a permanently full area.
            if (_emptySequence == null || !_emptySequence.IsActive())
                RecoverFromEmptying();
            return;
        }

        _scanTimer -= Time.deltaTime;
        // Scanning happens every scanInterval seconds, not every frame; a large frame time still
        // yields only one scan.
        if (_scanTimer > 0f) return;
        _scanTimer = scanInterval;

        if (target == PickupTarget.Items)
            ScanItems();
        else
            ScanTrashBags();
    }

    private void AddToStorage(int amount)
    {
        _storageCount += amount;
        UpdateFillState();
        // Uses >= so a lowered cap that the count already exceeds still triggers emptying.
        if (_storageCount >= maxStorage)
        {
            // This is set before the tween starts so the scan loops that called in stop at once.
            _isEmptying = true;
            if (SeaManager.AtSea && storageFullSound != null)
            {
                storageFullSound.pitch = Random.Range(0.75f, 1.25f);
                storageFullSound.Play();
            }
            EmptyStorage();
        }
    }

    // Drives the Filled int parameter on the attached Animator.
    // Buckets: below 25% -> 0, 25-75% -> 1, 75-100% -> 2, full -> 3.
    private void UpdateFillState()
    {
        if (animator == null) return;
        float fill = 0f;
        // A cap of zero or less treats the area as empty for animation purposes, avoiding division
        // by zero.
        if (maxStorage > 0)
            fill = (float)_storageCount / maxStorage;

        int state;
        if (fill >= 1f)
            state = 3;
        else if (fill >= 0.75f)
            state = 2;
        else if (fill >= 0.25f)
            state = 1;
        else
            state = 0;

        animator.SetInteger(FilledHash, state);
    }

    // Shift right 5 over 2 s, then reset the storage count, then slide back
    // over 2 s to the anchor. .SetTarget(transform) ties the sequence to the transform.
    private void EmptyStorage()
    {
        CaptureAnchor();
        float anchor = _anchorX;

        // Any previous sequence is killed so two tweens never fight over the X position.
        if (_emptySequence != null) _emptySequence.Kill();

        _emptySequence = DOTween.Sequence()
            .SetTarget(transform)
            .Append(transform.DOMoveX(anchor + EmptyMoveDistance, EmptyForthDuration).SetEase(Ease.OutQuad))
            .AppendCallback(() =>
            {
                // The count is reset at the far point, so the fill animation drops while the area
                // is out of view.
                _storageCount = 0;
                UpdateFillState();
            })
            .Append(transform.DOMoveX(anchor, EmptyBackDuration).SetEase(Ease.InQuad))
            .AppendCallback(() =>
            {
                // Pickups are accepted again only after the area is back at its anchor.
                _isEmptying = false;
                _emptySequence = null;
            });

        _emptySequence.Play();
    }

    private readonly List<GameObject> _scanSnapshot = new List<GameObject>();
    private readonly List<GameObject> _singleItem = new List<GameObject>(1);

    private void ScanItems()
    {
        Bin bin = FindClosestBin();
        if (bin == null) return;

        float r = Radius;
        Vector2Int centerCell = gameManager.GetGridCell(transform.position);
        // The extra cell of margin covers items near cell edges; the exact circle test follows
        // later.
        int cellSpan = Mathf.CeilToInt(r / gameManager.gridCellSize) + 1;

        // A snapshot is taken so Bin.AddTrashInstant can alter the grid buckets without breaking
        // this loop.
        _scanSnapshot.Clear();
        for (int dx = -cellSpan; dx <= cellSpan; dx++)
        for (int dy = -cellSpan; dy <= cellSpan; dy++)
        {
            var cell = new Vector2Int(centerCell.x + dx, centerCell.y + dy);
            if (gameManager.workersItemInGrid.TryGetValue(cell, out var bucket))
                _scanSnapshot.AddRange(bucket);
        }

        foreach (var go in _scanSnapshot)
        {
            if (go == null) continue;

            if (!go.TryGetComponent<Item>(out var item)) continue;
            if (!item.grabbable.isGrabbable) continue;
            if (item.grabbable.grabbedByWorker) continue;
            if (item.grabbable.mouseClaimed) continue;
            if (!item.IsHoverReady()) continue;
            if (!Contains(go.transform.position)) continue;

            // The claim is made before handing the item to the bin so other grabbers skip it.
            item.grabbable.mouseClaimed = true;
            _singleItem.Clear();
            _singleItem.Add(go);
            bin.AddTrashInstant(_singleItem, go.transform.position);
            AddToStorage(1);
            // The area stops at the cap; items still in range wait for the next pass after
            // emptying.
            if (_isEmptying) return;
        }
    }

    private void ScanTrashBags()
    {
        bool sold = false;
        // The walk runs backwards so that SellInstant removing an entry from SeaItem.Active does
        // not skip items.
        for (int i = SeaItem.Active.Count - 1; i >= 0; i--)
        {
            var seaItem = SeaItem.Active[i];
            if (seaItem == null) continue;
            if (!seaItem.isDrowned) continue;
            if (!Contains(seaItem.transform.position)) continue;

            if (seaItem.SellInstant(Center))
            {
                sold = true;
                AddToStorage(1);
                if (_isEmptying) break;
            }
        }

        // One sound per scan, however many bags were sold.
        if (sold)
            PlayPickupSound();
    }

    public void PlayPickupSound()
    {
        if (!SeaManager.AtSea) return;
        
        if (pickupSound != null)
        {
            pickupSound.pitch = Random.Range(0.75f, 1.25f);
            pickupSound.Play();
        }

        if (pickupSound2 != null)
        {
            pickupSound2.pitch = Random.Range(0.75f, 1.25f);
            pickupSound2.Play();
        }
        
        if (pickupSound3 != null)
        {
            pickupSound3.pitch = Random.Range(0.75f, 1.25f);
            pickupSound3.Play();
        }
    }

    public void PlaySharkPickupSound()
    {
        if (!SeaManager.AtSea) return;
        if (sharkPickupSound == null) return;
        sharkPickupSound.pitch = Random.Range(0.75f, 1.25f);
        sharkPickupSound.Play();
    }

    private Bin FindClosestBin()
    {
        var bins = gameManager.binComponents;
        // Returning null makes ScanItems do nothing when no bin exists.
        if (bins.Count == 0) return null;

        float closestDist = float.MaxValue;
        Bin closest = null;
        foreach (var bin in bins)
        {
            if (bin == null) continue;
            float d = Vector3.Distance(bin.transform.position, transform.position);
            if (d < closestDist)
            {
                closestDist = d;
                closest = bin;
            }
        }
        return closest; 
    }

    private void OnDrawGizmosSelected()
    {
        // Chase radius — the area's reach for pulling items.
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, Radius);

        // Column placement preview. When tagged as the column center, draw a vertical
        // chain of extra-slot markers.
        if (isColumnCenter)
            DrawColumnGizmo();
    }

    // Center at the centerPos, then alternate: slot1 = +spacing, slot2 = -spacing,
    // slot3 = +2*spacing, slot4 = -2*spacing, ...
    private void DrawColumnGizmo()
    {
        Vector3 center = transform.position;

        // Bounding line so you can eyeball how many slots fit before bottom/top bound.
        int upTop = columnGizmoSlots / 2;
        // With 6 slots this gives 3 above and 2 below, matching slots 1..5 from
        // ColumnSlotPosition.
        int downTop = columnGizmoSlots - 1 - upTop;
        Vector3 topMost = center + new Vector3(0f, upTop * columnSpacing, 0f);
        Vector3 bottomMost = center - new Vector3(0f, downTop * columnSpacing, 0f);
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(topMost, bottomMost);

        for (int i = 0; i < columnGizmoSlots; i++)
        {
            Vector3 pos = ColumnSlotPosition(center, columnSpacing, i);
            Gizmos.DrawWireSphere(pos, Radius);  // Chase-radius preview for this slot
            Gizmos.DrawWireCube(pos, Vector3.one * 0.4f); // Small marker at slot origin
        }
    }
}

