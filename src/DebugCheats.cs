/*
 * Runs an F1-toggled debug panel that measures real money and gum income over sliding time
 * windows, estimates an income range from the generators and bins in the scene, adds money or gum,
 * fills bins, and prints counts from GameManager collections and scene objects. Start finds
 * GameManager by tag and subscribes to its static GetMoney and GetGum events. The handlers turn
 * each reported total into a timed positive delta in a queue. Update trims the queues and, while
 * the panel shows, turns them into per-window rates. OnGUI draws those rates and reruns the
 * estimate and the diagnostic scans on every GUI call while shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class DebugCheats : MonoBehaviour
{
    GameManager _gameManager;
    SaveSystem _saveSystem;

    bool _showPanel = false;

    /// <summary>
    /// Window lengths in seconds. Index i here matches index i in both rate arrays. Update drops
    /// deltas older than MaxWindowSize, so any window longer than that would be undercounted.
    /// </summary>
    static readonly float[] WindowSizes = { 30f, 10f, 5f };

    const float MaxWindowSize = 30f;

    /// <summary>
    /// These start at 0, so the first event queues the whole current total as one delta. For
    /// example, a first reported money of 500 queues a delta of 500.
    /// </summary>
    double _lastMoney;
    double _lastGum;
    double[] _actualMoneyPerSec;
    double[] _actualGumPerSec;
    string _moneyInput = "0";
    string _gumInput = "0";
    Vector2 _scrollPos = Vector2.zero;

    /// <summary>
    /// Entries go in with a nondecreasing Time.time, so the head of the queue is always the oldest.
    /// Update's trimming depends on that order.
    /// </summary>
    Queue<(float time, double delta)> _moneyDeltas = new Queue<(float, double)>();
    Queue<(float time, double delta)> _gumDeltas = new Queue<(float, double)>();

    void Start()
    {
        _actualMoneyPerSec = new double[WindowSizes.Length];
        _actualGumPerSec = new double[WindowSizes.Length];

        // Both tagged objects must exist. A missing tag leaves a null, and GetComponent on it
        // throws here.
        _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        _saveSystem = GameObject.FindGameObjectWithTag("SaveSystem").GetComponent<SaveSystem>();
        GameManager.GetMoney += OnMoneyChanged;
        GameManager.GetGum += OnGumChanged;
    }

    /// <summary>
    /// After Start, a re-enable adds again the handlers that OnDisable removed.
    /// </summary>
    void OnEnable()
    {
        // On the first enable, OnEnable runs before Start while _gameManager is still null. This
        // guard leaves subscribing to Start, so the handlers are not added twice.
        if (_gameManager == null) return;
        GameManager.GetMoney += OnMoneyChanged;
        GameManager.GetGum += OnGumChanged;
    }

    void OnDisable()
    {
        GameManager.GetMoney -= OnMoneyChanged;
        GameManager.GetGum -= OnGumChanged;
    }

    void OnMoneyChanged(double newMoney)
    {
        // Only increases are queued, but _lastMoney still follows decreases. For example, 100 then
        // 40 queues nothing, and a later 55 queues 15.
        double delta = newMoney - _lastMoney;
        _lastMoney = newMoney;
        if (delta > 0)
            _moneyDeltas.Enqueue((Time.time, delta));
    }

    void OnGumChanged(double newGum)
    {
        double delta = newGum - _lastGum;
        _lastGum = newGum;
        if (delta > 0)
            _gumDeltas.Enqueue((Time.time, delta));
    }

    /// <summary>
    /// F1 shows and hides the panel. Deltas older than the longest window are dropped; while the
    /// panel shows, each window's rate is its positive deltas divided by its length.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F1))
            _showPanel = !_showPanel;

        float now = Time.time;
        // The comparison is strict, so an entry exactly 30 s old stays for one more frame.
        // Trimming also runs while the panel is hidden, which keeps the queues bounded.
        while (_moneyDeltas.Count > 0 && now - _moneyDeltas.Peek().time > MaxWindowSize)
            _moneyDeltas.Dequeue();
        while (_gumDeltas.Count > 0 && now - _gumDeltas.Peek().time > MaxWindowSize)
            _gumDeltas.Dequeue();
        if (!_showPanel) return;
        for (int i = 0; i < WindowSizes.Length; i++)
        {
            // Each sum is divided by the full window length, even if less time has passed since
            // the first delta. For example, deltas of 20 and 30 in the last 10 s give 50 / 10 = 5
            // per second.
            _actualMoneyPerSec[i] = SumSince(_moneyDeltas, now - WindowSizes[i]) / WindowSizes[i];
            _actualGumPerSec[i] = SumSince(_gumDeltas, now - WindowSizes[i]) / WindowSizes[i];
        }
    }

    /// <summary>
    /// Scans the whole queue rather than stopping early. An entry stamped exactly at since is
    /// included.
    /// </summary>
    static double SumSince(Queue<(float time, double delta)> deltas, float since)
    {
        double sum = 0;
        foreach (var entry in deltas)
            if (entry.time >= since) sum += entry.delta;
        return sum;
    }

    /// <summary>
    /// Estimates max and min income ($/s) and gum/s from current scene state and GameManager bonuses.
    /// 
    /// Formulas:
    /// - Per-generator item rate = (1 / spawnInterval) * fireRateDivider
    /// - Per-bin trash rate = maxTrashCount / (durationTrashEmptying / recycleCarSpeedDivider)
    /// - Max income = Σ (generatorRate × itemMoney) for all generators in scene
    /// - Min income = min(maxIncome, Σ (binRate × avgItemIncome)) for all bins in scene
    /// - Max gum/s = Σ generatorRate for all generators
    /// - Min gum/s = min(maxGum, Σ binRate) for all bins
    /// 
    /// Notes: Min income assumes full recycle throughput.
    /// </summary>
    void EstimateStats(out double minIncome, out double maxIncome, out double minGum, out double maxGum,
        out int binCount, out int generatorCount)
    {
        Generator[] generators = FindObjectsByType<Generator>(FindObjectsSortMode.None);
        generatorCount = generators.Length;
        double totalMaxIncome = 0;
        double totalMaxGumRate = 0;
        double totalItemIncome = 0;
        int itemCount = 0;

        // A generator whose prefab is missing, or has no Item, adds nothing to the rates or the
        // average. It is still counted in generatorCount.
        foreach (Generator gen in generators)
        {
            if (gen.itemPrefab == null) continue;
            Item item = gen.itemPrefab.GetComponent<Item>();
            if (item == null) continue;

            int id = item.id;
            float fireRateDiv = _gameManager.GetFireRateDivider(id);
            // For example, spawnInterval 2 with a divider of 1.5 gives 0.75 items/s. An income of
            // 10 per item then adds 7.5 $/s. A spawnInterval of 0 gives an infinite float rate
            // here, not an exception.
            float itemsPerSec = (1f / gen.spawnInterval) * fireRateDiv;
            double income = _gameManager.CalculateItemIncome(id, item.moneyValue);

            totalMaxIncome += itemsPerSec * income;
            totalMaxGumRate += itemsPerSec;
            totalItemIncome += income;
            itemCount++;
        }

        // The average weights each generator equally, whatever its rate. With no usable generators
        // it is 0, so every bin then adds 0 income.
        double avgItemIncome = itemCount > 0 ? totalItemIncome / itemCount : 0;
        Bin[] bins = FindObjectsByType<Bin>(FindObjectsSortMode.None);
        binCount = bins.Length;
        double totalMinIncome = 0;
        double totalMinGumRate = 0;

        foreach (Bin bin in bins)
        {
            // For example, durationTrashEmptying 10 with divider 2 gives 5 s. A maxTrashCount of
            // 20 then gives 4 trash/s.
            float effectiveEmptyTime = bin.durationTrashEmptying / _gameManager.recycleCarSpeedDivider;
            double binTrashPerSec = bin.maxTrashCount / effectiveEmptyTime;
            totalMinIncome += binTrashPerSec * avgItemIncome;
            totalMinGumRate += binTrashPerSec;
        }

        maxIncome = totalMaxIncome;
        // Capping at the max means bins that can take more than the generators produce never
        // report a minimum above the maximum. With no bins, the minimum is 0.
        minIncome = Math.Min(totalMaxIncome, totalMinIncome);
        maxGum = totalMaxGumRate;
        minGum = Math.Min(totalMaxGumRate, totalMinGumRate);
    }

    void OnGUI()
    {
        if (!_showPanel) return;

        // Every call scans the scene with FindObjectsByType, through the estimate and the
        // diagnostics, so the cost grows with scene size while the panel is open.
        _scrollPos = GUILayout.BeginScrollView(_scrollPos);
        GUILayout.Label("Income");
        for (int i = 0; i < WindowSizes.Length; i++)
            GUILayout.Label("last " + WindowSizes[i] + "s: $" + NumberUtils.Format(_actualMoneyPerSec[i]) + "/s, gum " + _actualGumPerSec[i].ToString("F2") + "/s");

        EstimateStats(out double minIncome, out double maxIncome, out double minGum, out double maxGum,
            out int binCount, out int generatorCount);
        GUILayout.Label("estimate: $" + NumberUtils.Format(minIncome) + " - $" + NumberUtils.Format(maxIncome) + "/s, gum " + minGum.ToString("F2") + " - " + maxGum.ToString("F2") + "/s (" + generatorCount + " generators, " + binCount + " bins)");

        _moneyInput = GUILayout.TextField(_moneyInput);
        // The button is checked first, so it is drawn on every call, which GUILayout needs to keep
        // the same controls between layout and repaint. Input that does not parse does nothing.
        // Input such as "-5" parses and is passed on unchanged.
        if (GUILayout.Button("Add money") && double.TryParse(_moneyInput, out double money))
            _gameManager.AddMoney(money);
        _gumInput = GUILayout.TextField(_gumInput);
        if (GUILayout.Button("Add gum") && double.TryParse(_gumInput, out double gum))
            _gameManager.AddGum(gum);
        if (GUILayout.Button("Fill bins"))
            FillAllBins();

        DrawRuntimeDiagnostics();
        DrawSelectedItemInspector();
        GUILayout.EndScrollView();
    }

    void FillAllBins()
    {
        // Uses GameManager's own bin list, not a scene scan, and skips entries that are null or
        // destroyed.
        List<Bin> bins = _gameManager.binComponents;
        if (bins == null) return;
        foreach (Bin bin in bins)
        {
            if (bin == null) continue;
            // trashCount is set directly, then CheckTrashFilled runs the bin's own check for the
            // filled state.
            bin.trashCount = bin.maxTrashCount;
            bin.CheckTrashFilled();
        }
    }

    void DrawRuntimeDiagnostics()
    {
        int totalCellRefs = 0;
        int nullRefs = 0;
        int emptyCells = 0;
        int maxCellRefs = 0;
        HashSet<GameObject> uniqueCellRefs = new HashSet<GameObject>();

        // One object may sit in several cells. totalCellRefs counts every entry, while
        // uniqueCellRefs counts distinct objects: one object in two cells gives 2 refs and 1
        // unique.
        foreach (HashSet<GameObject> cell in _gameManager.workersItemInGrid.Values)
        {
            if (cell.Count == 0) emptyCells++;
            if (cell.Count > maxCellRefs) maxCellRefs = cell.Count;

            foreach (GameObject go in cell)
            {
                totalCellRefs++;
                // Destroyed Unity objects compare equal to null here, so these are stale entries
                // left in a cell.
                if (go == null)
                    nullRefs++;
                else
                    uniqueCellRefs.Add(go);
            }
        }

        // An entry counts as null if destroyed, or as inactive if it exists but is not active in
        // the hierarchy. The two counts never overlap.
        CountSetRefs(_gameManager.allItems, out int allItemsNull, out int allItemsInactive);
        CountSetRefs(_gameManager.workersItem, out int workersItemNull, out int workersItemInactive);
        CountSetRefs(_gameManager.MouseInFlightItems, out int mouseNull, out int mouseInactive);

        int binFlightItems = 0;
        int binTrash = 0;
        int binMaxTrash = 0;
        int fullBins = 0;
        int recyclingBins = 0;
        foreach (Bin bin in FindObjectsByType<Bin>(FindObjectsSortMode.None))
        {
            binFlightItems += bin.ItemsInFlightCount;
            binTrash += bin.trashCount;
            binMaxTrash += bin.maxTrashCount;
            if (bin.trashCount >= bin.maxTrashCount)
                fullBins++;
            if (bin._SpawnedRecycle)
                recyclingBins++;
        }

        CountSceneItems(out int sceneItems, out int activeSceneItems, out int inactiveSceneItems);

        Worker[] workers = FindObjectsByType<Worker>(FindObjectsSortMode.None);
        Generator[] generators = FindObjectsByType<Generator>(FindObjectsSortMode.None);
        SeaItem[] trashBags = FindObjectsByType<SeaItem>(FindObjectsSortMode.None);

        int monsterLevels = 0;
        foreach (int level in _gameManager.monstersCount.Values)
            monsterLevels += level;

        GUILayout.Label("Runtime");
        GUILayout.Label("items scene active/inactive/all: " + activeSceneItems + "/" + inactiveSceneItems + "/" + sceneItems);
        GUILayout.Label("allItems: " + FormatSetCount(_gameManager.allItems.Count, allItemsNull, allItemsInactive));
        GUILayout.Label("workersItem: " + FormatSetCount(_gameManager.workersItem.Count, workersItemNull, workersItemInactive));
        GUILayout.Label("mouseFlight: " + FormatSetCount(_gameManager.MouseInFlightItems.Count, mouseNull, mouseInactive));
        GUILayout.Label("grid refs: " + totalCellRefs + " unique " + uniqueCellRefs.Count + " null " + nullRefs + " cells " + _gameManager.workersItemInGrid.Count + " empty " + emptyCells + " maxCell " + maxCellRefs);
        GUILayout.Label("bins: flight " + binFlightItems + " trash " + binTrash + "/" + binMaxTrash + " full " + fullBins + " recycling " + recyclingBins);
        GUILayout.Label("scene objs: workers " + workers.Length + " generators " + generators.Length + " trashBags " + trashBags.Length);
        GUILayout.Label("GM lists: seaItems " + _gameManager.allSeaItems.Count + " superPollution " + _gameManager.AllSuperPollution.Count + " monsterLevels " + monsterLevels);
        GUILayout.Label("DOTween active: " + DOTween.TotalActiveTweens());

        ItemManager im = ItemManager.Instance;
        // With no ItemManager, the remaining ItemManager and spawn-queue lines are skipped. OnGUI
        // still goes on to the selected-item section.
        if (im == null) return;
        GUILayout.Label("ItemMgr tick: arc " + im.TickingArcCount + " hover " + im.TickingHoverCount + " bin " + im.TickingBinFlightCount + " lifetime " + im.TickingLifetimeCount);
        GUILayout.Label("Item spawn queue: " + GeneratorManager.PendingItemSpawnCount);
        GUILayout.Label("ItemMgr pending: " + im.PendingCount + "/" + im.PendingCapacity + " swap " + im.PendingSwapCount + "/" + im.PendingSwapCapacity);
        GUILayout.Label("snap caps: arc " + im.ArcSnapshotCapacity + " hover " + im.HoverSnapshotCapacity + " bin " + im.BinFlightSnapshotCapacity + " lifetime " + im.LifetimeSnapshotCapacity);
    }

    void CountSetRefs(HashSet<GameObject> set, out int nullRefs, out int inactiveRefs)
    {
        nullRefs = 0;
        inactiveRefs = 0;
        foreach (GameObject go in set)
        {
            if (go == null)
                nullRefs++;
            else if (!go.activeInHierarchy)
                inactiveRefs++;
        }
    }

    string FormatSetCount(int count, int nullRefs, int inactiveRefs)
    {
        return count + " null " + nullRefs + " inactive " + inactiveRefs;
    }

    void CountSceneItems(out int sceneItems, out int activeSceneItems, out int inactiveSceneItems)
    {
        sceneItems = 0;
        activeSceneItems = 0;
        inactiveSceneItems = 0;

        // FindObjectsOfTypeAll also returns inactive objects and loaded assets. The scene check
        // below keeps only objects in a scene.
        Item[] items = Resources.FindObjectsOfTypeAll<Item>();
        foreach (Item item in items)
        {
            if (item == null) continue;
            if (!item.gameObject.scene.IsValid()) continue; // skip prefab assets

            sceneItems++;
            if (item.gameObject.activeInHierarchy)
                activeSceneItems++;
            else
                inactiveSceneItems++;
        }
    }

    void DrawSelectedItemInspector()
    {
        GUILayout.Label("Selected Item");
        GUILayout.Label("(Editor selection unavailable in player)");
    }

    string Membership(bool contained)
    {
        return contained ? "YES" : "no";
    }

    string GameObjectName(GameObject obj)
    {
        return obj == null ? "null" : obj.name;
    }

    /// <summary>
    /// Shows which cells of workersItemInGrid hold the selected object. The recorded cell may
    /// differ from the cell its current position maps to, which is reported as a stale entry.
    /// </summary>
    void DrawGridMembership(GameObject selected)
    {
        // Every cell that holds the object is listed, because one object can be recorded in more
        // than one cell.
        List<Vector2Int> filedCells = new List<Vector2Int>();
        foreach (var kvp in _gameManager.workersItemInGrid)
        {
            if (kvp.Value.Contains(selected))
                filedCells.Add(kvp.Key);
        }

        if (filedCells.Count == 0)
        {
            GUILayout.Label("workersItemInGrid: no");
            return;
        }

        string filed = "";
        foreach (Vector2Int cell in filedCells) filed += cell + " ";
        // The warning appears only when none of the recorded cells equals the cell for the current
        // position.
        Vector2Int actualCell = _gameManager.GetGridCell(selected.transform.position);
        GUILayout.Label("workersItemInGrid: YES, filed in " + filed);
        GUILayout.Label("position maps to cell: " + actualCell);
        if (!filedCells.Contains(actualCell))
            GUILayout.Label("WARNING: filed cell != position cell (stale grid entry)");
    }
}
