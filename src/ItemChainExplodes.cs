/*
 * Explodes the triggering item and spreads to items nearby. SpawnExplosion rolls for a big
 * variant, plays its sound and restarts a pooled particle effect. Execute then collects items
 * within the radius that roll picks. A big explosion hands every collected item to the manager in
 * one hit. A normal one is queued as a chain effect, with the collected items as its first
 * frontier, the shared visited set and the summed chain chance.
 */
using System.Collections.Generic;
using Lean.Pool;
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Behavior/ItemChainExplodes")]
public class ItemChainExplodes : ItemBehavior {
    public GameObject ExplosionObj;
    public GameObject BigExplosionObj; // assign big explosion prefab here

    public float chainRadius = 3f; // radius for chain jumps to nearby trash
    public float extraChainRadius = 0f;
    public int chainChance = 50; // chance a normal explosion chains to nearby trash
    public int extraChainChance = 0;
    public float hopDelay = 0.1f; // delay between chain jumps
    public float despawnDelay = 3f; // how long the normal explosion stays visible

    public int bigExplosionChance = 5; // chance for a big explosion
    public float bigChainRadius = 8f; // radius for big chain jumps
    public float bigDespawnDelay = 3f; // how long the big explosion stays visible

    /// <summary>
    /// Keyed by pooled instance, so each reused instance looks up its ParticleSystem once. An entry
    /// whose system has been destroyed compares equal to null and is fetched again.
    /// </summary>
    private readonly Dictionary<GameObject, ParticleSystem> _particleCache = new Dictionary<GameObject, ParticleSystem>();

    public override void ResetExtraValues() {
        extraChainRadius = 0f;
        extraChainChance = 0;
    }

    public override void Execute(GameObject obj) {
        if (ItemBehaviorManager.Instance == null) {
            return;
        }
        Vector3 origin = obj.transform.position;
        // The explosion spawns before the Item check, so an object without an Item still shows and
        // sounds one.
        bool isBig = SpawnExplosion(origin);
        HashSet<Item> visited = new HashSet<Item>();
        Item srcItem = obj.GetComponent<Item>();
        if (srcItem == null) {
            return;
        }
        // The source goes into visited before collection, and this same set is then carried by the
        // chain effect.
        visited.Add(srcItem);
        float effectiveRadius = GetEffectiveRadius(isBig);
        List<Item> nearby = new List<Item>();
        ItemBehaviorManager.Instance.CollectNearby(origin, effectiveRadius, visited, nearby);
        // Runs after nearby items are collected and before the big or chain branch.
        ItemBehaviorManager.Instance.GiveGumAndPickup(srcItem);
        if (isBig) {
            ItemBehaviorManager.Instance.RegisterBigExplosionGizmo(origin, effectiveRadius);
            ItemBehaviorManager.Instance.ApplyBigExplosionHit(nearby);
        } else {
            ItemBehaviorManager.Instance.AddChain(new ItemBehaviorManager.ChainEffect {
                frontier = nearby,
                nextFrontier = new List<Item>(),
                visited = visited,
                hopDelay = hopDelay,
                chainChance = chainChance + extraChainChance,
                behavior = this
            });
        }
    }

    public float GetEffectiveRadius(bool isBig) {
        // The bonus applies to both radii: with extraChainRadius 1, a normal explosion uses 3 + 1
        // = 4 and a big one uses 8 + 1 = 9.
        return isBig ? (bigChainRadius + extraChainRadius) : (chainRadius + extraChainRadius);
    }

    private bool RollBigExplosion() {
        if (BigExplosionObj == null) {
            return false;
        }
        if (ItemBehaviorManager.Instance == null) {
            return false;
        }
        GameManager gm = ItemBehaviorManager.Instance.GameManager;
        if (gm == null || !gm.ChainBigExplosionUnlocked) {
            return false;
        }
        // The integer Range excludes 100, so the roll is 0 to 99 and a chance of 5 succeeds on 5
        // of 100 values. A chance of 0 never succeeds, and 100 or more always does.
        int roll = Random.Range(0, 100);
        return roll < bigExplosionChance;
    }

    public bool SpawnExplosion(Vector3 origin) {
        bool isBig = RollBigExplosion();
        if (ItemBehaviorManager.Instance != null) {
            ItemBehaviorManager.Instance.PlayExplosionSound(isBig);
        }
        GameObject toSpawn = ExplosionObj;
        if (isBig) {
            toSpawn = BigExplosionObj;
        }
        // With no prefab for the chosen variant, the roll is still returned, so the big-explosion
        // radius and hit still apply without a visual.
        if (toSpawn == null) {
            return isBig;
        }
        GameObject explosion = LeanPool.Spawn(toSpawn, origin, Quaternion.identity);
        ParticleSystem ps;
        if (!_particleCache.TryGetValue(explosion, out ps) || ps == null) {
            ps = explosion.GetComponentInChildren<ParticleSystem>();
            _particleCache[explosion] = ps;
        }
        if (ps != null) {
            // Clear before Play so that a reused pooled instance starts again without leftover
            // particles.
            ps.Clear(true);
            ps.Play(true);
        }
        float despawn = despawnDelay;
        if (isBig) {
            despawn = bigDespawnDelay;
        }
        LeanPool.Despawn(explosion, despawn);
        return isBig;
    }
}
