/*
 * Moves the main camera between its starting land view and seaPosition, publishes whether the game
 * is at sea, and runs the sea area's spawning and throwing. Start captures the camera's position,
 * finds the game and upgrade managers, reads the sea unlock from the save, starts one timed spawn
 * loop per SeaSpotInfo, and waits for localization before wiring the sea button and its lock
 * overlay. Cars call CarThrow, which arcs pooled sea items to random points inside the X/Y bounds
 * and asks the nearest free seabird to chase each one. The unlock flag, once set, gates car throws
 * and hides the lock overlay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Lean.Pool;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class SeaManager : MonoBehaviour
{
    /// <summary>
    /// Shared flag that changes only through SetSeaState, so it turns false as soon as the camera
    /// starts back to land but true only after the trip out finishes, while the instance field
    /// atSea flips at once on each toggle.
    /// </summary>
    public static bool AtSea;

    [SerializeField]
    private UIDocument upgradesUi;

    [SerializeField]
    private Vector3 seaPosition = new(50, 0, -10);

    [SerializeField]
    private float moveDuration = 1f;

    public float seaCurrentSpeed = 0.3f;

    /// <summary>
    /// For both bound vectors, x is the minimum and y the maximum world coordinate of the sea
    /// rectangle; RandomSeaPoint, SeaContains and the gizmo all read them that way.
    /// </summary>
    [FormerlySerializedAs("seaSpotXBounds")]
    public Vector2 seaAreaXBounds = new(-10, 10);

    [FormerlySerializedAs("seaSpotYBounds")]
    public Vector2 seaAreaYBounds = new(-5, 5);

    private Button seaButton;

    /// <summary>
    /// Camera position captured in Start; both the return trip and ForceSeaShow move the camera
    /// back to it.
    /// </summary>
    private Vector3 originalPosition;
    /// <summary>
    /// True while a camera tween runs; ToggleSea ignores clicks until the tween's OnComplete clears
    /// it.
    /// </summary>
    private bool _transitioning;

    public bool atSea;

    [SerializeField]
    private List<SeaSpotInfo> seaSpotInfos = new();

    /// <summary>
    /// Every item thrown by ThrowSeaItem is appended here as well as to GameManager's own list.
    /// </summary>
    [FormerlySerializedAs("allTrashBags")]
    public List<GameObject> allSeaItems = new();
    public List<SeaSpot> allSeaSpots = new();
    public List<Seabird> allSeabirds = new();

    [FormerlySerializedAs("TrashBag")]
    [SerializeField]
    private GameObject seaItemPrefab;

    private GameManager gameManager;
    private UpgradesManager upgradesManager;
    private VisualElement upgradesRoot;
    private VisualElement seaAreaLock;
    /// <summary>
    /// Only ever set to true in this class; it gates CarThrow and hides the lock overlay.
    /// </summary>
    private bool unlockedSea;
    private const int SeaUnlockNodeId = 142;

    public static event Action<bool> OnSeaToggled;

    /// <summary>
    /// Runs at subsystem registration so the static flag and event subscribers do not carry over
    /// between play sessions when domain reload is off.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics()
    {
        AtSea = false;
        OnSeaToggled = null;
    }

    private void Start()
    {
        originalPosition = Camera.main.transform.position;

        gameManager = GameObject
            .FindGameObjectWithTag("GameManager")
            .GetComponent<GameManager>();

        GameObject upgradesManagerObj = GameObject.FindGameObjectWithTag("UpgradeManager");
        if (upgradesManagerObj != null)
        {
            upgradesManager = upgradesManagerObj.GetComponent<UpgradesManager>();
        }
        // Read before the spawn loops and UI setup start, so the lock overlay applied later
        // already reflects the save.
        ApplySavedSeaUnlockState();

        foreach (SeaSpotInfo info in seaSpotInfos)
        {
            // One independent coroutine per entry; an entry with a null prefab still loops but
            // spawns nothing.
            StartCoroutine(SeaSpotSpawnLoop(info));
        }
        StartCoroutine(SetupUI());
    }

    private IEnumerator SeaSpotSpawnLoop(SeaSpotInfo info)
    {
        while (true)
        {
            // Example: interval 5 waits between 3.75 and 6.25 seconds; the wait comes before the
            // spawn, so nothing appears right at start.
            var offset = UnityEngine.Random.Range(0.75f, 1.25f);
            var interval = info.interval * offset;
            yield return new WaitForSeconds(interval);
            SpawnSeaSpot(info.prefab);
        }
    }

    private GameObject SpawnSeaSpot(GameObject prefab)
    {
        if (prefab == null)
        {
            return null;
        }

        Vector3 randomPosition = RandomSeaPoint();
        // Spawned through LeanPool at a random point in the sea rectangle, so the returned object
        // may be a reused instance.
        return LeanPool.Spawn(prefab, randomPosition, Quaternion.identity);
    }

    private IEnumerator SetupUI()
    {
        // Waits for localization before touching the UI document.
        yield return LocalizationSettings.InitializationOperation;

        if (upgradesUi == null)
            yield break;

        upgradesRoot = upgradesUi.rootVisualElement;
        if (upgradesRoot == null)
            yield break;

        // Layout changes re-run the saved-unlock read and the lock overlay, which is also how a
        // rebuilt root gets picked up.
        upgradesRoot.RegisterCallback<GeometryChangedEvent>(OnUpgradesGeometryChanged);

        seaAreaLock = upgradesRoot.Q<VisualElement>("seabuttonlock");
        seaButton = upgradesRoot.Q<Button>("seabutton");

        // Without the button, no click handler or lock overlay is applied here.
        if (seaButton == null) yield break;

        RegisterSeaButton();
        ApplySeaLockState();
    }

    private void ToggleSea()
    {
        if (_transitioning)
            return;

        //complete any in-flight tween so we're always in a known state
        Camera.main.transform.DOComplete(false);

        if (atSea)
        {
            //going back to land, end the sea event
            atSea = false;
            // Leaving notifies listeners at once, before the camera moves back.
            SetSeaState(false);
            _transitioning = true;
            Camera.main.transform
                .DOMove(originalPosition, moveDuration, false)
                .SetEase(Ease.InOutQuad)
                .OnComplete(() =>
                {
                    _transitioning = false;
                });
        }
        else
        {
            //going to sea, start the sea event
            atSea = true;
            if (upgradesManager != null)
            {
                upgradesManager.ClearSeaNewPopup();
            }
            _transitioning = true;
            Camera.main.transform
                .DOMove(seaPosition, moveDuration, false)
                .SetEase(Ease.InOutQuad)
                .OnComplete(() =>
                {
                    // Arriving notifies listeners only once the camera has reached seaPosition.
                    SetSeaState(true);
                    _transitioning = false;
                });
        }
    }

    private void SetSeaState(bool atSeaState)
    {
        AtSea = atSeaState;
        OnSeaToggled?.Invoke(atSeaState);
    }

    /// <summary>
    /// Puts the state at sea and notifies listeners at once, without moving the camera or stopping
    /// a running tween.
    /// </summary>
    public void ForceSeaHide()
    {
        _transitioning = false;
        atSea = true;
        SetSeaState(true);
    }

    /// <summary>
    /// Returns to land instantly. DOKill(false) stops camera tweens without completing them, so a
    /// pending OnComplete does not fire afterwards, and the camera snaps to originalPosition.
    /// </summary>
    public void ForceSeaShow()
    {
        _transitioning = false;
        atSea = false;
        SetSeaState(false);
        if (Camera.main != null)
        {
            Camera.main.transform.DOKill(false);
            Camera.main.transform.position = originalPosition;
        }
    }

    /// <summary>
    /// Detaches the layout callback and the button click, so a disabled manager receives no more UI
    /// events.
    /// </summary>
    void OnDisable()
    {
        if (upgradesRoot != null)
        {
            upgradesRoot.UnregisterCallback<GeometryChangedEvent>(OnUpgradesGeometryChanged);
        }

        UnregisterSeaButton();
    }

    private void OnUpgradesGeometryChanged(GeometryChangedEvent evt)
    {
        ApplySavedSeaUnlockState();
        ApplySeaLockState();
    }

    /// <summary>
    /// Unlocks the sea without consulting the save; the overlay updates at once.
    /// </summary>
    public void UnlockSeaArea()
    {
        unlockedSea = true;
        ApplySeaLockState();
    }

    /// <summary>
    /// If the document's root is a new element, the layout callback and click handler move from the
    /// old root to it. The lock element is then re-queried and shown unless the sea is unlocked;
    /// with no lock element the method returns early.
    /// </summary>
    private void ApplySeaLockState()
    {
        if (upgradesUi != null)
        {
            var currentRoot = upgradesUi.rootVisualElement;
            if (currentRoot != null && currentRoot != upgradesRoot)
            {
                // Unregistering first keeps ToggleSea off the old root's button.
                UnregisterSeaButton();
                if (upgradesRoot != null)
                {
                    upgradesRoot.UnregisterCallback<GeometryChangedEvent>(OnUpgradesGeometryChanged);
                }
                upgradesRoot = currentRoot;
                upgradesRoot.RegisterCallback<GeometryChangedEvent>(OnUpgradesGeometryChanged);
                seaButton = upgradesRoot.Q<Button>("seabutton");
                RegisterSeaButton();
            }

            if (upgradesRoot != null)
            {
                seaAreaLock = upgradesRoot.Q<VisualElement>("seabuttonlock");
            }
        }

        if (seaAreaLock == null) return;

        seaAreaLock.style.display = unlockedSea ? DisplayStyle.None : DisplayStyle.Flex;
    }

    private void RegisterSeaButton()
    {
        if (seaButton == null)
        {
            return;
        }
        // Removes before adding so calling this twice can't register ToggleSea twice on one
        // button.
        seaButton.clicked -= ToggleSea;
        seaButton.clicked += ToggleSea;
    }

    private void UnregisterSeaButton()
    {
        if (seaButton == null)
        {
            return;
        }
        seaButton.clicked -= ToggleSea;
    }

    /// <summary>
    /// Sets unlockedSea when the saved state of the node with id SeaUnlockNodeId has a level above
    /// zero. Every SkillTreeList loaded in memory is searched for that node, and the node's id
    /// doubles as the index into saveData.nodeStates. Once unlocked, calls return at once; until
    /// then, each call loads the save again.
    /// </summary>
    private void ApplySavedSeaUnlockState()
    {
        if (unlockedSea)
        {
            return;
        }

        GameObject saveSystemObj = GameObject.FindGameObjectWithTag("SaveSystem");
        if (saveSystemObj == null)
        {
            return;
        }

        SaveSystem saveSystem = saveSystemObj.GetComponent<SaveSystem>();
        if (saveSystem == null)
        {
            return;
        }

        SaveData saveData = saveSystem.Load();
        if (saveData == null || saveData.nodeStates == null)
        {
            return;
        }

        SkillTreeList[] treeLists = Resources.FindObjectsOfTypeAll<SkillTreeList>();
        for (int i = 0; i < treeLists.Length; i++)
        {
            SkillTreeList treeList = treeLists[i];
            if (treeList == null || treeList.nodeDatas == null)
            {
                continue;
            }

            foreach (var nodeData in treeList.nodeDatas)
            {
                if (!NodeUnlocksSea(nodeData))
                {
                    continue;
                }

                int nodeId = nodeData.id;
                // Ids outside the saved list, for example an id equal to nodeStates.Count, are
                // skipped.
                if (nodeId < 0 || nodeId >= saveData.nodeStates.Count)
                {
                    continue;
                }

                var state = saveData.nodeStates[nodeId];
                if (state == null)
                {
                    continue;
                }

                if (state.currentLevel > 0)
                {
                    unlockedSea = true;
                    return;
                }
            }
        }
    }

    private bool NodeUnlocksSea(NodeData nodeData)
    {
        if (nodeData == null)
        {
            return false;
        }
        return nodeData.id == SeaUnlockNodeId;
    }

    /// <summary>
    /// Uniform point within both bounds, with both ends inclusive for float Random.Range, and z
    /// always 0. Example: the default bounds give x in -10..10 and y in -5..5.
    /// </summary>
    public Vector3 RandomSeaPoint()
    {
        var randomX = UnityEngine.Random.Range(seaAreaXBounds.x, seaAreaXBounds.y);
        var randomY = UnityEngine.Random.Range(seaAreaYBounds.x, seaAreaYBounds.y);
        return new Vector3(randomX, randomY, 0);
    }

    public float RandomSeaX()
    {
        return UnityEngine.Random.Range(seaAreaXBounds.x, seaAreaXBounds.y);
    }

    /// <summary>
    /// Edges count as inside and z is ignored. Example: (10, -5, 3) is inside with the default
    /// bounds.
    /// </summary>
    public bool SeaContains(Vector3 point)
    {
        var xContains = point.x >= seaAreaXBounds.x && point.x <= seaAreaXBounds.y;
        var yContains = point.y >= seaAreaYBounds.x && point.y <= seaAreaYBounds.y;
        return xContains && yContains;
    }

    /// <summary>
    /// Picks the closest PickupArea that targets trash bags and is not full, measured to the item,
    /// and sells the item there instantly. Returns false for a null item, when no such area exists,
    /// or when SellInstant refuses; the sounds play only on a sale.
    /// </summary>
    public bool SellSeaItemToNearestPickup(SeaItem item)
    {
        if (item == null)
        {
            return false;
        }

        float haulerDistance = float.MaxValue;
        PickupArea nearestHauler = null;
        foreach (PickupArea pickup in PickupArea.All)
        {
            if (pickup == null
                || pickup.Target != PickupTarget.TrashBags
                || pickup.IsFull)
            {
                continue;
            }

            // Squared distance keeps the same ordering as real distance without taking a square
            // root.
            float distance = (pickup.Center - item.transform.position).sqrMagnitude;
            if (distance < haulerDistance)
            {
                haulerDistance = distance;
                nearestHauler = pickup;
            }
        }

        if (nearestHauler == null)
        {
            return false;
        }

        bool sold = item.SellInstant(nearestHauler.Center);
        if (sold)
        {
            nearestHauler.PlayPickupSound();
            nearestHauler.PlaySharkPickupSound();
        }
        return sold;
    }

    /// <summary>
    /// Draws the sea rectangle as a translucent fill plus a wire outline. Example: X (-10,10) and Y
    /// (-5,5) give center (0,0,0) and size (20,10,0.1).
    /// </summary>
    void OnDrawGizmos()
    {
        float width = seaAreaXBounds.y - seaAreaXBounds.x;
        float height = seaAreaYBounds.y - seaAreaYBounds.x;

        float centerX = (seaAreaXBounds.x + seaAreaXBounds.y) * 0.5f;
        float centerY = (seaAreaYBounds.x + seaAreaYBounds.y) * 0.5f;
        var boundsCenter = new Vector3(centerX, centerY, 0);
        var boundsSize = new Vector3(width, height, 0.1f);

        Gizmos.color = new Color(0, 0.5f, 1f, 0.1f);
        Gizmos.DrawCube(boundsCenter, boundsSize);

        Gizmos.color = new Color(0, 0.5f, 1f, 1f);
        Gizmos.DrawWireCube(boundsCenter, boundsSize);
    }

    /// <summary>
    /// Each thrown item carries the car's full trash and gum values, not a share of them; a car
    /// without RecycleCar throws items worth 0.
    /// </summary>
    public void CarThrow(GameObject car)
    {
        // Don't spawn any sea items in demo builds.
        if (gameManager.DemoBuild)
        {
            return;
        }

        // Cars only drop trash at sea once the player has unlocked the sea.
        if (!unlockedSea)
        {
            return;
        }

        var carPosition = car.transform.position;

        double trashValue = 0;
        double gumValue = 0;
        if (car.TryGetComponent(out RecycleCar recycleCar))
        {
            trashValue = recycleCar.trashValue;
            gumValue = recycleCar.gumValue;
        }

        // sound effect while at sea
        AudioSource throwSound = GetComponentInChildren<AudioSource>();
        // Uses the static AtSea, so no sound plays while the camera is still moving out.
        if (AtSea && throwSound != null)
        {
            throwSound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
            throwSound.Play();
        }

        // Example: a count of 0 or less still throws one item; a count of 3 throws three items
        // with the same values.
        int seaItemCount = gameManager.recycleCarSeaItemCount;
        if (seaItemCount < 1)
        {
            seaItemCount = 1;
        }

        for (int i = 0; i < seaItemCount; i++)
        {
            ThrowSeaItem(seaItemPrefab, carPosition, trashValue, gumValue);
        }

        //screenshake
        car.GetComponentInChildren<MMF_Player>().PlayFeedbacks();
    }

    /// <summary>
    /// Generic sea-throw: spawn an item prefab at startPos and arc it to a random sea point.
    /// The item is added to allSeaItems and the closest available seabird is told to chase it.
    /// </summary>
    public GameObject ThrowSeaItem(
        GameObject prefab,
        Vector3 startPos,
        double trashValue,
        double gumValue = 0)
    {
        if (prefab == null)
        {
            return null;
        }

        Vector3 randomSeaPoint = RandomSeaPoint();

        // Spawned at the start position; the arc then carries it to the random point.
        GameObject seaItem = LeanPool.Spawn(prefab, startPos, Quaternion.identity);

        gameManager.allSeaItems.Add(seaItem);
        allSeaItems.Add(seaItem);

        SeaItem seaItemScript = seaItem.GetComponent<SeaItem>();
        // The item gets the target point's Y as throwStopAtY, along with the values it carries.
        seaItemScript.throwStopAtY = randomSeaPoint.y;
        seaItemScript.binTrashValue = trashValue;
        seaItemScript.BinGumValue = gumValue;
        // The arc coroutine is started on the item itself, so it runs with the item rather than
        // with this manager.
        seaItemScript.StartCoroutine(seaItemScript.ThrowBagArc(startPos, randomSeaPoint, seaItemScript.Drowned));

        // The seabird search runs right after spawning, so distances are measured from startPos.
        NotifyClosestSeabird(seaItem);
        return seaItem;
    }

    /// <summary>
    /// Skips items already claimed by a seabird; otherwise the nearest bird whose CanChase is true
    /// starts chasing. Distance uses only X and Y, because the conversion to Vector2 drops z. If no
    /// bird is eligible, the item stays unclaimed.
    /// </summary>
    private void NotifyClosestSeabird(GameObject bag)
    {
        if (bag.TryGetComponent(out SeaItem bagItem) && bagItem.ClaimedBySeabird)
            return;

        float closestDistance = float.MaxValue;
        Seabird closestBird = null;

        foreach (var bird in allSeabirds)
        {
            if (bird == null) continue;
            if (!bird.CanChase()) continue;

            float dist = Vector2.Distance(bird.transform.position, bag.transform.position);
            if (dist < closestDistance)
            {
                closestDistance = dist;
                closestBird = bird;
            }
        }

        if (closestBird != null)
        {
            closestBird.StartChase(bag);
        }
    }
}
