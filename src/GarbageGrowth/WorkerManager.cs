/*
 * Keeps a list of registered workers, ticks each one every frame, and spreads target searching
 * across frames so that only a bounded number of workers search per frame. Entries left null by
 * destroyed workers are pruned during the tick and aura passes. Spawning counts workers per
 * upgrade id right away, but the actual instantiation is deferred to GeneratorManager's queue. A
 * teamwork flag set by UnlockWorkerTeamwork is applied to existing workers and also to any spawned
 * afterwards.
 */
using System.Collections.Generic;
using Unity.Profiling;
using UnityEngine;

namespace GarbageGrowth
{
    public class WorkerManager : MonoBehaviour
    {
        /// <summary>
        /// Awake assigns this without checking for an existing instance, so the most recently
        /// awakened manager wins. OnDestroy clears it only while it still points at this one.
        /// </summary>
        public static WorkerManager Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Spawn requests per upgrade id. This is incremented when a spawn is queued rather than
        /// when the object is created, and nothing here decrements it.
        /// </summary>
        public Dictionary<int, int> workersCount = new Dictionary<int, int>();

        private readonly List<Worker> _workers = new List<Worker>();

        private static readonly ProfilerMarker _tickWorkersMarker = new ProfilerMarker("GarbageGrowth.WorkerManager.TickWorkers");
        private static readonly ProfilerMarker _tickTargetingMarker = new ProfilerMarker("GarbageGrowth.WorkerManager.TickTargeting");

        private bool _workersTeamworkUnlocked;
        private const int MinTargetingScansPerFrame = 4;
        private const int TargetingScanDivisor = 4;
        private int _targetingCursor;

        /// <summary>
        /// Ignores null and duplicates, so each worker is ticked at most once per frame.
        /// </summary>
        public void RegisterWorker(Worker worker)
        {
            if (worker == null)
            {
                return;
            }

            if (_workers.Contains(worker))
            {
                return;
            }

            _workers.Add(worker);
        }

        public void UnregisterWorker(Worker worker)
        {
            _workers.Remove(worker);
        }

        /// <summary>
        /// Affects only workers with a matching id within radius of origin. Comparing squared
        /// distances avoids a square root per worker. The money multiplier is always applied, but
        /// the speed boost only when it is positive.
        /// </summary>
        public void ApplyAuraEffectInRadius(Vector3 origin, float radius, int workerId, float moneyMultiplier, float speedBoost, float duration)
        {
            float r2 = radius * radius;
            for (int i = _workers.Count - 1; i >= 0; i--)
            {
                Worker w = _workers[i];
                if (w == null)
                {
                    _workers.RemoveAt(i);
                    continue;
                }

                if (w.id != workerId)
                {
                    continue;
                }

                if ((origin - w.transform.position).sqrMagnitude > r2)
                {
                    continue;
                }

                w.ApplyTemporaryMoneyMult(moneyMultiplier, duration);
                if (speedBoost > 0f)
                {
                    w.ApplyTemporarySpeedBoost(speedBoost, duration);
                }
            }
        }

        private void Start()
        {

        }

        private void Update()
        {
            if (_workers.Count == 0)
            {
                return;
            }

            float deltaTime = Time.deltaTime;
            using (_tickWorkersMarker.Auto())
            {
                // Iterates backwards so that RemoveAt on a destroyed worker does not shift entries
                // not yet visited.
                for (int i = _workers.Count - 1; i >= 0; i--)
                {
                    Worker w = _workers[i];
                    if (w == null)
                    {
                        _workers.RemoveAt(i);
                        continue;
                    }

                    w.Tick(deltaTime);
                }
            }

            using (_tickTargetingMarker.Auto())
            {
                TickTargetingStaggered();
            }
        }

        private void TickTargetingStaggered()
        {
            int n = _workers.Count;
            // For example, 40 workers give max(4, 10) = 10 targetings per frame, while 6 workers
            // give 4.
            int budget = Mathf.Max(MinTargetingScansPerFrame, n / TargetingScanDivisor);
            int targeted = 0;
            int scanned = 0;
            // Stops after a full lap of n entries or once the budget is spent. Workers that need
            // no targeting count toward scanned but not toward the budget.
            while (scanned < n && targeted < budget)
            {
                // The cursor persists across frames so each frame resumes where the last stopped.
                // Wrapping here also covers a list that shrank since then.
                if (_targetingCursor >= n)
                {
                    _targetingCursor = 0;
                }

                Worker w = _workers[_targetingCursor];
                _targetingCursor++;
                scanned++;
                if (w == null || !w.NeedsTargeting)
                {
                    continue;
                }

                w.TickTargeting();
                targeted++;
            }
        }

        public void SpawnWorker(GameObject prefab, UpgradeState data, WorkerRace workerRace = WorkerRace.Normal)
        {
            float x;
            float y;
            // Sea workers get their own spawn rectangle. All others spawn in a thin horizontal
            // band.
            if (workerRace == WorkerRace.Sea)
            {
                y = Random.Range(0f, 11f);
                x = Random.Range(24f, 49f);
            }
            else
            {
                y = Random.Range(-1.25f, 1.25f);
                x = Random.Range(-18.5f, 11f);
            }

            Vector3 spawnPosition = new Vector3(x, y, 0f);
            if (workersCount.TryGetValue(data.id, out int count))
            {
                workersCount[data.id] = count + 1;
            }
            else
            {
                workersCount.Add(data.id, 1);
            }

            // The queued action may run after this manager or the prefab is destroyed, hence the
            // Unity null checks. The teamwork flag is read when the action runs, so an unlock
            // between queueing and instantiation still applies.
            GeneratorManager.EnqueueSpawn(() =>
            {
                if (this == null || prefab == null)
                {
                    return;
                }

                GameObject newWorker = Instantiate(prefab, spawnPosition, Quaternion.identity);
                if (_workersTeamworkUnlocked && newWorker.TryGetComponent(out Worker w))
                {
                    w.SetTeamwork(true);
                }
            });
        }

        public void UnlockWorkerTeamwork()
        {
            _workersTeamworkUnlocked = true;
            // Looks up the GameManager by tag on each call and enables teamwork on every live
            // worker in its AllWorkersObj, skipping destroyed entries.
            GameManager gm = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
            foreach (var workerObj in gm.AllWorkersObj)
            {
                if (workerObj == null)
                {
                    continue;
                }

                if (workerObj.TryGetComponent(out Worker w))
                {
                    w.SetTeamwork(true);
                }
            }
        }
    }
}
