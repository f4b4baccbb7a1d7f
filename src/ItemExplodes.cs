/*
 * Supplies an explosion visual and a recycle car speed multiplier. Execute does nothing,
 * SpawnExplosion restarts a pooled particle prefab at a point and schedules its return, and the
 * property returns base plus bonus.
 */
using System.Collections.Generic;
using Lean.Pool;
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "Items/Behavior/ItemExplodes")]
public class ItemExplodes : ItemBehavior {
    public GameObject ExplosionObj;
    public float recycleCarSpeedMultiplier = 6f;
    public float extraRecycleCarSpeed = 0f;
    public float despawnDelay = 3f;

    public float EffectiveRecycleCarSpeedMultiplier {
        // e.g. 6 + 1.5 gives 7.5; ResetExtraValues zeroes the bonus.
        get { return recycleCarSpeedMultiplier + extraRecycleCarSpeed; }
    }

    private readonly Dictionary<GameObject, ParticleSystem> _particleCache = new Dictionary<GameObject, ParticleSystem>();

    public override void ResetExtraValues() {
        extraRecycleCarSpeed = 0f;
    }

    public override void Execute(GameObject obj) {
    }

    public void SpawnExplosion(Vector3 origin) {
        if (ExplosionObj == null) {
            return;
        }
        GameObject explosion = LeanPool.Spawn(ExplosionObj, origin, Quaternion.identity);
        ParticleSystem ps;
        // Same per-instance cache rule as the chain explosion: a destroyed cached system is looked
        // up again.
        if (!_particleCache.TryGetValue(explosion, out ps) || ps == null) {
            ps = explosion.GetComponentInChildren<ParticleSystem>();
            _particleCache[explosion] = ps;
        }
        if (ps != null) {
            // Clearing first restarts a reused pooled instance without old particles.
            ps.Clear(true);
            ps.Play(true);
        }
        LeanPool.Despawn(explosion, despawnDelay);
    }
}
