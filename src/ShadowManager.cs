using System.Collections.Generic;
using Unity.Profiling;
using UnityEngine;

public class ShadowManager : MonoBehaviour
{
    public static ShadowManager Instance { get; private set; }

    // Registered shadow emitters, ticked once per LateUpdate. HashSet gives
    // O(1) register/unregister.
    private readonly HashSet<PixelArtShadow> _shadows = new HashSet<PixelArtShadow>();

    // Reusable scratch buffer for the per-frame walk so we don't allocate a
    // List copy of the live shadow set on every LateUpdate.
    private readonly List<PixelArtShadow> _snapshot = new List<PixelArtShadow>();

    // Per-frame scratch for collecting destroyed shadows, since we can't
    // remove from the HashSet while iterating it.
    private readonly List<PixelArtShadow> _dead = new List<PixelArtShadow>();

    private static readonly ProfilerMarker TickShadowsMarker =
        new ProfilerMarker("GarbageGrowth.ShadowManager.TickShadows");

    /// <summary>
    /// Returns the active ShadowManager, auto-creating one if none exists.
    ///   1. Instance field (singleton)
    ///   2. FindFirstObjectByType (including inactive objects)
    ///   3. AddComponent on a fresh root GameObject — Awake sets Instance.
    /// </summary>
    public static ShadowManager GetOrCreate()
    {
        if (Instance != null) return Instance;

        // Inactive objects are included so a disabled placed manager is reused rather than a
        // second one being created.
        ShadowManager found = FindFirstObjectByType<ShadowManager>(FindObjectsInactive.Include);
        if (found != null)
        {
            Instance = found;
            return found;
        }

        var go = new GameObject("ShadowManager (auto)");
        Instance = go.AddComponent<ShadowManager>();
        return Instance;
    }

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // If the registered instance is the auto-created fallback, take
            // over its shadows, destroy it and become the instance.
            // Otherwise this new instance is a duplicate and bows out.
            if (Instance.gameObject.name == "ShadowManager (auto)")
            {
                AdoptShadowsFrom(Instance);
                // Destroy is deferred to the end of the frame, so by the time the old manager's
                // OnDestroy runs, Instance already points here and is left alone.
                Destroy(Instance.gameObject);
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
            }
            return;
        }
        Instance = this;
    }

    void OnDestroy()
    {
        // Only the current instance clears the static, so a duplicate destroyed in Awake does not
        // wipe the live reference.
        if (Instance == this) Instance = null;
    }

    /// <summary>
    /// Registers a shadow emitter for per-frame ticking. HashSet semantics
    /// make repeat calls free no-ops.
    /// </summary>
    public void Register(PixelArtShadow shadow)
    {
        if (shadow == null) return;
        _shadows.Add(shadow);
    }

    /// <summary>
    /// Removes a shadow emitter from per-frame ticking.
    /// </summary>
    public void Unregister(PixelArtShadow shadow)
    {
        if (shadow == null) return;
        _shadows.Remove(shadow);
    }

    /// <summary>
    /// Kept for compatibility with existing call sites; this is a no-op.
    /// </summary>
    public void SetTicking(PixelArtShadow shadow, bool shouldTick)
    {
    }

    /// <summary>
    /// Sets the global shadow-disabled flag and asks every registered
    /// shadow to refresh its state accordingly.
    /// </summary>
    public void SetAllShadowsDisabled(bool disabled)
    {
        // The flag is set before refreshing so each shadow reads the new value.
        PixelArtShadow.GloballyDisabled = disabled;
        _snapshot.Clear();
        _snapshot.AddRange(_shadows);
        for (int i = 0; i < _snapshot.Count; i++)
        {
            var s = _snapshot[i];
            if (s == null) continue;
            s.RefreshGlobalDisabled();
        }
    }

    void LateUpdate()
    {
        // Returning before the marker keeps empty frames out of the profiler capture.
        if (_shadows.Count == 0) return;

        using var _ = TickShadowsMarker.Auto();

        // Iterate a snapshot so a shadow unregistering mid-walk can't
        // modify the set being enumerated.
        _snapshot.Clear();
        _snapshot.AddRange(_shadows);
        _dead.Clear();
        for (int i = 0; i < _snapshot.Count; i++)
        {
            var s = _snapshot[i];
            if (s == null)
            {
                // A destroyed Unity object compares equal to null but its reference still sits in
                // the set, so it is collected here and removed by that same reference after the
                // walk.
                _dead.Add(s);
                continue;
            }
            s.TickShadow();
        }
        // Drop entries the snapshot loop just discovered as destroyed.
        for (int i = 0; i < _dead.Count; i++) _shadows.Remove(_dead[i]);
    }

    /// <summary>
    /// Takes over shadow tracking from a doomed peer manager, registering
    /// each of its shadows here and reparenting them under this transform.
    /// </summary>
    private void AdoptShadowsFrom(ShadowManager other)
    {
        if (other == null) return;
        _snapshot.Clear();
        _snapshot.AddRange(other._shadows);
        for (int i = 0; i < _snapshot.Count; i++)
        {
            var s = _snapshot[i];
            if (s == null) continue;
            _shadows.Add(s);
            s.ReparentShadowTo(transform);
        }
    }
}
