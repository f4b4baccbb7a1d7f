/*
 * Turns a trigger into a timed money boost around the item. Execute adds each base value to its
 * bonus and can spawn a pooled visual sized to the radius. It then passes an AuraEffect record
 * with the origin, radius, timing and renderer to the ItemBehaviorManager singleton. The bonus
 * fields are only read here and are zeroed by ResetExtraValues.
 */
using Lean.Pool;
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Behavior/ItemAura")]
public class ItemAura : ItemBehavior {
    public int workerId = 0;
    public float radius = 4f; // radius around the item where the boost applies
    /// <summary>
    /// The extra* fields are bonuses added to their base field each time Execute runs.
    /// </summary>
    public float extraRadius = 0f;
    public float moneyMultiplier = 2f;
    public float extraMoneyMultiplier = 0f;
    public float boostDuration = 3f;
    public float lifetime = 5f; // how long the aura stays active
    public float extraLifetime = 0f;
    public GameObject AuraObj; // optional visual shown while the aura is active
    public float auraScaleMultiplier = 1f;
    public float fadeInDuration = 0.2f;

    public override void ResetExtraValues() {
        extraRadius = 0f;
        extraLifetime = 0f;
        extraMoneyMultiplier = 0f;
    }

    public override void Execute(GameObject obj) {
        Item srcItem = obj.GetComponent<Item>();
        if (srcItem == null) {
            return;
        }
        if (ItemBehaviorManager.Instance == null) {
            return;
        }
        ItemBehaviorManager.Instance.PlayAuraSound();
        Vector3 origin = srcItem.transform.position;
        // Base plus bonus: radius 4 with extraRadius 1 gives 5. The same sum sets both the visual
        // scale and the record's radius.
        float effectiveRadius = radius + extraRadius;
        float effectiveLifetime = lifetime + extraLifetime;
        float effectiveMultiplier = moneyMultiplier + extraMoneyMultiplier;
        // The visual is spawned before the record is built so that its renderer can go into it. It
        // is null when AuraObj is unset.
        SpriteRenderer visual = SpawnAuraVisual(origin, effectiveRadius, effectiveLifetime);
        float now = Time.time;
        // Start and first boost time are both now, and the end is now plus the summed lifetime.
        // Fade-in is at least 0.001, and fade-out is 0.2 or the lifetime if shorter, so a 0.1
        // lifetime gives a 0.1 fade-out.
        ItemBehaviorManager.Instance.AddAura(new ItemBehaviorManager.AuraEffect {
            origin = origin,
            radius = effectiveRadius,
            workerId = workerId,
            moneyMultiplier = effectiveMultiplier,
            boostDuration = boostDuration,
            interval = 0.25f,
            nextBoostTime = now,
            startTime = now,
            endTime = now + effectiveLifetime,
            visualRenderer = visual,
            fadeInDuration = Mathf.Max(0.001f, fadeInDuration),
            fadeOutDuration = Mathf.Min(0.2f, effectiveLifetime)
        });
    }

    private SpriteRenderer SpawnAuraVisual(Vector3 origin, float effectiveRadius, float effectiveLifetime) {
        if (AuraObj == null) {
            return null;
        }
        GameObject visual = LeanPool.Spawn(AuraObj, origin, Quaternion.identity);
        // Scale is the diameter times the multiplier: a radius of 4 with multiplier 1 gives 8.
        visual.transform.localScale = Vector3.one * effectiveRadius * 2f * auraScaleMultiplier;
        SpriteRenderer sr = visual.GetComponentInChildren<SpriteRenderer>();
        if (sr != null) {
            // Relies on Execute having already checked that ItemBehaviorManager.Instance is not
            // null.
            GameManager gm = ItemBehaviorManager.Instance.GameManager;
            if (gm != null && gm.AuraBoostSpriteOverride != null) {
                sr.sprite = gm.AuraBoostSpriteOverride;
            }
            Color c = sr.color;
            // Keeps the sprite's colour channels but sets alpha to 0, so it spawns invisible.
            sr.color = new Color(c.r, c.g, c.b, 0f);
        }
        // The despawn delay uses the same summed lifetime as the record's end time.
        LeanPool.Despawn(visual, effectiveLifetime);
        return sr;
    }
}
