/*
 * Drives one seabird through a four-state loop. It wanders between the sea's left and right edges,
 * chases a thrown trash bag it has claimed, and carries it to the right screen edge, where the bag
 * goes to DespawnFromSeabird. It then flies back with a replacement bag picked by weight and hands
 * that bag to DropAndDrown at a random point in the drop rectangle. Each Update, ResolveTarget
 * picks the point for the current state and may switch state, Steer moves toward that point at a
 * speed set by the state and the carried weight, and ApplyMovement pins z and flips the sprite.
 * LateUpdate bobs only the sprite child, so the distance checks ignore the hover.
 */
using System;
using System.Collections.Generic;
using Lean.Pool;
using UnityEngine;

public class Seabird : MonoBehaviour
{
    /// <summary>
    /// One row of the return-bag table. Its weight is raised by GameManager's extra weight for the
    /// same list index, and a row with no prefab or a total weight of zero or less is never picked.
    /// </summary>
    [Serializable]
    public class WeightedBag
    {
        public GameObject prefab;
        public float weight;
    }

    /// <summary>
    /// Idle moves to ChaseBag through StartChase, ChaseBag to CarryOff on a grab, CarryOff to
    /// Returning at the exit point, and Returning back to Idle after the drop. ChaseBag falls back
    /// to Idle if the bag is lost.
    /// </summary>
    private enum State
    {
        Idle,
        ChaseBag,
        CarryOff,
        Returning,
    }
    
    [SerializeField] private float _idleFlySpeed = 7f;
    [SerializeField] private float _grabBagSpeed = 7f;
    [SerializeField] private float _hoverAmount = 0.25f;
    [SerializeField] private float _hoverSpeed = 2f;
    /// <summary>
    /// Scales how much each unit of bag weight above 1 slows the return flight.
    /// </summary>
    [SerializeField] private float _carryWeightMultiplier = 1f;
    /// <summary>
    /// Added to every random air height, so flight heights can sit above the top of the sea's Y
    /// bounds.
    /// </summary>
    [SerializeField] private float _returnHeightOffset = 2f;
    [SerializeField] private double _returnedBagValue = 10f;
    [SerializeField] private AudioSource _grabSound;
    [SerializeField] private AudioSource _dropSound;
    [SerializeField] private AudioSource _dropDrownSound;

    public List<WeightedBag> returnBagWeights = new List<WeightedBag>();
    /// <summary>
    /// OnEnable copies these into the static drop bounds, which every seabird shares, so the bird
    /// enabled last sets the drop area for all of them.
    /// </summary>
    [SerializeField] private Vector2 _dropBoundsXInspector = new Vector2(-10f, 0f);
    [SerializeField] private Vector2 _dropBoundsYInspector = new Vector2(-3f, 1f);

    /// <summary>
    /// Base speed for CarryOff, which multiplies it by 4 to reach 56, and for Returning, which
    /// divides it by the bag weight.
    /// </summary>
    private const float _maxSpeed = 14f;
    private const float _arriveDistance = 2f;
    private const float _edgeReachThreshold = 0.5f;
    private const float _grabDistance = 0.6f;
    private static readonly Vector3 _carryOffset = new Vector3(0, -0.8f, 0);
    /// <summary>
    /// With a wait of zero, the timer check passes on the first frame of arrival, so the bird
    /// starts back in the same frame it despawns the bag.
    /// </summary>
    private const float _carryWaitTime = 0f;
    private const float _carriedBagMaxTilt = 35f;
    private const float _carrySpeedMultiplier = 4f;
    private const float _dropDistance = 0.6f;
    /// <summary>
    /// At zero the exit point lies exactly on the right screen edge, because Random.Range(0, 0)
    /// adds nothing.
    /// </summary>
    private const float _offScreenMargin = 0f;
    private static Vector2 _dropBoundsX = new Vector2(-10f, 0f);
    private static Vector2 _dropBoundsY = new Vector2(-3f, 1f);

    private SeaManager _seaManager;
    private GameManager _gameManager;
    private SpriteRenderer _spriteRenderer;
    private PixelArtShadow _pixelArtShadow;
    private Vector3 _velocity = Vector3.zero;
    private State _state = State.Idle;
    /// <summary>
    /// Only its z is read, to pin the bird's depth. It is reset to the current position whenever
    /// the bird goes idle.
    /// </summary>
    private Vector3 _wanderAnchor;
    private SeaItem _targetBag;
    private Vector3 _offScreenTarget;
    private Vector3 _dropTarget;
    private SeaItem _carriedBag;
    /// <summary>
    /// The stolen bag's values are kept here so the replacement bag can carry them back.
    /// </summary>
    private double _stolenBagTrashValue;
    private double _stolenBagGumValue;
    private float _dropLandingY;
    private float _carryTimer;
    private float _wanderTargetY;
    private Vector3 _spriteBaseLocalPosition;
    /// <summary>
    /// A random phase per bird keeps several birds from bobbing in step.
    /// </summary>
    private float _hoverPhase;
    private float _returnSpeedJitter = 1f;
    private bool _wanderHeadingRight = true;

    private void Awake()
    {
        _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        if (_spriteRenderer != null)
        { 
            _spriteBaseLocalPosition = _spriteRenderer.transform.localPosition;
            _pixelArtShadow = _spriteRenderer.GetComponent<PixelArtShadow>();
            if (_pixelArtShadow != null)
            {
                _pixelArtShadow.SetContinuousTick(false);
            }
        }
        _hoverPhase = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
        _wanderHeadingRight = UnityEngine.Random.value > 0.5f;
    }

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
        _wanderAnchor = transform.position;
        _wanderTargetY = RandomAirY();
    }

    private void OnEnable()
    {
        _dropBoundsX = _dropBoundsXInspector;
        _dropBoundsY = _dropBoundsYInspector;
        // On first activation OnEnable runs before Start, so _seaManager is still null here.
        // EnsureRegistered in Update adds the bird once Start has found the manager.
        if (_seaManager != null && !_seaManager.allSeabirds.Contains(this))
        {
            _seaManager.allSeabirds.Add(this);
        }
    }

    private void OnDisable()
    {
        if (_seaManager != null)
        {
            _seaManager.allSeabirds.Remove(this);
        }
        // Releasing the claim lets another seabird chase this bag.
        if (_targetBag != null)
        {
            _targetBag.ReleaseSeabirdClaim();
            _targetBag = null;
        }
    }

    private void EnsureRegistered()
    {
        if (_seaManager == null)
        {
            return;
        }
        if (_seaManager.allSeabirds.Contains(this))
        {
            return;
        }
        _seaManager.allSeabirds.Add(this);
    }

    public bool CanChase()
    {
        return _state == State.Idle;
    }

    /// <summary>
    /// Ignored unless the bird is idle, the object has a SeaItem flagged trashBag, and the bag's
    /// claim succeeds. A refused claim leaves the bird wandering.
    /// </summary>
    public void StartChase(GameObject bag)
    {
        if (!CanChase())
        {
            return;
        }
        if (bag == null)
        {
            return;
        }
        SeaItem seaItem = bag.GetComponent<SeaItem>();
        if (seaItem == null)
        {
            return;
        }
        if (!seaItem.trashBag)
        {
            return;
        }
        if (!seaItem.TryClaimBySeabird())
        {
            return;
        }
        _targetBag = seaItem;
        _state = State.ChaseBag;
    }

    private void Update()
    {
        EnsureRegistered();
        // The target is resolved first because the tick methods can change state, and Steer reads
        // the state to pick its speed.
        Vector3 targetPosition = ResolveTarget();
        Steer(targetPosition);
        ApplyMovement();
    }

    private void LateUpdate()
    {
        if (_spriteRenderer == null)
        {
            return;
        }
        Vector3 offsetPosition = _spriteBaseLocalPosition;
        // Only the sprite child moves: with amount 0.25 it swings between 0.25 units above and
        // below its base, while the transform used for distances stays put.
        offsetPosition.y += Mathf.Sin(Time.time * _hoverSpeed + _hoverPhase) * _hoverAmount;
        _spriteRenderer.transform.localPosition = offsetPosition;
        if (_carriedBag != null)
        {
            // The carried bag moves with the bird every frame, so its sort order is refreshed each
            // frame.
            _carriedBag.RefreshYSort();
        }
        // Awake turned off the shadow's own ticking, so it is ticked here once per frame, after
        // the bob has moved the sprite.
        _pixelArtShadow?.TickShadow();
    }

    private Vector3 ResolveTarget()
    {
        if (_state == State.ChaseBag)
        {
            return TickChaseBag();
        }
        if (_state == State.CarryOff)
        {
            return TickCarryOff();
        }
        if (_state == State.Returning)
        {
            return TickReturning();
        }
        return WanderPoint();
    }

    private Vector3 TickChaseBag()
    {
        // A bag that is gone or no longer in mid-air ends the chase, and the bird goes back to
        // wandering.
        if (_targetBag == null || !_targetBag.IsMidAirThrow)
        {
            ReturnToIdle();
            return WanderPoint();
        }
        Vector3 bagPosition = _targetBag.transform.position;
        // Matching z makes this a flat distance in x and y.
        bagPosition.z = transform.position.z;
        float distance = Vector3.Distance(transform.position, bagPosition);
        if (distance <= _grabDistance)
        {
            if (!GrabBag())
            {
                return WanderPoint();
            }
        }
        // Even after a successful grab this frame still steers toward the bag, and the CarryOff
        // target takes over on the next frame.
        return bagPosition;
    }

    private bool GrabBag()
    {
        if (_targetBag == null)
        {
            ReturnToIdle();
            return false;
        }
        if (!_targetBag.SnatchBySeabird())
        {
            ReturnToIdle();
            return false;
        }
        if (SeaManager.AtSea && _grabSound != null)
        {
            _grabSound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
            _grabSound.Play();
        }
        // The claim is no longer needed once the bag is held as _carriedBag.
        _targetBag.ReleaseSeabirdClaim();
        _carriedBag = _targetBag;
        _stolenBagTrashValue = _carriedBag.binTrashValue;
        _stolenBagGumValue = _carriedBag.BinGumValue;
        _targetBag = null;
        // Parenting makes the bag follow the bird, 0.8 units below it.
        _carriedBag.transform.SetParent(transform);
        _carriedBag.transform.localPosition = _carryOffset;
        // For example, a camera at x 0 with orthographic size 5 and aspect 16/9 gives a half width
        // of about 8.89, so exitX is about 8.89.
        float exitX = RightScreenEdgeX() + _offScreenMargin + UnityEngine.Random.Range(0f, _offScreenMargin);
        Vector2 yBounds = AirYBounds();
        float exitY = UnityEngine.Random.Range(yBounds.x, yBounds.y);
        _offScreenTarget = new Vector3(exitX, exitY, transform.position.z);
        _state = State.CarryOff;
        return true;
    }

    private void ReturnToIdle()
    {
        if (_targetBag != null)
        {
            _targetBag.ReleaseSeabirdClaim();
        }
        _targetBag = null;
        _state = State.Idle;
        _wanderAnchor = transform.position;
        _wanderTargetY = RandomAirY();
    }

    private Vector3 TickCarryOff()
    {
        float distanceToTarget = Vector3.Distance(transform.position, _offScreenTarget);
        // Arrival counts within 2 units. DespawnCarriedBag does nothing once the bag is gone, so
        // it is harmless on later frames.
        if (distanceToTarget <= _arriveDistance)
        {
            DespawnCarriedBag();
            _carryTimer += Time.deltaTime;
            if (_carryTimer >= _carryWaitTime)
            {
                BeginReturn();
            }
        }
        return _offScreenTarget;
    }

    private void DespawnCarriedBag()
    {
        if (_carriedBag == null)
        {
            return;
        }
        _carriedBag.DespawnFromSeabird();
        _carriedBag = null;
    }

    private void BeginReturn()
    {
        _carryTimer = 0f;
        // Each return flight gets a random speed factor from 0.85 to 1.15.
        _returnSpeedJitter = UnityEngine.Random.Range(0.85f, 1.15f);
        GameObject returnBagPrefab = PickReturnBagPrefab();
        // If no prefab is picked, the bird still flies to a drop target, just empty-handed.
        if (returnBagPrefab != null)
        {
            GameObject returnedBagObject = LeanPool.Spawn(
                returnBagPrefab,
                transform.position + _carryOffset,
                Quaternion.identity
            );
            _carriedBag = returnedBagObject.GetComponent<SeaItem>();
            returnedBagObject.transform.SetParent(transform);
            returnedBagObject.transform.localPosition = _carryOffset;
            float carryTilt = UnityEngine.Random.Range(-_carriedBagMaxTilt, _carriedBagMaxTilt);
            returnedBagObject.transform.rotation = Quaternion.Euler(0f, 0f, carryTilt);
            if (_carriedBag != null)
            {
                _carriedBag.binTrashValue = _stolenBagTrashValue;
                _carriedBag.BinGumValue = _stolenBagGumValue;
                _carriedBag.SetCarriedSortingLayer();
            }
        }
        // Min and Max let the bounds be entered in either order.
        float dropX = UnityEngine.Random.Range(
            Mathf.Min(_dropBoundsX.x, _dropBoundsX.y),
            Mathf.Max(_dropBoundsX.x, _dropBoundsX.y)
        );
        float dropMinY = Mathf.Min(_dropBoundsY.x, _dropBoundsY.y);
        float dropMaxY = Mathf.Max(_dropBoundsY.x, _dropBoundsY.y);
        // The bag lands at this Y, while the bird itself flies to the drop X at air altitude.
        _dropLandingY = UnityEngine.Random.Range(dropMinY, dropMaxY);
        float returnAltitude = RandomAirY();
        _dropTarget = new Vector3(dropX, returnAltitude, transform.position.z);
        _state = State.Returning;
    }

    private GameObject PickReturnBagPrefab()
    {
        // Weighted pick: with weights 3 and 1 the total is 4. A roll of 2.5 drops to -0.5 on the
        // first entry and picks it. A roll of 3.5 leaves 0.5 after the first entry, then -0.5, so
        // the second entry is picked.
        float totalWeight = 0f;
        for (int i = 0; i < returnBagWeights.Count; i++)
        {
            totalWeight += EffectiveWeight(i);
        }
        if (totalWeight <= 0f)
        {
            return null;
        }
        float roll = UnityEngine.Random.Range(0f, totalWeight);
        for (int i = 0; i < returnBagWeights.Count; i++)
        {
            float weight = EffectiveWeight(i);
            if (weight <= 0f)
            {
                continue;
            }
            roll -= weight;
            if (roll <= 0f)
            {
                return returnBagWeights[i].prefab;
            }
        }
        return null;
    }

    private float EffectiveWeight(int index)
    {
        WeightedBag entry = returnBagWeights[index];
        if (entry == null)
        {
            return 0f;
        }
        if (entry.prefab == null)
        {
            return 0f;
        }
        float weight = entry.weight;
        if (_gameManager != null)
        {
            // The extra weight for this index can lift a zero base weight above zero, or a
            // negative extra can cancel the base weight out.
            weight += _gameManager.GetSeabirdReturnBagExtraWeight(index);
        }
        if (weight <= 0f)
        {
            return 0f;
        }
        return weight;
    }

    private Vector3 TickReturning()
    {
        if (_carriedBag != null)
        {
            // The bag's shadow is held at the landing height on every frame of the flight back.
            _carriedBag.PinShadowToGround(_dropLandingY);
        }
        float distanceToTarget = Vector3.Distance(transform.position, _dropTarget);
        if (distanceToTarget <= _dropDistance)
        {
            DropCarriedBag();
            ReturnToIdle();
            return WanderPoint();
        }
        return _dropTarget;
    }

    private void DropCarriedBag()
    {
        if (_carriedBag == null)
        {
            return;
        }
        if (SeaManager.AtSea && _dropSound != null)
        {
            _dropSound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
            _dropSound.Play();
        }
        // The bag starts its fall from the bird's current x and y.
        Vector3 dropWorldPosition = new Vector3(
            transform.position.x,
            transform.position.y,
            _dropTarget.z
        );
        _carriedBag.transform.position = dropWorldPosition;
        _carriedBag.ResetSortingLayer();
        // A local copy is captured for the callback, which plays the sound later and only if the
        // player is at sea by then.
        AudioSource dropDrownSound = _dropDrownSound;
        _carriedBag.DropAndDrown(_dropLandingY, () => PlayDropDrownSound(dropDrownSound));
        _carriedBag = null;
    }

    private static void PlayDropDrownSound(AudioSource sound)
    {
        if (!SeaManager.AtSea)
        {
            return;
        }
        if (sound == null)
        {
            return;
        }
        sound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
        sound.Play();
    }

    private float RightScreenEdgeX()
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            return SeaXBounds().y;
        }
        // An orthographic camera's half width is its size times its aspect ratio.
        float halfWidth = cam.orthographicSize * cam.aspect;
        return cam.transform.position.x + halfWidth;
    }

    private Vector2 SeaXBounds()
    {
        if (_seaManager != null)
        {
            return _seaManager.seaAreaXBounds;
        }
        return new Vector2(-10f, 10f);
    }

    private Vector2 AirYBounds()
    {
        Vector2 fullBounds = new Vector2(-5f, 5f);
        if (_seaManager != null)
        {
            fullBounds = _seaManager.seaAreaYBounds;
        }

        float top = fullBounds.y;
        // Only the top quarter of the sea's height is used: bounds (-5, 5) give bottom -5 + 0.75 *
        // 10 = 2.5, so the band is (2.5, 5).
        float bottom = Mathf.Lerp(fullBounds.x, fullBounds.y, 0.75f);
        return new Vector2(bottom, top);
    }

    private float RandomAirY()
    {
        Vector2 yBounds = AirYBounds();
        // With the default offset of 2, heights fall between 4.5 and 7 for bounds (-5, 5).
        return UnityEngine.Random.Range(yBounds.x, yBounds.y) + _returnHeightOffset;
    }

    private Vector3 WanderPoint()
    {
        Vector2 xBounds = SeaXBounds();
        // The bird aims at one X edge and turns within 0.5 of it, taking a new height each time.
        // With bounds (-10, 10), a bird heading right turns once x reaches 9.5.
        if (_wanderHeadingRight && transform.position.x >= xBounds.y - _edgeReachThreshold)
        {
            _wanderHeadingRight = false;
            _wanderTargetY = RandomAirY();
        }
        else if (!_wanderHeadingRight && transform.position.x <= xBounds.x + _edgeReachThreshold)
        {
            _wanderHeadingRight = true;
            _wanderTargetY = RandomAirY();
        }
        float target = _wanderHeadingRight ? xBounds.y : xBounds.x;
        return new Vector3(target, _wanderTargetY, transform.position.z);
    }

    private void Steer(Vector3 target)
    {
        target.z = transform.position.z;
        // Idle uses 7 and ChaseBag 7, CarryOff uses 14 * 4 = 56, and Returning starts from 14.
        float maxSpeed = _maxSpeed;
        if (_state == State.Idle)
        {
            maxSpeed = _idleFlySpeed;
        }
        if (_state == State.ChaseBag)
        {
            maxSpeed = _grabBagSpeed;
        }
        if (_state == State.CarryOff)
        {
            maxSpeed *= _carrySpeedMultiplier;
        }
        if (_state == State.Returning && _carriedBag != null)
        {
            // A FinalWeight of 3 with multiplier 1 gives divisor 3, so the speed is about 4.67
            // before the jitter. Weight under 1 speeds the bird up, and a divisor of 0.01 or less
            // skips the division.
            float carriedWeight = _carriedBag.FinalWeight;
            float excessWeight = carriedWeight - 1f;
            float weightDivisor = 1f + excessWeight * _carryWeightMultiplier;
            if (weightDivisor > 0.01f)
            {
                maxSpeed /= weightDivisor;
            }
            maxSpeed *= _returnSpeedJitter;
        }

        Vector3 currentPosition = transform.position;
        // MoveTowards never passes the target, so the arrival checks cannot be jumped over.
        Vector3 nextPosition = Vector3.MoveTowards(
            currentPosition,
            target,
            maxSpeed * Time.deltaTime
        );
        // This is one frame's step, and only its x sign is used, to flip the sprite.
        _velocity = nextPosition - currentPosition;
        transform.position = nextPosition;
    }

    private void ApplyMovement()
    {
        Vector3 position = transform.position;
        // The bird's depth is pinned to the anchor's z after every move.
        position.z = _wanderAnchor.z;
        transform.position = position;
        RotateToHeading();
    }

    private void RotateToHeading()
    {
        if (_spriteRenderer == null)
        {
            return;
        }
        // A zero x step leaves the sprite facing the way it already faced.
        if (_velocity.x < 0f)
        {
            _spriteRenderer.flipX = true;
            return;
        }
        if (_velocity.x > 0f)
        {
            _spriteRenderer.flipX = false;
        }
    }

    private void OnDrawGizmos()
    {
        // Draws the drop rectangle from the inspector values, whichever order the bounds are
        // entered in.
        float width = Mathf.Abs(_dropBoundsXInspector.y - _dropBoundsXInspector.x);
        float height = Mathf.Abs(_dropBoundsYInspector.y - _dropBoundsYInspector.x);
        float centerX = (_dropBoundsXInspector.x + _dropBoundsXInspector.y) * 0.5f;
        float centerY = (_dropBoundsYInspector.x + _dropBoundsYInspector.y) * 0.5f;

        Vector3 center = new Vector3(centerX, centerY, 0f);
        Vector3 size = new Vector3(width, height, 0.1f);

        Gizmos.color = new Color(1f, 0f, 1f, 0.08f);
        Gizmos.DrawCube(center, size);

        Gizmos.color = new Color(1f, 0f, 1f, 1f);
        Gizmos.DrawWireCube(center, size);
    }
}
