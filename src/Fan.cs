/*
 * Fan components arrange themselves in a shared grid of columns, push nearby sea items to the
 * right, and spawn pooled wind visuals. Each enabled fan joins a static list, and every enable or
 * disable re-lays out all listed fans, assigning ids and positions inside shared bounds. Each
 * Update a fan spawns its own winds, but only the fan at list index 0 runs the shared boost pass
 * for all fans. Winds come from LeanPool as children of the fan, are moved and faded by a
 * coroutine, and are despawned when their lifetime ends or all at once on disable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lean.Pool;

public class Fan : MonoBehaviour
{
    [SerializeField] private float _detectionDistance = 8f;
    [SerializeField] private float _lineHalfThickness = 0.75f;
    [SerializeField] private float _boostSpeed = 3f;
    [SerializeField] private float _weightMultiplier = 1f;

    /// <summary>
    /// Tracks spawned winds so OnDisable can despawn any whose AnimateWind coroutine was stopped
    /// before it could despawn them itself.
    /// </summary>
    private readonly List<GameObject> _liveWinds = new List<GameObject>();
    [SerializeField] private GameObject _windsPrefab;

    // Wind visual cadence.
    private const float _windSpawnInterval = 0.5f;
    private const float _windIntervalJitter = 0.15f;
    private const float _windLifetime = 0.75f;
    private const float _windLifetimeJitter = 0.15f;
    private const float _windFadeDuration = 0.15f;
    private const float _windFadeJitter = 0.15f;
    private const float _windMaxAlpha = 1f;

    private float _nextWindSpawnTime;

    /// <summary>
    /// Stays -1 until RelayoutColumn runs; afterwards it equals the fan's index in the static list,
    /// so ids shift when an earlier fan is removed.
    /// </summary>
    private int _fanId = -1;
    public int FanId => _fanId;

    private const float _columnSpacing = 2.5f;
    private const float _columnGap = 2f;

    private static readonly List<Fan> _fans = new List<Fan>();
    /// <summary>
    /// Shared by all fans and overwritten in every OnEnable, so the inspector bounds of the most
    /// recently enabled fan decide the layout.
    /// </summary>
    private static Vector2 _boundsX = new Vector2(-12f, -8f);
    private static Vector2 _boundsY = new Vector2(-5f, 5f);

    [SerializeField] private Vector2 _boundsXInspector = new Vector2(-12f, -8f);
    [SerializeField] private Vector2 _boundsYInspector = new Vector2(-5f, 5f);

    private SeaManager seaManager;
    private GameManager gameManager;

    private SpriteRenderer _spriteRenderer;
    private int _boostedCount;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics()
    {
        // Runs at subsystem registration so fans left over from a previous play session do not
        // stay in the static list.
        _fans.Clear();
    }

    void Awake()
    {
        GameObject seaGO = GameObject.FindGameObjectWithTag("SeaManager");
        if (seaGO != null) seaManager = seaGO.GetComponent<SeaManager>();

        GameObject gmGO = GameObject.FindGameObjectWithTag("GameManager");
        if (gmGO != null) gameManager = gmGO.GetComponent<GameManager>();

        _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
    }

    void OnEnable()
    {
        _boundsX = _boundsXInspector;
        _boundsY = _boundsYInspector;

        // The Contains check keeps a fan from being listed twice.
        if (!_fans.Contains(this)) _fans.Add(this);
        RelayoutColumn();

        if (gameManager != null && _spriteRenderer != null)
            gameManager.RegisterYSort(transform, _spriteRenderer, 0);

        // Allow the first wind to appear immediately when a fan joins/re-enters play.
        _nextWindSpawnTime = Time.time;
    }

    void OnDisable()
    {
        if (gameManager != null && _spriteRenderer != null)
            gameManager.UnregisterYSort(_spriteRenderer);

        // Stop local wind tickers first so disabled fans stop spawning visuals.
        StopAllCoroutines();
        // StopAllCoroutines has just ended every AnimateWind loop, so without this call those
        // winds would stay spawned.
        DespawnAllWinds();

        // Re-laying out after removal closes the gap and renumbers the remaining fans.
        _fans.Remove(this);
        RelayoutColumn();
    }

    private void DespawnAllWinds()
    {
        for (int i = 0; i < _liveWinds.Count; i++)
        {
            if (_liveWinds[i] != null) LeanPool.Despawn(_liveWinds[i]);
        }
        _liveWinds.Clear();
    }
    
    // Owns the looping wind VFX cadence. Despawn happens from the wind coroutine,
    // while OnDisable also clears tracked winds for fast fan discard/disable.
    private void TickWinds()
    {
        if (_windsPrefab == null) return;
        if (Time.time < _nextWindSpawnTime) return;

        float intervalJitter = Random.Range(-_windIntervalJitter, _windIntervalJitter);
        // The jitter lies in [-0.15, 0.15], so the next spawn comes 0.425 to 0.575 seconds later.
        _nextWindSpawnTime = Time.time + _windSpawnInterval * (1f + intervalJitter);

        SpawnWind();
    }

    private void SpawnWind()
    {
        Vector3 pos = transform.position;

        // Winds appear at a random point along the detection strip, at the fan's own height.
        float distanceOffset = Random.Range(0f, _detectionDistance);
        Vector3 spawnPos = new Vector3(pos.x + distanceOffset, pos.y, pos.z);

        GameObject wind = LeanPool.Spawn(_windsPrefab, spawnPos, Quaternion.identity, this.transform);
        _liveWinds.Add(wind);

        // Keep PFX actived; drive position and alpha manually.
        float lifetimeJitter = Random.Range(-_windLifetimeJitter, _windLifetimeJitter);
        float windLifetime = _windLifetime * (1f + lifetimeJitter);

        float fadeJitter = Random.Range(-_windFadeJitter, _windFadeJitter);
        float fadeDuration = _windFadeDuration * (1f + fadeJitter);
        // Caps the fade at half the lifetime so the fade-in and fade-out phases cannot overlap.
        if (fadeDuration > windLifetime * 0.5f) fadeDuration = windLifetime * 0.5f;

        StartCoroutine(AnimateWind(wind, windLifetime, fadeDuration));
    }
    
    private IEnumerator AnimateWind(GameObject wind, float lifetime, float fadeDuration)
    {
        SpriteRenderer sr = wind.GetComponentInChildren<SpriteRenderer>();
        Color baseColor = Color.white;

        if (sr != null)
        {
            baseColor = sr.color;
        }

        float elapsed = 0f;

        while (elapsed < lifetime)
        {
            // Unity's null check also catches a wind object that was destroyed while it was being
            // animated.
            if (wind == null) yield break;

            // Moves at the base boost speed only; the GameManager's extra boost is not added here.
            wind.transform.position += Vector3.right * _boostSpeed * Time.deltaTime;

            if (sr != null)
            {
                float alpha = _windMaxAlpha;

                if (elapsed < fadeDuration)
                {
                    // With lifetime 0.75 and fade 0.15, alpha rises from 0 to 1 over the first
                    // 0.15 s and stays at 1 until 0.6 s.
                    alpha = Mathf.Lerp(0f, _windMaxAlpha, elapsed / fadeDuration);
                }
                else if (elapsed > lifetime - fadeDuration)
                {
                    // Continuing that example, at elapsed 0.675 the out-elapsed time is 0.075,
                    // giving alpha 0.5.
                    float outElapsed = elapsed - (lifetime - fadeDuration);
                    alpha = Mathf.Lerp(_windMaxAlpha, 0f, outElapsed / fadeDuration);
                }

                sr.color = new Color(baseColor.r, baseColor.g, baseColor.b, alpha);
            }

            elapsed += Time.deltaTime;
            yield return null;
        }

        _liveWinds.Remove(wind);

        if (wind != null)
        {
            if (sr != null)
            {
                // Restores the original color so the pooled instance starts opaque the next time
                // it is spawned.
                sr.color = baseColor;
            }
            LeanPool.Despawn(wind);
        }
    }

    private static void RelayoutColumn()
    {
        int count = _fans.Count;
        if (count == 0) return;

        float xOrigin = Mathf.Min(_boundsX.x, _boundsX.y);
        float yCenter = (_boundsY.x + _boundsY.y) * 0.5f;

        // With Y bounds -5 to 5 this is floor(5 / 2.5) = 2 slots on each side of the center, so
        // each column has 5 slots.
        int perColumn = Mathf.FloorToInt(Mathf.Abs(_boundsY.y - _boundsY.x) * 0.5f / _columnSpacing);
        int usable = 1 + 2 * perColumn;
        if (usable < 1) usable = 1;

        for (int i = 0; i < count; i++)
        {
            Fan fan = _fans[i];
            if (fan == null) continue;

            // Ids follow list order, including fans placed in later columns.
            fan._fanId = i;

            int column = i / usable;
            int n = i % usable;
            // Maps slot n to an offset that alternates around the center: n = 0, 1, 2, 3, 4 gives
            // j = 0, 1, -1, 2, -2, so with center 0 the heights are 0, 2.5, -2.5, 5, -5.
            int j = (n + 1) / 2;
            if (n % 2 == 0) j = -j;

            float y = yCenter + j * _columnSpacing;
            // Once a column's slots are used, the next fan starts a new column 2 units further
            // right of the lower X bound.
            float x = xOrigin + column * _columnGap;

            Vector3 pos = fan.transform.position;
            pos.x = x;
            pos.y = y;
            fan.transform.position = pos;

            if (fan.gameManager != null && fan._spriteRenderer != null)
            {
                fan.gameManager.RefreshYSort(fan.transform, fan._spriteRenderer, 0);
            }
        }
    }

    void Update()
    {
        TickWinds();

        // Restricting the pass to the first listed fan makes the shared boost run once per frame
        // instead of once per fan.
        if (_fans.Count == 0 || _fans[0] != this) return;
        TickAllFanBoosts();
    }

    private static void TickAllFanBoosts()
    {
        // The first non-null SeaManager found is used only as a gate; without one, no boosts are
        // reported.
        SeaManager anySeaManager = null;
        for (int i = 0; i < _fans.Count; i++)
        {
            Fan f = _fans[i];
            if (f == null) continue;

            f._boostedCount = 0;
            if (anySeaManager == null) anySeaManager = f.seaManager;
        }

        if (anySeaManager == null) return;

        for (int a = 0; a < SeaItem.Active.Count; a++)
        {
            SeaItem item = SeaItem.Active[a];
            if (item == null) continue;
            if (item.IsBackgroundDrift) continue;

            Vector3 itemPos = item.transform.position;

            for (int f = 0; f < _fans.Count; f++)
            {
                Fan fan = _fans[f];
                if (fan == null) continue;
                if (!fan.InLine(fan.transform.position, itemPos)) continue;

                // An item inside several fans' strips gets one report from each of those fans.
                item.ReportFanDriftBoost(fan.BoostForWeight(item.FinalWeight));
                fan._boostedCount++;
            }
        }
    }

    bool InLine(Vector3 origin, Vector3 itemPos)
    {
        float dx = itemPos.x - origin.x;
        // The strip extends only toward +x, from the fan out to the detection distance.
        if (dx < 0f) return false;
        if (dx > _detectionDistance) return false;

        float dy = Mathf.Abs(itemPos.y - origin.y);
        if (dy > _lineHalfThickness) return false;

        return true;
    }

    private float BoostForWeight(float weight)
    {
        // With multiplier 1, weight 1 gives p = 1 and the full speed; weight 3 gives p = 3, so a
        // base speed of 3 becomes 1. The clamp keeps very light items from producing a zero or
        // negative divisor.
        float p = 1f + (weight - 1f) * _weightMultiplier;
        if (p < 0.01f) p = 0.01f;

        float speed = _boostSpeed;
        if (gameManager != null) speed += gameManager.fanExtraBoostSpeed;

        return speed / p;
    }

    void OnDrawGizmos()
    {
        // Draws the shared layout bounds from this fan's inspector values.
        float width = Mathf.Abs(_boundsXInspector.y - _boundsXInspector.x);
        float height = Mathf.Abs(_boundsYInspector.y - _boundsYInspector.x);
        float cx = (_boundsXInspector.x + _boundsXInspector.y) * 0.5f;
        float cy = (_boundsYInspector.x + _boundsYInspector.y) * 0.5f;

        Vector3 center = new Vector3(cx, cy, 0f);
        Vector3 size = new Vector3(width, height, 0.1f);

        Gizmos.color = new Color(1f, 0.5f, 0f, 0.08f);
        Gizmos.DrawCube(center, size);

        Gizmos.color = new Color(1f, 0.5f, 0f, 1f);
        Gizmos.DrawWireCube(center, size);
    }

    void OnDrawGizmosSelected()
    {
        Vector3 origin = transform.position;
        // The box matches InLine: detection distance long, twice the half thickness tall, starting
        // at the fan.
        Vector3 size = new Vector3(_detectionDistance, _lineHalfThickness * 2f, 0.1f);
        Vector3 center = origin + new Vector3(_detectionDistance * 0.5f, 0f, 0f);

        Gizmos.color = new Color(0f, 1f, 1f, 0.15f);
        Gizmos.DrawCube(center, size);

        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(center, size);
    }
}
