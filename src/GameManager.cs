using System;
using System.Collections;
using System.Collections.Generic;
using Lean.Pool;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Shared game state on the object tagged "GameManager": money and gum, the item lists and grids,
/// y-sorting, the income rules read from the item data, and the values the upgrade logics set.
/// Every upgrade value starts at the value its logic gives at level 0.
/// </summary>
public class GameManager : MonoBehaviour
{
    static GameManager _instance;
    static Action<double> _getMoney;
    static Action<double> _getGum;

    /// <summary>
    /// Raised with the new money total inside every AddMoney call. A new listener is told the
    /// current total at once, so a view that subscribes late still shows the restored balance.
    /// </summary>
    public static event Action<double> GetMoney
    {
        add { _getMoney += value; if (_instance != null) value(_instance.money); }
        remove { _getMoney -= value; }
    }

    /// <summary>
    /// Raised with the new gum total inside every AddGum call; a new listener gets the current
    /// total at once.
    /// </summary>
    public static event Action<double> GetGum
    {
        add { _getGum += value; if (_instance != null) value(_instance.gum); }
        remove { _getGum -= value; }
    }

    public static event Action OnHideGeneratorsToggled;

    [Header("Data")]
    public List<ItemData> itemDatas = new List<ItemData>();
    public List<SeaItemData> seaItemDatas = new List<SeaItemData>();
    /// <summary>
    /// Each listed worker id gets a WorkerInfo at Awake, so the worker upgrade logics find it.
    /// </summary>
    [SerializeField] private WorkerList workerList;
    public bool DemoBuild;
    public float gridCellSize = 1f;
    [SerializeField] private float saveInterval = 5f;

    [Header("Currencies")]
    public double money;
    public double gum;

    // Items and objects the scripts look up.
    public HashSet<GameObject> allItems = new HashSet<GameObject>();
    public HashSet<GameObject> workersItem = new HashSet<GameObject>();
    public HashSet<GameObject> MouseInFlightItems = new HashSet<GameObject>();
    public HashSet<GameObject> workersHoveredItems = new HashSet<GameObject>();
    public List<GameObject> allSeaItems = new List<GameObject>();
    public HashSet<GameObject> AllWorkersObj = new HashSet<GameObject>();
    public List<GameObject> bins = new List<GameObject>();
    public List<Bin> binComponents = new List<Bin>();
    public Dictionary<int, GameObject> AllSuperPollution = new Dictionary<int, GameObject>();
    public Dictionary<int, SuperPollutionData> SuperPollutionDatas = new Dictionary<int, SuperPollutionData>();
    /// <summary>
    /// How many monsters were spawned per upgrade id.
    /// </summary>
    public Dictionary<int, int> monstersCount = new Dictionary<int, int>();
    public Dictionary<int, WorkerInfo> workerInfos = new Dictionary<int, WorkerInfo>();

    /// <summary>
    /// Landed objects by grid cell, and the Item ones of them; both are kept by AddToGrid,
    /// RemoveFromGrid and UpdateGrid.
    /// </summary>
    public Dictionary<Vector2Int, HashSet<GameObject>> workersItemInGrid = new Dictionary<Vector2Int, HashSet<GameObject>>();
    public Dictionary<Vector2Int, HashSet<Item>> workerItemsInGrid = new Dictionary<Vector2Int, HashSet<Item>>();
    private readonly Dictionary<GameObject, Vector2Int> _gridCells = new Dictionary<GameObject, Vector2Int>();

    private readonly Dictionary<SpriteRenderer, (Transform transform, int offset)> _ySorted = new Dictionary<SpriteRenderer, (Transform, int)>();
    private readonly List<SpriteRenderer> _ySortDead = new List<SpriteRenderer>();
    private readonly HashSet<int> _alwaysGoldenItems = new HashSet<int>();
    private readonly Dictionary<int, float> _seabirdReturnBagExtraWeights = new Dictionary<int, float>();
    private readonly Dictionary<int, float> _fireRateDividers = new Dictionary<int, float>();

    [Header("Settings")]
    public bool disablePopUps;
    public bool ReduceTrashAnimation;
    public bool HideGenerators { get; private set; }

    [Header("Upgrade values")]
    public int BinStorage = 50;
    public RuntimeAnimatorController BinSkinOverride;
    public int PickupStorage = 10;
    public float recycleCarSpeedDivider = 1f;
    public int recycleCarSeaItemCount = 1;
    public bool canSpawnBubbleGumCar;
    public bool bubbleGumUnlocked;
    public VisualElement PendingGumUnlockSource;
    public float GoldenRarityPercent;
    public float GoldenValueMultiplier = 100f;
    public float DiamondRarityPercent;
    public float DiamondValueMultiplier = 1f;
    public float GeneratorSpeedMultiplier = 1f;
    public float MouseHoverValue = 1f;
    public int mouseMaxHolding = 1;
    public int throwingTimeDivider = 2;
    public float ExtraItemMagnetRadius;
    public bool ChainBigExplosionUnlocked;
    public float AuraSpeedBoost;
    public Sprite AuraBoostSpriteOverride;
    public float workerStopCooldownReduction;
    public int ExtraWorkerStorage;
    public bool WorkerThrowSkill;
    public float boatWorkerSpeedMultiplier = 1f;
    public float fishermanSpeedMultiplier = 1f;
    public float ThiefSpeedDivider = 1f;
    public bool autoSellEnabled;
    public float autoSellInterval = 5f;
    public int BubbleGumAngelValue = 10;
    public float AngelSweepSpeedMultiplier = 1f;
    public bool bbGumAngelAutoFireUnlocked;
    public bool EvolvedAngelSynced;
    public float EvolvedAngelGumMultiplier = 1f;
    public float fishCurrentBoostMultiplier = 1f;
    public bool FishAutoTargeting;
    public bool FishThunder;
    public GameObject FishThunderElectricPrefab;
    public Material FishThunderElectrifiedMaterial;
    public bool SharkUnlocked;
    public Sprite SharkSprite;
    public RuntimeAnimatorController SharkAnimator;
    public List<int> SharkSellIds = new List<int>();
    public bool HookCarEnabled;
    public float harpoonerCooldownReduction;
    public float fanExtraBoostSpeed;

    private SaveSystem _saveSystem;

    private void Awake()
    {
        _instance = this;
        if (workerList == null)
        {
            return;
        }
        foreach (int id in workerList.GetWorkerIds())
        {
            if (!workerInfos.ContainsKey(id))
            {
                workerInfos[id] = new WorkerInfo();
            }
        }
    }

    /// <summary>
    /// Restores the currencies and counters from the save, tells the listeners, lists the bins and
    /// starts the periodic save.
    /// </summary>
    private void Start()
    {
        GameObject saveObject = GameObject.FindGameObjectWithTag("SaveSystem");
        if (saveObject != null)
        {
            _saveSystem = saveObject.GetComponent<SaveSystem>();
        }
        if (_saveSystem != null)
        {
            SaveData data = _saveSystem.Load();
            money = data.money;
            gum = data.bubblegum;
            GameStats.TrashAddedToBin = data.trashAddedToBin;
            GameStats.TrashProducedByGenerators = data.trashProducedByGenerators;
            GameStats.SeaItemsSold = data.seaItemsSold;
        }
        _getMoney?.Invoke(money);
        _getGum?.Invoke(gum);

        RefreshBins();
        StartCoroutine(SaveLoop());
    }

    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    private void OnApplicationQuit()
    {
        SaveProgress();
    }

    private IEnumerator SaveLoop()
    {
        WaitForSeconds wait = new WaitForSeconds(saveInterval);
        while (true)
        {
            yield return wait;
            SaveProgress();
        }
    }

    /// <summary>
    /// The upgrade and node lists are left empty, so SaveCurrencies keeps the stored ones.
    /// </summary>
    private void SaveProgress()
    {
        if (_saveSystem == null)
        {
            return;
        }
        _saveSystem.SaveCurrencies(new SaveData
        {
            money = money,
            bubblegum = gum,
            trashAddedToBin = GameStats.TrashAddedToBin,
            trashProducedByGenerators = GameStats.TrashProducedByGenerators,
            seaItemsSold = GameStats.SeaItemsSold
        });
    }

    public void AddMoney(double amount)
    {
        money += amount;
        _getMoney?.Invoke(money);
    }

    public void AddGum(double amount)
    {
        gum += amount;
        _getGum?.Invoke(gum);
    }

    public void AddItem(GameObject item)
    {
        allItems.Add(item);
    }

    public void AddWorkerHover(GameObject item)
    {
        workersHoveredItems.Add(item);
    }

    public void RemoveWorkerHover(GameObject item)
    {
        workersHoveredItems.Remove(item);
    }

    /// <summary>
    /// Lists again the objects tagged "Bin" that carry a Bin component.
    /// </summary>
    public void RefreshBins()
    {
        bins.Clear();
        binComponents.Clear();
        foreach (GameObject binObject in GameObject.FindGameObjectsWithTag("Bin"))
        {
            if (binObject.TryGetComponent(out Bin bin))
            {
                bins.Add(binObject);
                binComponents.Add(bin);
            }
        }
    }

    // ===== Grids =====

    public Vector2Int GetGridCell(Vector3 position)
    {
        return new Vector2Int(Mathf.FloorToInt(position.x / gridCellSize), Mathf.FloorToInt(position.y / gridCellSize));
    }

    /// <summary>
    /// Files the object in the cell of its position; an object already filed is moved instead.
    /// </summary>
    public void AddToGrid(GameObject go)
    {
        if (go == null)
        {
            return;
        }
        if (_gridCells.ContainsKey(go))
        {
            UpdateGrid(go);
            return;
        }
        FileInCell(go, GetGridCell(go.transform.position));
    }

    public void RemoveFromGrid(GameObject go)
    {
        if (go == null || !_gridCells.TryGetValue(go, out Vector2Int cell))
        {
            return;
        }
        _gridCells.Remove(go);
        if (workersItemInGrid.TryGetValue(cell, out HashSet<GameObject> objects))
        {
            objects.Remove(go);
            if (objects.Count == 0) workersItemInGrid.Remove(cell);
        }
        if (go.TryGetComponent(out Item item) && workerItemsInGrid.TryGetValue(cell, out HashSet<Item> items))
        {
            items.Remove(item);
            if (items.Count == 0) workerItemsInGrid.Remove(cell);
        }
    }

    public void UpdateGrid(GameObject go)
    {
        if (go != null)
        {
            UpdateGrid(go, go.transform.position);
        }
    }

    /// <summary>
    /// Moves a filed object to the cell of the given position; objects not in the grid (in flight
    /// or carried) stay out of it.
    /// </summary>
    public void UpdateGrid(GameObject go, Vector3 position)
    {
        if (go == null || !_gridCells.TryGetValue(go, out Vector2Int cell))
        {
            return;
        }
        Vector2Int newCell = GetGridCell(position);
        if (newCell == cell)
        {
            return;
        }
        RemoveFromGrid(go);
        FileInCell(go, newCell);
    }

    private void FileInCell(GameObject go, Vector2Int cell)
    {
        _gridCells[go] = cell;
        if (!workersItemInGrid.TryGetValue(cell, out HashSet<GameObject> objects))
        {
            workersItemInGrid[cell] = objects = new HashSet<GameObject>();
        }
        objects.Add(go);
        if (go.TryGetComponent(out Item item))
        {
            if (!workerItemsInGrid.TryGetValue(cell, out HashSet<Item> items))
            {
                workerItemsInGrid[cell] = items = new HashSet<Item>();
            }
            items.Add(item);
        }
    }

    // ===== Y-sorting =====

    /// <summary>
    /// Lower on screen draws in front: y = 2 gives 9800, y = -3 gives 10300.
    /// </summary>
    public static int ComputeYSortOrder(float y)
    {
        return Mathf.FloorToInt(10000f - y * 100f);
    }

    /// <summary>
    /// Sorts the renderer now and again every frame until it is unregistered.
    /// </summary>
    public void RegisterYSort(Transform target, SpriteRenderer spriteRenderer, int offset = 0)
    {
        if (target == null || spriteRenderer == null)
        {
            return;
        }
        _ySorted[spriteRenderer] = (target, offset);
        RefreshYSort(target, spriteRenderer, offset);
    }

    /// <summary>
    /// Sorts the renderer once from the target's current y.
    /// </summary>
    public void RefreshYSort(Transform target, SpriteRenderer spriteRenderer, int offset = 0)
    {
        if (target == null || spriteRenderer == null)
        {
            return;
        }
        spriteRenderer.sortingOrder = ComputeYSortOrder(target.position.y) + offset;
    }

    public void UnregisterYSort(SpriteRenderer spriteRenderer)
    {
        if (spriteRenderer != null)
        {
            _ySorted.Remove(spriteRenderer);
        }
    }

    /// <summary>
    /// Puts the renderer above every y-sorted one (an item flying into a bin) and stops sorting it.
    /// </summary>
    public void SetMaxYSort(SpriteRenderer spriteRenderer)
    {
        if (spriteRenderer == null)
        {
            return;
        }
        UnregisterYSort(spriteRenderer);
        spriteRenderer.sortingOrder = short.MaxValue;
    }

    private void LateUpdate()
    {
        _ySortDead.Clear();
        foreach (var entry in _ySorted)
        {
            if (entry.Key == null || entry.Value.transform == null)
            {
                _ySortDead.Add(entry.Key);
                continue;
            }
            entry.Key.sortingOrder = ComputeYSortOrder(entry.Value.transform.position.y) + entry.Value.offset;
        }
        foreach (SpriteRenderer dead in _ySortDead)
        {
            _ySorted.Remove(dead);
        }
    }

    // ===== Item data and income =====

    /// <summary>
    /// Index of the item id in itemDatas, or -1.
    /// </summary>
    public int GetItemData(int id)
    {
        return itemDatas.FindIndex(data => data != null && data.id == id);
    }

    /// <summary>
    /// Index of the sea item id in seaItemDatas, or -1.
    /// </summary>
    public int GetSeaItemData(int id)
    {
        return seaItemDatas.FindIndex(data => data != null && data.id == id);
    }

    /// <summary>
    /// (base value + flat income) times additiveIncome percent (0 means unset) times each
    /// non-zero multiplier. Without an income argument the item's ItemData.income is used. For
    /// example base 5, income 3, additive 130 and multipliers [2, 0] give 8 * 1.3 * 2 = 20.8.
    /// </summary>
    public double CalculateItemIncome(int id, int moneyValue, int? income = null)
    {
        int index = GetItemData(id);
        if (index == -1)
        {
            return moneyValue + (income ?? 0);
        }
        ItemData data = itemDatas[index];
        double value = moneyValue + (income ?? data.income);
        if (data.additiveIncome != 0)
        {
            value *= data.additiveIncome / 100.0;
        }
        foreach (int multiplier in data.multipliers)
        {
            if (multiplier != 0)
            {
                value *= multiplier;
            }
        }
        return value;
    }

    /// <summary>
    /// The item's gum value, plus the bubble-gum extra income for gum items, times the item's
    /// gumAdditiveIncome percent (0 means unset), times the super-pollution gum bonus percent for
    /// super-pollution items.
    /// </summary>
    public double CalculateItemBBGumIncome(Item item)
    {
        double value = item.gumValue;
        int index = GetItemData(item.id);
        if (index == -1)
        {
            return value;
        }
        ItemData data = itemDatas[index];
        if (item.isBubbleGum)
        {
            value += data.bubbleGumExtraIncome;
        }
        if (data.gumAdditiveIncome != 0)
        {
            value *= data.gumAdditiveIncome / 100.0;
        }
        if (item.isSuperPollution)
        {
            value *= data.superPollutionGumBonus / 100.0;
        }
        return value;
    }

    /// <summary>
    /// The value times the sea item's additiveIncome percent (0 means unset).
    /// </summary>
    public double CalculateSeaItemIncome(int id, double value)
    {
        int index = GetSeaItemData(id);
        if (index == -1 || seaItemDatas[index].additiveIncome == 0)
        {
            return value;
        }
        return value * seaItemDatas[index].additiveIncome / 100.0;
    }

    /// <summary>
    /// The gum value times the sea item's gumAdditiveIncome percent (0 means unset).
    /// </summary>
    public double CalculateSeaItemGumIncome(int id, double value)
    {
        int index = GetSeaItemData(id);
        if (index == -1 || seaItemDatas[index].gumAdditiveIncome == 0)
        {
            return value;
        }
        return value * seaItemDatas[index].gumAdditiveIncome / 100.0;
    }

    public float GetSeaItemExtraSpecialProbability(int id)
    {
        int index = GetSeaItemData(id);
        return index == -1 ? 0f : seaItemDatas[index].extraSpecialProbability;
    }

    /// <summary>
    /// 1 until an upgrade sets a divider for the item.
    /// </summary>
    public float GetFireRateDivider(int itemId)
    {
        return _fireRateDividers.TryGetValue(itemId, out float divider) ? divider : 1f;
    }

    public void SetFireRateDivider(int itemId, float divider)
    {
        _fireRateDividers[itemId] = divider;
    }

    public bool IsItemAlwaysGolden(int itemId)
    {
        return _alwaysGoldenItems.Contains(itemId);
    }

    public void SetItemAlwaysGolden(int itemId, bool always)
    {
        if (always) _alwaysGoldenItems.Add(itemId);
        else _alwaysGoldenItems.Remove(itemId);
    }

    public float GetSeabirdReturnBagExtraWeight(int bagIndex)
    {
        return _seabirdReturnBagExtraWeights.TryGetValue(bagIndex, out float weight) ? weight : 0f;
    }

    public void SetSeabirdReturnBagExtraWeight(int bagIndex, float extraWeight)
    {
        _seabirdReturnBagExtraWeights[bagIndex] = extraWeight;
    }

    // ===== Bubble gum, settings =====

    /// <summary>
    /// Whether a full bin sends the bubble-gum car instead of the recycle car.
    /// </summary>
    public bool CheckBubblegumCar()
    {
        return canSpawnBubbleGumCar;
    }

    /// <summary>
    /// Once gum is unlocked, a new item turns to gum with its ItemData's additiveGum percent
    /// chance.
    /// </summary>
    public void TryApplyGumToItem(Item item)
    {
        if (!bubbleGumUnlocked || item == null)
        {
            return;
        }
        int index = GetItemData(item.id);
        if (index == -1)
        {
            return;
        }
        int chance = itemDatas[index].additiveGum;
        if (chance > 0 && UnityEngine.Random.Range(0f, 100f) < chance)
        {
            item.ToBubbleGum();
        }
    }

    public void SetHideGenerators(bool hide)
    {
        HideGenerators = hide;
        OnHideGeneratorsToggled?.Invoke();
    }

    // ===== Monsters =====

    /// <summary>
    /// Spawns the monsters the upgrade's level asks for beyond those already spawned for its id,
    /// each at a random point of the land area. A thief is sent after a landed item.
    /// </summary>
    public void SpawnMonster(GameObject prefab, UpgradeState data)
    {
        if (prefab == null || data == null)
        {
            return;
        }
        monstersCount.TryGetValue(data.id, out int spawned);
        for (int i = spawned; i < data.currentLevel; i++)
        {
            Vector3 position = new Vector3(UnityEngine.Random.Range(-18.5f, 11f), UnityEngine.Random.Range(-1.25f, 1.25f), 0f);
            // Counted at request time, as WorkerManager counts workers.
            monstersCount[data.id] = i + 1;
            GeneratorManager.EnqueueSpawn(() =>
            {
                if (this == null || prefab == null) return;
                GameObject monster = LeanPool.Spawn(prefab, position, Quaternion.identity);
                if (monster != null && monster.TryGetComponent(out Thief thief))
                {
                    Item target = FindLandedItem(position);
                    if (target != null) thief.Init(target);
                }
            });
        }
    }

    /// <summary>
    /// The nearest landed item that nobody has claimed, or null.
    /// </summary>
    private Item FindLandedItem(Vector3 position)
    {
        Item best = null;
        float bestDistance = float.MaxValue;
        foreach (GameObject go in workersItem)
        {
            if (go == null || !go.activeInHierarchy || !go.TryGetComponent(out Item item)) continue;
            if (!item._hasStopped || item.targetBin != null || item.binClaimed) continue;
            Grabbable grabbable = item.grabbable;
            if (grabbable.grabbedByWorker != null || grabbable.mouseClaimed || grabbable.beingStolen) continue;
            float distance = (go.transform.position - position).sqrMagnitude;
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = item;
            }
        }
        return best;
    }
}
