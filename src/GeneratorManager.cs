/*
 * Keeps per-upgrade counts and object lists of generators, drives each active generator's spawn
 * tick every frame and movement tick every physics step, and spreads costly spawning over several
 * frames. Two static queues hold deferred work: generator-creation actions from SpawnGenerator,
 * and single item spawns requested for a generator. Update drains the creation queue, ticks every
 * active generator, then drains the item queue, each drain under a time budget with a minimum and
 * maximum count. The active list is filled from scene generators at Start and by queued creations,
 * and destroyed entries are pruned while ticking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Lean.Pool;
using Unity.Mathematics;
using Unity.Profiling;
using UnityEngine;
using Random = UnityEngine.Random;

public class GeneratorManager : MonoBehaviour
{
    /// <summary>
    /// Incremented when a spawn is requested, not when it runs, so it also counts generators whose
    /// creation action is still queued.
    /// </summary>
    public Dictionary<int, int> generatorsCount = new Dictionary<int, int>();
    public Dictionary<int, List<GameObject>> generatorObjects = new Dictionary<int, List<GameObject>>();
    
    private bool _ready;

    /// <summary>
    /// Static, so queued actions outlive any one manager; ResetStatics clears both queues.
    /// </summary>
    private static readonly Queue<Action> _spawnQueue = new Queue<Action>();
    private const float SpawnFrameBudgetMilliseconds = 3f;
    private const int MinimumSpawnsPerFrame = 2;
    private const int MaximumSpawnsPerFrame = 12;
    private static readonly Stopwatch _spawnStopwatch = new Stopwatch();

    private static readonly Queue<Generator> _itemSpawnQueue = new Queue<Generator>();
    private const float ItemSpawnFrameBudgetMilliseconds = 2f;
    private const int MinimumItemSpawnsPerFrame = 1;
    private const int MaximumItemSpawnsPerFrame = 64;
    private static readonly Stopwatch _itemSpawnStopwatch = new Stopwatch();

    private readonly List<Generator> _activeGenerators = new List<Generator>();
    private static readonly ProfilerMarker _tickSpawnMarker = new ProfilerMarker("GarbageGrowth.GeneratorManager.TickSpawn");
    private static readonly ProfilerMarker _tickMovementMarker = new ProfilerMarker("GarbageGrowth.GeneratorManager.TickMovement");

    public static GeneratorManager Instance { get; private set; }
    public static bool IsRestoring => _spawnQueue.Count > 0;
    public static int PendingItemSpawnCount => _itemSpawnQueue.Count;

    /// <summary>
    /// Runs as play mode starts, so statics left over from a previous session (possible when domain
    /// reload is skipped) do not carry over.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics()
    {
        Instance = null;
        _spawnQueue.Clear();
        _itemSpawnQueue.Clear();
    }

    /// <summary>
    /// The most recently awakened manager becomes the instance; OnDestroy clears it only if it
    /// still points here.
    /// </summary>
    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public static void EnqueueSpawn(Action action)
    {
        if (action != null) _spawnQueue.Enqueue(action);
    }

    public static void EnqueueItemSpawn(Generator generator)
    {
        if (generator != null) _itemSpawnQueue.Enqueue(generator);
    }

    private void Start()
    {
        RegisterSceneGenerators();
        StartCoroutine(WaitForReady());
    }

    private void RegisterSceneGenerators()
    {
        var existing = FindObjectsByType<Generator>(FindObjectsSortMode.None);
        foreach (var generator in existing)
        {
            if (generator != null && !_activeGenerators.Contains(generator))
                _activeGenerators.Add(generator);
        }
    }

    private void Update()
    {
        DrainSpawnQueue();

        using (_tickSpawnMarker.Auto())
        {
            float dt = Time.deltaTime;
            // Iterates backwards so RemoveAt does not skip the next entry; the null check also
            // catches destroyed Unity objects.
            for (int i = _activeGenerators.Count - 1; i >= 0; i--)
            {
                var generator = _activeGenerators[i];
                if (generator == null)
                {
                    _activeGenerators.RemoveAt(i);
                    continue;
                }
                generator.TickSpawn(dt);
            }

            DrainItemSpawnQueue();
        }
    }

    private void DrainItemSpawnQueue()
    {
        if (_itemSpawnQueue.Count == 0) return;

        _itemSpawnStopwatch.Restart();
        int spawned = 0;
        // With a 2 ms budget, at least one item is dequeued per frame and at most 64; entries
        // whose generator is destroyed or disabled are dropped and still count toward the total.
        while (_itemSpawnQueue.Count > 0 && spawned < MaximumItemSpawnsPerFrame)
        {
            var generator = _itemSpawnQueue.Dequeue();
            if (generator != null && generator.isActiveAndEnabled)
                generator.SpawnOneItemQueued();
            spawned++;
            if (spawned >= MinimumItemSpawnsPerFrame &&
                _itemSpawnStopwatch.Elapsed.TotalMilliseconds >= ItemSpawnFrameBudgetMilliseconds)
                break;
        }
    }

    private void DrainSpawnQueue()
    {
        if (_spawnQueue.Count == 0) return;

        _spawnStopwatch.Restart();
        int spawnedThisFrame = 0;
        while (_spawnQueue.Count > 0 && spawnedThisFrame < MaximumSpawnsPerFrame)
        {
            // If each action takes 2 ms, two run (the minimum) before the 3 ms check breaks the
            // loop; the rest wait for later frames.
            _spawnQueue.Dequeue()();
            spawnedThisFrame++;

            if (spawnedThisFrame >= MinimumSpawnsPerFrame &&
                _spawnStopwatch.Elapsed.TotalMilliseconds >= SpawnFrameBudgetMilliseconds)
                break;
        }
    }

    private void FixedUpdate()
    {
        using (_tickMovementMarker.Auto())
        {
            for (int i = _activeGenerators.Count - 1; i >= 0; i--)
            {
                var generator = _activeGenerators[i];
                if (generator == null)
                {
                    _activeGenerators.RemoveAt(i);
                    continue;
                }
                generator.TickMovement();
            }
        }
    }

    IEnumerator WaitForReady()
    {
        // Generators requested during the first second after Start skip the arrival bounce.
        yield return new WaitForSeconds(1f);
        _ready = true;
    }

    public void SpawnGenerator(GameObject prefab, UpgradeState data, float posY)
    {
        Random.Range(-2.25f, 1f);
        

        // With integer arguments this returns 0 to 24 inclusive, so the offset is a whole number.
        float offsetX = Random.Range(0, 25);
        Vector3 spawnPosition = transform.position + new Vector3(offsetX, posY, 0);

        // Captured now, so the bounce depends on readiness at request time, not when the queued
        // action runs.
        bool playArrivalEffect = _ready;

        if (generatorsCount.TryGetValue(data.id, out var count))
            generatorsCount[data.id] = 1 + count;
        else
            generatorsCount[data.id] = 1;

        if (!generatorObjects.ContainsKey(data.id))
            generatorObjects[data.id] = new List<GameObject>();

        EnqueueSpawn(() =>
        {
            // Unity reports a destroyed manager as null, so a pending action does nothing after
            // teardown.
            if (this == null || prefab == null) return;

            var go = LeanPool.Spawn(prefab, spawnPosition, quaternion.identity);
            // If DespawnAll removed this id before the action ran, the new object is destroyed
            // instead of tracked.
            if (!generatorObjects.TryGetValue(data.id, out var listGO))
            {
                Destroy(go);
                return;
            }
            listGO.Add(go);
            var generator = go.GetComponent<Generator>();
            _activeGenerators.Add(generator);

            if (playArrivalEffect) generator.BounceY(0.5f);
        });
    }

    /// <summary>
    /// Removes the generators from ticking before destroying them; creation actions still queued
    /// for this id then destroy their own objects when they run.
    /// </summary>
    public void DespawnAll(int upgradeId)
    {
        if (!generatorObjects.ContainsKey(upgradeId)) return;

        foreach (var go in generatorObjects[upgradeId])
        {
            if (go == null) continue;
            if (go.TryGetComponent<Generator>(out var generator))
                _activeGenerators.Remove(generator);
            Destroy(go);
        }

        generatorObjects.Remove(upgradeId);
        generatorsCount.Remove(upgradeId);
    }
}
