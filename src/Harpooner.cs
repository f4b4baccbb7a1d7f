/*
 * Lets each harpooner pick out a moving recycle car, shoot a pooled hook and rope at a point a
 * fixed reach ahead, and hook the car when the hook meets it. Every frame, Update rebuilds the car
 * list and estimates each car's velocity from its position change. It then picks the unclaimed car
 * that will soonest reach the impact point, but not sooner than the hook can extend. FireHook then
 * waits for the right moment, extends the hook, hooks the car, starts the cooldown, retracts over
 * the cooldown time and releases the shot. All enabled harpooners share a static list and bounds,
 * which RelayoutRow uses to spread them in a row and number them.
 */
using System.Collections;
using System.Collections.Generic;
using Lean.Pool;
using UnityEngine;

public class Harpooner : MonoBehaviour
{
    [SerializeField] private GameObject _hookPrefab;
    [SerializeField] private GameObject _ropePrefab;
    [SerializeField] private GameObject _seaItemTire;
    [SerializeField] private GameObject _seaItemCar;
    [SerializeField] private AudioSource _hookStartSound;
    [SerializeField] private AudioSource _hookReachedSound;

    /// <summary>
    /// Distance from the harpooner's own position beyond which cars are ignored when choosing a
    /// target.
    /// </summary>
    [SerializeField] private float _detectionRadius = 12f;
    [SerializeField] private Vector2 _fireDirection = Vector2.right;
    /// <summary>
    /// Distance along the fire direction to the nominal impact point; also the upper clamp on how
    /// far the hook travels.
    /// </summary>
    [SerializeField] private float _hookReach = 6f;
    /// <summary>
    /// Cars arriving sooner than this are skipped as uncatchable, and FireHook launches once time
    /// to impact drops to this value.
    /// </summary>
    [SerializeField] private float _extendDuration = 0.25f;
    /// <summary>
    /// Cars slower than this are never targeted, which also keeps zero velocities out of the
    /// time-to-impact division.
    /// </summary>
    [SerializeField] private float _minTrackSpeed = 0.05f;
    /// <summary>
    /// Base cooldown before the game manager's reduction; the reduced value also sets how long
    /// retraction takes.
    /// </summary>
    [SerializeField] private float _cooldown = 2f;

    /// <summary>
    /// Extra wait between the launch moment and spawning the hook; zero or negative means no wait.
    /// </summary>
    [SerializeField] private float _launchOffset;

    /// <summary>
    /// Only the centers of these ranges position the row, and both components of the Y range are
    /// averaged, so the defaults put the row at y = -6; the gizmo draws the full box.
    /// </summary>
    [SerializeField] private Vector2 _boundsXInspector = new Vector2(-12f, 12f);
    [SerializeField] private Vector2 _boundsYInspector = new Vector2(-6f, -6f);

    private static readonly int _hookAvailableParam = Animator.StringToHash("HookAvailable");

    /// <summary>
    /// Rebuilt from RecycleCar.Active every frame.
    /// </summary>
    private readonly List<GameObject> _recycleCars = new List<GameObject>();
    /// <summary>
    /// Kept across frames because each velocity is the difference from last frame's position;
    /// entries go only when the car is destroyed or inactive.
    /// </summary>
    private readonly Dictionary<GameObject, Vector3> _lastPositions = new Dictionary<GameObject, Vector3>();
    private readonly Dictionary<GameObject, Vector3> _velocities = new Dictionary<GameObject, Vector3>();

    /// <summary>
    /// Cars this harpooner has started a shot at, kept per instance. Other harpooners skip them
    /// through the car's PreGrabbed flag. An entry is dropped only when pruned, so an active car is
    /// not targeted again by the same harpooner.
    /// </summary>
    private readonly HashSet<GameObject> _claimedCars = new HashSet<GameObject>();

    /// <summary>
    /// Shared by every instance: a harpooner's index here is both its id and its slot in the row.
    /// </summary>
    private static readonly List<Harpooner> _harpooners = new List<Harpooner>();
    private static Vector2 _boundsX = new Vector2(-12f, 12f);
    private static Vector2 _boundsY = new Vector2(-6f, -6f);

    /// <summary>
    /// Stays -1 while the harpooner is not in the row.
    /// </summary>
    private int _harpoonerId = -1;
    /// <summary>
    /// True from the start of FireHook until ReleaseFire, and blocks any new target search.
    /// </summary>
    private bool _firing;
    // The shot in progress, so OnDisable can release it when the shot's coroutine is cut short.
    private GameObject _shotCar;
    private GameObject _shotHook;
    private GameObject _shotRope;
    /// <summary>
    /// Counts down in Update and may go below zero; it is only compared against zero.
    /// </summary>
    private float _cooldownTimer;

    /// <summary>
    /// Buffer for stale keys, because a dictionary cannot be changed while it is being enumerated.
    /// </summary>
    private readonly List<GameObject> _staleCars = new List<GameObject>();

    private const float _rowSpacing = 1.65f;
    /// <summary>
    /// Number of tire items thrown per hooked car; the car's values are split evenly among them.
    /// </summary>
    private const int _tiresPerCar = 4;

    private SeaManager _seaManager;
    private GameManager _gameManager;
    private SpriteRenderer _ropeRenderer;
    private Animator _animator;

    public int HarpoonerId => _harpoonerId;

    /// <summary>
    /// Runs before the first scene loads, so the shared list does not keep instances from a
    /// previous play session when domain reload is skipped. The bounds need no reset, because
    /// OnEnable overwrites them.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStatics()
    {
        _harpooners.Clear();
    }

    /// <summary>
    /// Either manager may be missing; every method that uses them checks for null.
    /// </summary>
    private void Start()
    {
        GameObject seaManagerObject = GameObject.FindGameObjectWithTag("SeaManager");
        if (seaManagerObject != null)
        {
            _seaManager = seaManagerObject.GetComponent<SeaManager>();
        }

        GameObject gameManagerObject = GameObject.FindGameObjectWithTag("GameManager");
        if (gameManagerObject != null)
        {
            _gameManager = gameManagerObject.GetComponent<GameManager>();
        }

        _animator = GetComponentInChildren<Animator>();
        SetHookAvailable(true);

        RelayoutRow();
    }

    /// <summary>
    /// Example: a base of 2 with a reduction of 0.5 gives 1.5, and a reduction of 3 gives 0, which
    /// makes retraction instant.
    /// </summary>
    private float EffectiveCooldown()
    {
        float cooldownReduction = 0f;
        if (_gameManager != null)
        {
            cooldownReduction = _gameManager.harpoonerCooldownReduction;
        }

        return Mathf.Max(0f, _cooldown - cooldownReduction);
    }

    /// <summary>
    /// Copies this instance's inspector bounds into the shared statics, so the harpooner enabled
    /// last decides the bounds for the whole row.
    /// </summary>
    private void OnEnable()
    {
        _boundsX = _boundsXInspector;
        _boundsY = _boundsYInspector;
        if (!_harpooners.Contains(this))
        {
            _harpooners.Add(this);
        }

        RelayoutRow();
    }

    /// <summary>
    /// Removal shifts every later index down, so the relayout gives the remaining harpooners new
    /// ids and slots.
    /// </summary>
    private void OnDisable()
    {
        _harpooners.Remove(this);
        _harpoonerId = -1;
        RelayoutRow();

        // Deactivation stops FireHook midway, and a disabled harpooner stops it here too, so the
        // shot ends as it would at its end: the hook and rope go back to the pool and the car is
        // let go. Update fires anew once the harpooner is enabled again.
        if (_firing)
        {
            StopAllCoroutines();
            SetHookAvailable(true);
            DespawnHook(_shotHook);
            DespawnHook(_shotRope);
            ReleaseFire(_shotCar);
        }
    }

    /// <summary>
    /// Alternates slots outward from the center. Indices 0, 1, 2, 3, 4 give orders 0, -1, 1, -2, 2,
    /// so with a center of 0 and spacing 1.65 they land at 0, -1.65, 1.65, -3.3, 3.3. Z is kept as
    /// it is. A null entry is skipped but still uses up its index.
    /// </summary>
    private static void RelayoutRow()
    {
        int count = _harpooners.Count;
        if (count == 0)
        {
            return;
        }

        float centerX = (_boundsX.x + _boundsX.y) * 0.5f;
        float centerY = (_boundsY.x + _boundsY.y) * 0.5f;

        for (int i = 0; i < count; i++)
        {
            Harpooner harpooner = _harpooners[i];
            if (harpooner == null)
            {
                continue;
            }

            harpooner._harpoonerId = i;

            int order = (i + 1) / 2;
            if ((i % 2) == 1)
            {
                order = -order;
            }

            float x = centerX + (order * _rowSpacing);

            Vector3 position = harpooner.transform.position;
            position.x = x;
            position.y = centerY;
            harpooner.transform.position = position;
        }
    }

    /// <summary>
    /// The list must be refreshed before velocities are sampled, so that targeting here and the
    /// running shot coroutine both use this frame's velocities.
    /// </summary>
    private void Update()
    {
        RefreshRecycleCars();
        SampleVelocities();

        if (_cooldownTimer > 0f)
        {
            _cooldownTimer -= Time.deltaTime;
        }

        if (!_firing && _cooldownTimer <= 0f)
        {
            GameObject target = FindFireableCar();
            if (target != null)
            {
                StartCoroutine(FireHook(target));
            }
        }
    }

    /// <summary>
    /// A car seen for the first time gets zero velocity, so it can be targeted no earlier than its
    /// second frame. Example: moving from x = 2 to x = 2.1 in 0.02 s gives 5 units per second. A
    /// zero frame time, as when the game is paused, leaves velocity at zero.
    /// </summary>
    private void SampleVelocities()
    {
        _velocities.Clear();

        for (int i = 0; i < _recycleCars.Count; i++)
        {
            GameObject recycleCar = _recycleCars[i];
            if (recycleCar == null)
            {
                continue;
            }

            Vector3 position = recycleCar.transform.position;
            Vector3 velocity = Vector3.zero;

            if (_lastPositions.TryGetValue(recycleCar, out Vector3 lastPosition)
                && Time.deltaTime > 0f)
            {
                velocity = (position - lastPosition) / Time.deltaTime;
            }

            _lastPositions[recycleCar] = position;
            _velocities[recycleCar] = velocity;
        }
    }

    /// <summary>
    /// Returns zero for any car that was not sampled this frame.
    /// </summary>
    private Vector3 VelocityOf(GameObject car)
    {
        if (_velocities.TryGetValue(car, out Vector3 velocity))
        {
            return velocity;
        }

        return Vector3.zero;
    }

    private void RefreshRecycleCars()
    {
        _recycleCars.Clear();

        for (int i = 0; i < RecycleCar.Active.Count; i++)
        {
            RecycleCar recycle = RecycleCar.Active[i];
            if (recycle != null)
            {
                _recycleCars.Add(recycle.gameObject);
            }
        }

        PruneMissingCars();
    }

    /// <summary>
    /// Destroyed or inactive cars are forgotten. If the same object becomes active again, its
    /// velocity starts fresh instead of from an old position, and this harpooner may claim it
    /// again.
    /// </summary>
    private void PruneMissingCars()
    {
        _staleCars.Clear();

        foreach (KeyValuePair<GameObject, Vector3> entry in _lastPositions)
        {
            if (entry.Key == null || !entry.Key.activeInHierarchy)
            {
                _staleCars.Add(entry.Key);
            }
        }

        for (int i = 0; i < _staleCars.Count; i++)
        {
            GameObject stale = _staleCars[i];
            _lastPositions.Remove(stale);
            _claimedCars.Remove(stale);
        }
    }

    /// <summary>
    /// Keeps the car with the smallest time to impact among those in range, moving and catchable.
    /// Example: impact point 6 units right of the muzzle, car 10 units right of that moving left at
    /// 8 units per second, so time is 1.25 s and the car is kept. A car due in 0.2 s is skipped
    /// against the 0.25 s default, and a car moving away gets a negative time and is skipped.
    /// </summary>
    private GameObject FindFireableCar()
    {
        Vector3 muzzle = transform.position;
        Vector2 dir = FireDirectionWorld();
        Vector3 impactPoint = muzzle + (Vector3)(dir * _hookReach);

        GameObject bestCar = null;
        float bestTimeToImpact = float.MaxValue;

        for (int i = 0; i < _recycleCars.Count; i++)
        {
            GameObject recycleCar = _recycleCars[i];
            if (recycleCar == null)
            {
                continue;
            }

            if (_claimedCars.Contains(recycleCar))
            {
                continue;
            }

            // A car without this component is never excluded by these flags.
            if (recycleCar.TryGetComponent<RecycleCar>(out RecycleCar recycle))
            {
                if (recycle.Harpooned || recycle.PreGrabbed)
                {
                    continue;
                }
            }

            Vector3 position = recycleCar.transform.position;
            if (Vector3.Distance(position, muzzle) > _detectionRadius)
            {
                continue;
            }

            Vector3 velocity = VelocityOf(recycleCar);
            if (velocity.magnitude < _minTrackSpeed)
            {
                continue;
            }

            float timeToImpact = TimeToReachImpact(position, velocity, impactPoint);
            if (timeToImpact <= 0f)
            {
                continue;
            }

            if (timeToImpact < _extendDuration)
            {
                continue;
            }

            if (timeToImpact < bestTimeToImpact)
            {
                bestTimeToImpact = timeToImpact;
                bestCar = recycleCar;
            }
        }

        return bestCar;
    }

    /// <summary>
    /// Projects the offset to the impact point onto the direction of travel and divides by speed.
    /// This is the time until the car is closest to the point, ignoring any sideways miss. Example:
    /// car at (10,0), velocity (-4,0), impact at (6,0) gives 4 / 4 = 1 s. The result is negative
    /// once the car has passed or moves away, and -1 when it is stationary.
    /// </summary>
    private float TimeToReachImpact(Vector3 carPos, Vector3 velocity, Vector3 impactPoint)
    {
        Vector3 toImpact = impactPoint - carPos;
        Vector3 travelDirection = velocity.normalized;
        float progressTowardImpact = Vector3.Dot(toImpact, travelDirection);

        float speed = velocity.magnitude;
        if (speed <= 0f)
        {
            return -1f;
        }

        return progressTowardImpact / speed; // the result is in seconds
    }

    /// <summary>
    /// Claims and pre-grabs the car at once so other harpooners skip it. Muzzle and direction are
    /// captured once, so a relayout during the shot does not move its origin.
    /// </summary>
    private IEnumerator FireHook(GameObject car)
    {
        _firing = true;
        _shotCar = car;

        _claimedCars.Add(car);

        if (car.TryGetComponent<RecycleCar>(out RecycleCar carRecycle))
        {
            carRecycle.TryPreGrab();
        }

        Vector3 muzzle = transform.position;
        Vector2 dir = FireDirectionWorld();

        Vector3 impactPoint = muzzle + (Vector3)(dir * _hookReach);

        // Waits frame by frame until the car is within the extend window, and abandons the shot if
        // the car disappears or passes the impact point.
        while (true)
        {
            if (car == null || !car.activeInHierarchy)
            {
                ReleaseFire(car);
                yield break;
            }

            Vector3 carPos = car.transform.position;
            Vector3 carVelocity = VelocityOf(car);

            float timeToImpact = TimeToReachImpact(carPos, carVelocity, impactPoint);
            if (timeToImpact <= 0f)
            {
                ReleaseFire(car);
                yield break;
            }

            if (timeToImpact <= _extendDuration)
            {
                break;
            }

            yield return null;
        }

        if (_launchOffset > 0f)
        {
            yield return new WaitForSeconds(_launchOffset);
        }

        if (SeaManager.AtSea && _hookStartSound != null)
        {
            _hookStartSound.pitch = Random.Range(0.75f, 1.25f);
            _hookStartSound.Play();
        }

        SetHookAvailable(false);

        GameObject hook = SpawnHook(muzzle, dir);
        GameObject rope = SpawnRope(muzzle, hook);
        _shotHook = hook;
        _shotRope = rope;

        // Yielding the nested iterator runs the extension to completion before the shot continues.
        yield return ExtendHook(hook, muzzle, dir, car, rope);

        // The car may have gone while the hook travelled; then the hook has stopped on the fire
        // line and nothing is hooked.
        if (car != null && car.activeInHierarchy)
        {
            HookCar(car);
        }

        // Cooldown starts when the hook arrives, but _firing stays true until retraction ends, so
        // a new shot can start only after both.
        _cooldownTimer = EffectiveCooldown();

        yield return RetractHook(hook, muzzle, rope);

        SetHookAvailable(true);
        DespawnHook(hook);
        DespawnHook(rope);
        ReleaseFire(car);
    }

    /// <summary>
    /// Without a sea manager nothing happens: the car is not marked harpooned, so ReleaseFire later
    /// drops its pre-grab. Values are read before the car is marked, and tires are thrown in both
    /// branches.
    /// </summary>
    private void HookCar(GameObject car)
    {
        if (_seaManager == null)
        {
            return;
        }

        if (SeaManager.AtSea && _hookReachedSound != null)
        {
            _hookReachedSound.pitch = Random.Range(0.75f, 1.25f);
            _hookReachedSound.Play();
        }

        double trashValue = 0;
        double gumValue = 0;
        RecycleCar carRecycle = null;
        if (car.TryGetComponent<RecycleCar>(out carRecycle))
        {
            trashValue = carRecycle.trashValue;
            gumValue = carRecycle.gumValue;
            carRecycle.MarkHarpooned();
            carRecycle.PlayHitFeedback();
        }

        ThrowTires(car, trashValue, gumValue);

        // When this path is on, the car item carries the full values on top of the tires. Example:
        // a trash value of 100 throws four tires worth 25 each plus a car item worth 100, and the
        // car returns to the pool.
        if (_gameManager != null && _gameManager.HookCarEnabled)
        {
            if (_seaItemCar != null)
            {
                _seaManager.ThrowSeaItem(_seaItemCar, car.transform.position, trashValue, gumValue);
            }

            LeanPool.Despawn(car);
            return;
        }

        if (car.TryGetComponent<Animator>(out Animator carAnimator))
        {
            carAnimator.SetBool("NoTire", true);
        }

        if (carRecycle != null)
        {
            carRecycle.RemoveTires();
        }
    }

    /// <summary>
    /// Example: a gum value of 10 gives each of the four tires 2.5. The tire throws use the sea
    /// manager without their own null check, so they rely on HookCar having checked it.
    /// </summary>
    private void ThrowTires(GameObject car, double totalTrashValue, double totalGumValue)
    {
        if (_seaItemTire == null)
        {
            return;
        }

        double shareTrashValue = totalTrashValue / _tiresPerCar;
        double shareGumValue = totalGumValue / _tiresPerCar;

        for (int i = 0; i < _tiresPerCar; i++)
        {
            _seaManager.ThrowSeaItem(_seaItemTire, car.transform.position, shareTrashValue, shareGumValue);
        }
    }

    /// <summary>
    /// The rotation turns the prefab's local x axis onto the fire direction. A null result makes
    /// ExtendHook just wait out the extend time and RetractHook do nothing.
    /// </summary>
    private GameObject SpawnHook(Vector3 muzzle, Vector2 dir)
    {
        if (_hookPrefab == null)
        {
            Debug.LogWarning("Harpooner has no hook prefab assigned, so no hook will appear.", this);
            return null;
        }

        float angleDeg = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        Quaternion rot = Quaternion.Euler(0f, 0f, angleDeg);

        return LeanPool.Spawn(_hookPrefab, muzzle, rot);
    }

    /// <summary>
    /// The renderer is cached in a field, which works because a harpooner runs only one shot at a
    /// time.
    /// </summary>
    private GameObject SpawnRope(Vector3 muzzle, GameObject hook)
    {
        if (_ropePrefab == null)
        {
            return null;
        }

        GameObject rope = LeanPool.Spawn(_ropePrefab, muzzle, Quaternion.identity);
        _ropeRenderer = rope.GetComponentInChildren<SpriteRenderer>();
        UpdateRope(rope, muzzle, hook);
        return rope;
    }

    /// <summary>
    /// Centers the rope between muzzle and hook and turns its local y axis along the span, then
    /// sets the sprite height to the length. Example: muzzle (0,0) and hook (3,4) give a midpoint
    /// of (1.5,2), an angle of 53.13 - 90 = -36.87 degrees and a length of 5.
    /// </summary>
    private void UpdateRope(GameObject rope, Vector3 muzzle, GameObject hook)
    {
        if (rope == null || hook == null)
        {
            return;
        }

        Vector3 hookPos = hook.transform.position;
        Vector3 span = hookPos - muzzle;
        float length = span.magnitude;

        float angleDeg = (Mathf.Atan2(span.y, span.x) * Mathf.Rad2Deg) - 90f;
        Vector3 mid = (muzzle + hookPos) * 0.5f;
        rope.transform.SetPositionAndRotation(mid, Quaternion.Euler(0f, 0f, angleDeg));

        if (_ropeRenderer != null)
        {
            Vector2 size = _ropeRenderer.size;
            size.y = length;
            _ropeRenderer.size = size;
        }
    }

    /// <summary>
    /// Every frame it re-predicts where the car will cross the fire line and moves the hook so both
    /// arrive together. Example: 3 units still to go, 0.2 s left and a 0.02 s frame move the hook
    /// 0.3 units. It snaps to the point when less than a frame remains or the hook has passed it.
    /// </summary>
    private IEnumerator ExtendHook(GameObject hook, Vector3 muzzle, Vector2 dir, GameObject car, GameObject rope)
    {
        if (hook == null)
        {
            yield return new WaitForSeconds(_extendDuration);
            yield break;
        }

        while (true)
        {
            if (hook == null)
            {
                yield break;
            }

            Vector3 hookPos = hook.transform.position;

            // If the car is gone, the hook stops where it is, clamped onto the fire line and
            // within reach.
            if (car == null || !car.activeInHierarchy)
            {
                hook.transform.position = ClampedHitPoint(muzzle, dir, hookPos);
                UpdateRope(rope, muzzle, hook);
                yield break;
            }

            Vector3 carPos = car.transform.position;
            Vector3 carVelocity = VelocityOf(car);
            Vector3 impactPoint = muzzle + (Vector3)(dir * FullReach(muzzle, dir, carPos, carVelocity));

            float progress = Vector3.Dot(impactPoint - hookPos, (Vector3)dir);
            float timeToImpact = TimeToReachImpact(carPos, carVelocity, impactPoint);

            if (timeToImpact <= Time.deltaTime || progress <= 0f)
            {
                hook.transform.position = impactPoint;
                UpdateRope(rope, muzzle, hook);
                yield break;
            }

            float advance = (progress / timeToImpact) * Time.deltaTime;
            hook.transform.position = hookPos + (Vector3)(dir * advance);
            UpdateRope(rope, muzzle, hook);
            yield return null;
        }
    }

    /// <summary>
    /// Predicts the car's position when it is closest to the nominal impact point, then measures
    /// how far that lies along the fire line, clamped to [0, reach]. Example: muzzle at the origin,
    /// direction (1,0), reach 6, car at (6,3) moving (0,-5): time 0.6 s, predicted position (6,0),
    /// result 6.
    /// </summary>
    private float FullReach(Vector3 muzzle, Vector2 dir, Vector3 carPos, Vector3 velocity)
    {
        Vector3 impactPoint = muzzle + (Vector3)(dir * _hookReach);

        float timeToImpact = TimeToReachImpact(carPos, velocity, impactPoint);
        if (timeToImpact < 0f)
        {
            timeToImpact = 0f;
        }

        Vector3 carPosAtImpact = carPos + velocity * timeToImpact;

        return Mathf.Clamp(Vector3.Dot(carPosAtImpact - muzzle, (Vector3)dir), 0f, _hookReach);
    }

    /// <summary>
    /// Projects the hook position onto the fire line and clamps it between the muzzle and full
    /// reach.
    /// </summary>
    private Vector3 ClampedHitPoint(Vector3 muzzle, Vector2 dir, Vector3 hookPos)
    {
        float hitForward = Vector3.Dot(hookPos - muzzle, (Vector3)dir);
        hitForward = Mathf.Clamp(hitForward, 0f, _hookReach);
        return muzzle + (Vector3)(dir * hitForward);
    }

    /// <summary>
    /// Lerps from wherever the hook stopped back to the muzzle over the effective cooldown.
    /// Clamping t keeps the last step from overshooting, and the final assignment covers a loop
    /// that ends short of t = 1.
    /// </summary>
    private IEnumerator RetractHook(GameObject hook, Vector3 muzzle, GameObject rope)
    {
        if (hook == null)
        {
            yield break;
        }

        float retractDuration = EffectiveCooldown();

        if (retractDuration <= 0f)
        {
            hook.transform.position = muzzle;
            UpdateRope(rope, muzzle, hook);
            yield break;
        }

        Vector3 start = hook.transform.position;
        float elapsed = 0f;

        while (elapsed < retractDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / retractDuration);

            hook.transform.position = Vector3.Lerp(start, muzzle, t);
            UpdateRope(rope, muzzle, hook);
            yield return null;
        }

        hook.transform.position = muzzle;
        UpdateRope(rope, muzzle, hook);
    }

    /// <summary>
    /// Also used for the rope; null is ignored, since spawning may have failed.
    /// </summary>
    private void DespawnHook(GameObject hook)
    {
        if (hook != null)
        {
            LeanPool.Despawn(hook);
        }
    }

    private void SetHookAvailable(bool available)
    {
        if (_animator == null)
        {
            return;
        }

        _animator.SetBool(_hookAvailableParam, available);
    }

    /// <summary>
    /// Clears _firing so Update may target again. Only a car that was not harpooned loses its
    /// pre-grab, and the car stays in this harpooner's claimed set.
    /// </summary>
    private void ReleaseFire(GameObject car)
    {
        _firing = false;
        _shotHook = null;
        _shotRope = null;

        if (car != null
            && car.TryGetComponent<RecycleCar>(out RecycleCar recycle)
            && !recycle.Harpooned)
        {
            recycle.ReleasePreGrab();
        }
    }

    // Converts this harpooner's own fire direction to world space
    private Vector2 FireDirectionWorld()
    {
        // TransformDirection applies the harpooner's rotation but not its scale. Dropping z and
        // normalizing again keeps the result a unit vector in the plane.
        Vector3 direction = transform.TransformDirection(((Vector3)_fireDirection).normalized);
        return new Vector2(direction.x, direction.y).normalized;
    }

    /// <summary>
    /// With equal Y bounds, as in the defaults, the drawn box has zero height.
    /// </summary>
    private void OnDrawGizmos()
    {
        float width = Mathf.Abs(_boundsXInspector.y - _boundsXInspector.x);
        float height = Mathf.Abs(_boundsYInspector.y - _boundsYInspector.x);
        float centerX = (_boundsXInspector.x + _boundsXInspector.y) * 0.5f;
        float centerY = (_boundsYInspector.x + _boundsYInspector.y) * 0.5f;

        Vector3 center = new Vector3(centerX, centerY, 0f);
        Vector3 size = new Vector3(width, height, 0.1f);

        Gizmos.color = new Color(0f, 0.6f, 1f, 0.08f);
        Gizmos.DrawCube(center, size);

        Gizmos.color = new Color(0f, 0.6f, 1f, 1f);
        Gizmos.DrawWireCube(center, size);
    }

    /// <summary>
    /// Shows the detection circle and the line from the muzzle to the nominal impact point.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Vector3 muzzle = transform.position;
        Vector2 dir = FireDirectionWorld();

        Gizmos.color = new Color(1f, 0.4f, 0f, 0.4f);
        Gizmos.DrawWireSphere(muzzle, _detectionRadius);

        Vector3 end = muzzle + (Vector3)(dir * _hookReach);
        Gizmos.color = Color.red;
        Gizmos.DrawLine(muzzle, end);
        Gizmos.DrawWireSphere(end, 0.3f);
    }
}
