/*
 * Spawns random prefabs from objs just past the left edge of the camera at jittered intervals and
 * starts each SeaItem's background drift. StartSpawning runs one loop at a time. StopAndClear
 * stops the loop and despawns tracked clones that are still active and still drifting.
 */
using System.Collections;
using System.Collections.Generic;
using Lean.Pool;
using UnityEngine;

public class BackgroundDrifter : MonoBehaviour
{
    [SerializeField] private List<GameObject> objs = new List<GameObject>();
    [SerializeField] private float driftSpeed = 1f;
    [SerializeField] private float spawnInterval = 0.25f;
    [SerializeField] private float intervalJitter = 0.25f;
    [SerializeField] private float rangeY = 5f;
    [SerializeField] private Vector2 extraLeftOffsetRange = new Vector2(0f, 3f);

    /// <summary>
    /// A non-null handle means the loop is running, and StartSpawning returns early.
    /// </summary>
    private Coroutine _spawnLoop;
    private readonly List<GameObject> _spawned = new List<GameObject>();

    public void StartSpawning()
    {
        if (_spawnLoop != null) return;
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogWarning($"BackgroundDrifter.StartSpawning called while its GameObject is inactive; nothing will spawn.", this);
            return;
        }
        _spawnLoop = StartCoroutine(SpawnLoop());
    }

    private void OnDisable()
    {
        // Deactivating the object ends the spawn loop (disabling only this script does not), so
        // the handle is dropped and StartSpawning can start the loop again.
        if (!gameObject.activeInHierarchy) _spawnLoop = null;
    }

    private IEnumerator SpawnLoop()
    {
        while (true)
        {
            SpawnOne();
            // For example, an interval of 0.25 with jitter 0.25 gives delays from 0 to 0.5. The
            // clamp below covers jitter that is larger than the interval.
            var delay = spawnInterval + Random.Range(-intervalJitter, intervalJitter);
            if (delay < 0f) delay = 0f;
            yield return new WaitForSeconds(delay);
        }
    }

    private void SpawnOne()
    {
        if (objs.Count == 0) return;
        // The integer Random.Range excludes its max, so any index in the list can be picked.
        var prefab = objs[Random.Range(0, objs.Count)];
        if (prefab == null) return;

        var spawn = GetSpawnPosition();
        var clone = LeanPool.Spawn(prefab, spawn, Quaternion.identity);

        var item = clone.GetComponent<SeaItem>();
        if (item != null) item.StartBackgroundDrift(driftSpeed);

        _spawned.Add(clone);
    }

    public void StopAndClear()
    {
        if (_spawnLoop != null)
        {
            StopCoroutine(_spawnLoop);
            _spawnLoop = null;
        }
        foreach (var drifter in _spawned)
        {
            if (drifter == null) continue;
            // Clones that are inactive or no longer drifting in the background are left alone.
            if (!drifter.activeInHierarchy) continue;
            var item = drifter.GetComponent<SeaItem>();
            if (item == null) continue;
            if (!item.IsBackgroundDrift) continue;
            LeanPool.Despawn(drifter, 0f);
        }
        _spawned.Clear();
    }

    private Vector3 GetSpawnPosition()
    {
        var yOffset = Random.Range(-rangeY, rangeY);
        var y = transform.position.y + yOffset;

        var leftEdge = LeftScreenEdgeX();
        var extraLeft = Random.Range(extraLeftOffsetRange.x, extraLeftOffsetRange.y);
        // Pushes the spawn further left by a random 0 to 3 units by default, so objects enter from
        // off screen at staggered distances.
        var x = leftEdge - extraLeft;

        return new Vector3(x, y, transform.position.z);
    }

    private float LeftScreenEdgeX()
    {
        var cam = GetRenderCamera();
        if (cam == null) return transform.position.x;

        // Treats the camera as orthographic. For example, size 5, aspect 16/9 and camera x 0 give
        // a half width of about 8.89 and an edge of about -9.89, with the extra 1 unit of margin.
        var halfWidth = cam.orthographicSize * cam.aspect;
        return cam.transform.position.x - halfWidth - 1f;
    }

    private Camera GetRenderCamera()
    {
        // Falls back to the first active, enabled camera. With none, LeftScreenEdgeX uses the
        // drifter's own x.
        if (Camera.main != null) return Camera.main;
        var cams = FindObjectsByType<Camera>(FindObjectsSortMode.None);
        foreach (var c in cams)
        {
            if (c != null && c.isActiveAndEnabled) return c;
        }
        return null;
    }
}
