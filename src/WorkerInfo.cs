using UnityEngine;

public class WorkerInfo
{
    /// <summary>
    /// Per-worker modifiers.
    /// </summary>
    public bool isGolden;
    public float workerReduceCooldown;
    public float extraSpeed;
    // Per-worker multiplier over the worker's base BBGumMultiplier. Defaults to 1.
    public int BBGumMultiplier = 1;

    // Per-worker multiplier over the worker's hover range, so each worker can sweep a
    // different distance around the cursor. Defaults to 1.
    public float hoverStrength = 1f;
}
