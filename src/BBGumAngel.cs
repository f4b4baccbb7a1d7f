/*
 * Draws a pooled laser from the angel to a point that sweeps back and forth along a horizontal
 * line, and keeps a pooled hit object at the laser's end. Start picks a random sweep position,
 * direction and aim offset, then starts FireLaserRoutine. Update moves the sweep point and flips
 * the sprite toward the current target. The routine grows the laser over laserGrowDuration, spawns
 * the hit at the target, and then re-aims laser and hit every frame. GameManager supplies the
 * sweep speed multiplier and the evolved flag, which swaps in the evolved animator controllers.
 */
using System.Collections;
using DG.Tweening;
using Lean.Pool;
using UnityEngine;

public class BBGumAngel : MonoBehaviour
{
    [SerializeField] private GameObject bbGumLaser;
    [SerializeField] private GameObject bbGumHit;
    [SerializeField] private RuntimeAnimatorController evolvedLaserController;
    [SerializeField] private RuntimeAnimatorController evolvedHitController;

    [SerializeField] private float laserGrowDuration = 0.5f;
    [SerializeField] private float breatheScale = 1.2f;
    [SerializeField] private float breatheDuration = 0.15f;

    /// <summary>
    /// Radius of the disc from which the aim offset is picked once in Start.
    /// </summary>
    [SerializeField] private float aimRandomRadius = 0.3f;

    /// <summary>
    /// The sweep line runs at sweepMin.y from sweepMin.x to sweepMax.x.
    /// </summary>
    [SerializeField] private Vector2 sweepMin = new Vector2(-5f, -3f);
    [SerializeField] private Vector2 sweepMax = new Vector2(5f, 3f);
    [SerializeField] private float sweepSpeed = 1.5f;

    private SpriteRenderer _spriteRenderer;
    private GameManager _gameManager;

    /// <summary>
    /// Last laser end point, written by the laser coroutines and read by Update to face it.
    /// </summary>
    private Vector3 _currentTarget;
    private Vector2 _aimOffset;
    private Vector3 _sweepTarget;
    private bool _sweepingToMax = true;

    private void Start()
    {
        _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

        var startX = Random.Range(sweepMin.x, sweepMax.x);
        _sweepTarget = new Vector3(startX, sweepMin.y, transform.position.z);
        _sweepingToMax = Random.value < 0.5f;

        // Picked once, so the laser keeps the same offset from the sweep point for the life of
        // this instance.
        _aimOffset = Random.insideUnitCircle * aimRandomRadius;

        StartCoroutine(FireLaserRoutine());
    }

    private void Update()
    {
        _spriteRenderer.flipX = _currentTarget.x < transform.position.x;

        UpdateSweep();
    }

    private void UpdateSweep()
    {
        // For example, sweepSpeed 1.5, a multiplier of 2 and a deltaTime of 0.02 move the point
        // 0.06 units this frame.
        var step = sweepSpeed * _gameManager.AngelSweepSpeedMultiplier * Time.deltaTime;
        _sweepTarget = Vector3.MoveTowards(_sweepTarget, GetSweepEndpoint(), step);
        // MoveTowards lands exactly on the endpoint once it is within one step, so this check
        // flips direction and the next frame heads to the other end.
        if (Vector3.Distance(_sweepTarget, GetSweepEndpoint()) < 0.001f)
        {
            _sweepingToMax = !_sweepingToMax;
        }
    }

    private Vector3 GetSweepEndpoint()
    {
        var x = _sweepingToMax ? sweepMax.x : sweepMin.x;
        return new Vector3(x, sweepMin.y, transform.position.z);
    }

    private Vector3 GetLaserTarget()
    {
        var t = _sweepTarget;
        t.x += _aimOffset.x;
        t.y += _aimOffset.y;
        return t;
    }

    private IEnumerator FireLaserRoutine()
    {
        var laser = LeanPool.Spawn(bbGumLaser, transform.position, Quaternion.identity);
        var sr = laser.GetComponent<SpriteRenderer>();
        ApplyEvolvedController(laser, evolvedLaserController);
        transform.DOScaleY(breatheScale, breatheDuration)
            .SetLoops(-1, LoopType.Yoyo)
            .SetEase(Ease.InOutSine);

        // The hit is spawned only after the grow phase ends.
        yield return GrowLaser(laser, sr, laserGrowDuration);

        var firstTarget = GetLaserTarget();
        _currentTarget = firstTarget;
        var hit = SpawnHit(firstTarget);
        // HoldLaser loops until the laser object is destroyed.
        yield return HoldLaser(laser, sr, hit);
    }

    private void ApplyEvolvedController(GameObject obj, RuntimeAnimatorController evolvedController)
    {
        if (!_gameManager.EvolvedAngelSynced) return;
        if (evolvedController == null) return;
        if (obj == null) return;
        var animator = obj.GetComponentInChildren<Animator>();
        if (animator == null) return;
        // Skips reassigning when the controller already matches, because HoldLaser calls this
        // every frame.
        if (animator.runtimeAnimatorController == evolvedController) return;
        animator.runtimeAnimatorController = evolvedController;
    }

    private GameObject SpawnHit(Vector3 targetPos)
    {
        var hit = LeanPool.Spawn(bbGumHit, transform.position, Quaternion.identity);
        hit.transform.position = targetPos;
        // Clears tweens left from an earlier pooled use before the fade and breathing tweens start
        // again.
        hit.transform.DOKill();
        ApplyEvolvedController(hit, evolvedHitController);
        var hitSr = hit.GetComponentInChildren<SpriteRenderer>();
        hitSr.DOKill();
        // Alpha is set to 0 so the hit fades in over 0.25 seconds.
        hitSr.color = new Color(hitSr.color.r, hitSr.color.g, hitSr.color.b, 0f);
        hitSr.DOFade(1f, 0.25f);
        AnimateHitBreath(hit);
        return hit;
    }

    private IEnumerator GrowLaser(GameObject laser, SpriteRenderer sr, float growDuration)
    {
        var elapsed = 0f;
        while (elapsed < growDuration)
        {
            if (laser == null) yield break;

            // For example, with growDuration 0.5 and elapsed 0.25, t is 0.5 and the laser reaches
            // halfway to a target that may still be moving.
            var t = elapsed / growDuration;
            var from = transform.position;
            var to = GetLaserTarget();
            _currentTarget = to;
            var current = Vector3.Lerp(from, to, t);

            UpdateLaser(laser, sr, from, current);

            elapsed += Time.deltaTime;
            yield return null;
        }
    }

    private IEnumerator HoldLaser(GameObject laser, SpriteRenderer sr, GameObject hit)
    {
        while (true)
        {
            if (laser == null) yield break;

            ApplyEvolvedController(laser, evolvedLaserController);
            ApplyEvolvedController(hit, evolvedHitController);

            var from = transform.position;
            var to = GetLaserTarget();
            _currentTarget = to;

            // The hit may have been destroyed while the laser still exists.
            if (hit != null)
            {
                hit.transform.position = to;
            }

            UpdateLaser(laser, sr, from, to);

            yield return null;
        }
    }

    private void AnimateHitBreath(GameObject hit)
    {
        hit.transform.DOScale(1.1f, 0.5f)
            .SetEase(Ease.InOutQuad)
            .SetLoops(-1, LoopType.Yoyo);
    }

    private void UpdateLaser(GameObject laser, SpriteRenderer sr, Vector3 from, Vector3 to)
    {
        var midpoint = (from + to) / 2f;
        var distance = Vector3.Distance(from, to);
        // Subtracting 90 degrees turns the sprite's local up axis toward the target. For example,
        // from (0,0) to (0,3) gives midpoint (0,1.5), distance 3 and angle 0.
        var angle = Mathf.Atan2(to.y - from.y, to.x - from.x) * Mathf.Rad2Deg - 90f;

        laser.transform.SetPositionAndRotation(midpoint, Quaternion.Euler(0f, 0f, angle));
        // Width stays fixed and the sprite height stretches to span from the angel to the target.
        sr.size = new Vector2(0.79f, distance);
    }

    /// <summary>
    /// Editor gizmos show the sweep line, its ends, the aim radius at each end, and lines from the
    /// angel to both ends.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        var z = transform.position.z;
        var min = new Vector3(sweepMin.x, sweepMin.y, z);
        var max = new Vector3(sweepMax.x, sweepMin.y, z);

        Gizmos.color = new Color(1f, 0.4f, 0.8f, 1f);
        Gizmos.DrawLine(min, max);
        Gizmos.DrawWireSphere(min, 0.12f);
        Gizmos.DrawWireSphere(max, 0.12f);

        Gizmos.color = new Color(1f, 0.4f, 0.8f, 0.35f);
        Gizmos.DrawWireSphere(min, aimRandomRadius);
        Gizmos.DrawWireSphere(max, aimRandomRadius);

        Gizmos.color = new Color(1f, 0.4f, 0.8f, 0.2f);
        Gizmos.DrawLine(transform.position, min);
        Gizmos.DrawLine(transform.position, max);
    }
}
