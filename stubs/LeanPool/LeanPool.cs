// Stand-in for Lean Pool (Lean.Pool): Spawn reuses an inactive instance of the prefab, or instantiates one
// when none is free; Despawn, at once or after a delay, deactivates the instance and keeps it for the next
// Spawn of that prefab.
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Pool
{
    /// <summary>
    /// Pools of instances, one per prefab.
    /// </summary>
    public static class LeanPool
    {
        static readonly Dictionary<GameObject, Stack<GameObject>> _free = new Dictionary<GameObject, Stack<GameObject>>();
        static readonly Dictionary<GameObject, GameObject> _prefabOf = new Dictionary<GameObject, GameObject>();
        static readonly List<(GameObject clone, float at)> _delayed = new List<(GameObject, float)>();

        static LeanPool()
        {
            EngineLoop.AddHook(HookPhase.Tweens, DespawnDue);
            EngineLoop.OnReset += () => { _free.Clear(); _prefabOf.Clear(); _delayed.Clear(); };
        }

        /// <summary>
        /// A free instance of the prefab (or a new one), placed, parented and activated.
        /// </summary>
        public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            if (prefab == null)
            {
                Debug.LogError("LeanPool: attempted to spawn a null prefab.");
                return null;
            }
            if (_free.TryGetValue(prefab, out Stack<GameObject> free))
                while (free.Count > 0)
                {
                    GameObject clone = free.Pop();
                    if (clone == null) continue;
                    clone.transform.SetParent(parent, true);
                    clone.transform.SetPositionAndRotation(position, rotation);
                    clone.SetActive(true);
                    return clone;
                }
            GameObject made = Object.Instantiate(prefab, position, rotation, parent);
            _prefabOf[made] = prefab;
            return made;
        }

        /// <summary>
        /// Deactivates a spawned instance and keeps it for reuse, now or after the delay; an object that was not
        /// spawned here is destroyed instead.
        /// </summary>
        public static void Despawn(GameObject clone, float delay = 0f)
        {
            if (clone == null) return;
            if (delay > 0f)
            {
                _delayed.Add((clone, Time.time + delay));
                return;
            }
            _delayed.RemoveAll(d => ReferenceEquals(d.clone, clone));
            if (!_prefabOf.TryGetValue(clone, out GameObject prefab))
            {
                Debug.LogWarning("LeanPool: " + clone.name + " was not spawned from a pool, so it is destroyed.");
                Object.Destroy(clone);
                return;
            }
            if (!_free.TryGetValue(prefab, out Stack<GameObject> free)) _free[prefab] = free = new Stack<GameObject>();
            if (free.Contains(clone)) return;
            clone.SetActive(false);
            free.Push(clone);
        }

        static void DespawnDue()
        {
            foreach (var (clone, at) in _delayed.ToArray())
                if (Time.time >= at) Despawn(clone);
        }
    }
}
