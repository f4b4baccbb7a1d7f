/*
 * Pulls nearby resting items toward the triggering item. Execute scans the GameManager's grid
 * cells around the origin and filters the items it finds. Each item that qualifies adds twice its
 * money and gum value to the source and gets a random path offset. The targets, summed speed, end
 * time and optional pooled visual are passed to the manager as a MagnetEffect. The radius bonus
 * comes from GameManager, while the speed bonus is a field zeroed by ResetExtraValues.
 */
using System.Collections.Generic;
using Lean.Pool;
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Behavior/ItemMagnet")]
public class ItemMagnet : ItemBehavior {
    public float Radius = 5f;
    public float extraSpeed;
    public float Duration = 3f;
    public float Speed = 8f;
    public float Jitter = 0.5f; // +/- jitter to slightly vary the path
    public GameObject MagnetObj; // optional visual to spawn at the source item
    public float magnetScaleMultiplier = 1f;
    public float magnetStopDelay = 2f;

    private readonly Dictionary<GameObject, ParticleSystem> _particleCache = new Dictionary<GameObject, ParticleSystem>();

    public override void ResetExtraValues() {
        extraSpeed = 0f;
    }

    public override void Execute(GameObject obj) {
        Item srcItem = obj.GetComponent<Item>();
        if (srcItem == null) {
            return;
        }
        if (ItemBehaviorManager.Instance == null) {
            return;
        }
        GameManager gm = ItemBehaviorManager.Instance.GameManager;
        if (gm == null) {
            return;
        }
        ItemBehaviorManager.Instance.PlayMagnetSound();
        Vector3 origin = obj.transform.position;
        float effectiveRadius = Radius + gm.ExtraItemMagnetRadius;
        // Compared against sqrMagnitude below, so no square root is taken.
        float radiusSq = effectiveRadius * effectiveRadius;
        GameObject visual = null;
        ParticleSystem visualPs = null;
        if (MagnetObj != null) {
            visual = LeanPool.Spawn(MagnetObj, origin, Quaternion.identity);
            visual.transform.localScale = Vector3.one * effectiveRadius * 2f * magnetScaleMultiplier;
            if (!_particleCache.TryGetValue(visual, out visualPs) || visualPs == null) {
                visualPs = visual.GetComponentInChildren<ParticleSystem>();
                _particleCache[visual] = visualPs;
            }
            if (visualPs != null) {
                visualPs.Play(true);
            }
        }
        List<ItemBehaviorManager.MagnetTarget> targets = new List<ItemBehaviorManager.MagnetTarget>();
        Vector2Int center = gm.GetGridCell(origin);
        // Cells to scan on each side: a radius of 5 with cell size 2 gives ceil(2.5) = 3, a 7 by 7
        // block. The square covers the circle, and the distance check below trims its corners.
        int cellRange = Mathf.CeilToInt(effectiveRadius / gm.gridCellSize);
        for (int x = -cellRange; x <= cellRange; x++) {
            for (int y = -cellRange; y <= cellRange; y++) {
                Vector2Int cell = new Vector2Int(center.x + x, center.y + y);
                // Cells with no bucket hold no items and are skipped.
                if (!gm.workerItemsInGrid.TryGetValue(cell, out HashSet<Item> bucket)) {
                    continue;
                }
                foreach (Item item in bucket) {
                    if (item == null) {
                        continue;
                    }
                    if (item == srcItem) {
                        continue;
                    }
                    if (!item.gameObject.activeInHierarchy) {
                        continue;
                    }
                    // Only items that have stopped, are not held by a worker, are not being stolen
                    // and have no target bin qualify.
                    if (!item._hasStopped) {
                        continue;
                    }
                    if (item.grabbable.grabbedByWorker != null) {
                        continue;
                    }
                    if (item.grabbable.beingStolen) {
                        continue;
                    }
                    if (item.targetBin != null) {
                        continue;
                    }
                    Transform itemTransform = item.transform;
                    // Grid cells only narrow the search; this is the exact circular range test.
                    if ((origin - itemTransform.position).sqrMagnitude > radiusSq) {
                        continue;
                    }
                    // Value is credited when the item is selected, before any movement: an item
                    // worth 10 money adds 20 to the source. The item's own value is not changed
                    // here.
                    srcItem.moneyValue += item.moneyValue * 2;
                    srcItem.gumValue += item.gumValue * 2;
                    // With Jitter 0.5, x and y each fall between -0.5 and 0.5; z stays 0.
                    Vector3 offset = new Vector3(
                        Random.Range(-Jitter, Jitter),
                        Random.Range(-Jitter, Jitter),
                        0f
                    );
                    targets.Add(new ItemBehaviorManager.MagnetTarget {
                        transform = itemTransform,
                        item = item,
                        offset = offset
                    });
                }
            }
        }
        // No despawn is scheduled here; the visual and its particle, either of which may be null,
        // go to the manager with magnetStopDelay.
        ItemBehaviorManager.Instance.AddMagnet(new ItemBehaviorManager.MagnetEffect {
            origin = origin,
            speed = Speed + extraSpeed,
            endTime = Time.time + Duration,
            targets = targets,
            visual = visual,
            visualParticle = visualPs,
            visualDespawnDelay = magnetStopDelay
        });
    }
}
