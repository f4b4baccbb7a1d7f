using Lean.Pool;
using UnityEngine;

/// <summary>
/// Thief walks to an item, grabs it, runs to the edge and despawns.
/// </summary>
public class Thief : MonoBehaviour
{
    private enum ThiefState { Approaching, Fleeing, GiveUp }

    /// <summary>
    /// Starts in GiveUp, so a thief never given a target just runs to the nearest edge.
    /// </summary>
    private ThiefState _state = ThiefState.GiveUp;
    private Item _targetItem;
    private float _speed = 4f;
    private float _grabDistance = 1f;
    private float _fleeEdgeX = 30f;
    private Vector3 _carryOffset = new Vector3(0f, 0.5f, 0f);
    private bool _fastFlee;
    private SpriteRenderer _spriteRenderer;
    private GameManager _gameManager;

    private void Awake()
    {
        _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        var gameManagerObj = GameObject.FindGameObjectWithTag("GameManager");
        if (gameManagerObj != null) _gameManager = gameManagerObj.GetComponent<GameManager>();
    }

    /// <summary>
    /// Call after spawning; this sets the target and starts the approach.
    /// </summary>
    public void Init(Item target)
    {
        _targetItem = target;
        _state = ThiefState.Approaching;
    }

    private void Update()
    {
        if (_state == ThiefState.Approaching) Approach();
        else if (_state == ThiefState.Fleeing) Flee();
        else if (_state == ThiefState.GiveUp) FleeEmpty();
    }

    private bool TargetValid()
    {
        // target item can be despawned/claimed by someone else mid-approach.
        if (_targetItem == null) return false;
        if (!_targetItem.gameObject.activeInHierarchy) return false;
        return true;
    }

    private void ReleaseTarget()
    {
        // Let the item be claimable again before falling back to empty fleeing.
        if (_targetItem != null) _targetItem.grabbable.beingStolen = false;
        _targetItem = null;
        _state = ThiefState.GiveUp;
    }

    private bool TargetTakenByOther()
    {
        // Another worker beat us to it, or the player is about to drop it in a bin.
        if (_targetItem.grabbable.grabbedByWorker != null) return true;
        if (_targetItem.grabbable.mouseClaimed) return true;
        if (_targetItem.targetBin != null) return true;
        return false;
    }

    private void Approach()
    {
        if (!TargetValid() || TargetTakenByOther())
        {
            ReleaseTarget();
            return;
        }

        Vector3 target = _targetItem.transform.position;
        MoveTo(target, _speed);
        FaceMovement(target);

        // Grab the item once close enough.
        if (Vector2.Distance(transform.position, target) <= _grabDistance)
        {
            // Marks the item as stolen. ReleaseTarget and OnDisable always clear this mark.
            _targetItem.grabbable.beingStolen = true;
            _state = ThiefState.Fleeing;
        }
    }

    private void Flee()
    {
        if (!TargetValid())
        {
            ReleaseTarget();
            return;
        }

        // Someone picked the item back up mid-flee -> drop it and stop carrying.
        if (TargetTakenByOther())
        {
            // Losing the item mid-flee makes the empty run go at double speed.
            _fastFlee = true;
            ReleaseTarget();
            return;
        }

        // Carry the item above the thief while fleeing.
        _targetItem.transform.position = transform.position + _carryOffset;
        // The carried item moves every frame, so its grid cell is refreshed each frame.
        if (_gameManager != null) _gameManager.UpdateGrid(_targetItem.gameObject);

        Vector3 fleeTarget = GetFleeTarget();
        // Carrying halves speed: 2 units per second by default instead of 4.
        MoveTo(fleeTarget, _speed * 0.5f);
        FaceMovement(fleeTarget);

        // Reaching |x| of 30 on either side removes both the item and the thief.
        if (Mathf.Abs(transform.position.x) >= _fleeEdgeX)
        {
            LeanPool.Despawn(_targetItem.gameObject);
            LeanPool.Despawn(gameObject);
        }
    }

    private void FleeEmpty()
    {
        float fleeSpeed = _speed;
        if (_fastFlee) fleeSpeed = _speed * 2f;
        Vector3 fleeTarget = GetFleeTarget();
        MoveTo(fleeTarget, fleeSpeed);
        FaceMovement(fleeTarget);
        if (Mathf.Abs(transform.position.x) >= _fleeEdgeX)
        {
            LeanPool.Despawn(gameObject);
        }
    }

    private Vector3 GetFleeTarget()
    {
        float edge = _fleeEdgeX;
        // Flees toward the nearer side by the sign of x; x of exactly 0 goes right.
        if (transform.position.x < 0f) edge = -_fleeEdgeX;
        return new Vector3(edge, transform.position.y, transform.position.z);
    }

    private void MoveTo(Vector3 target, float speed)
    {
        float divider = 1f;
        // Clamped to avoid dividing by zero. A divider of 2 halves every thief speed.
        if (_gameManager != null) divider = Mathf.Max(0.0001f, _gameManager.ThiefSpeedDivider);
        transform.position = Vector3.MoveTowards(transform.position, target, speed / divider * Time.deltaTime);
    }

    // Flip sprite so the thief faces where it's moving.
    private void FaceMovement(Vector3 target)
    {
        if (_spriteRenderer == null) return;
        // A 180 degree turn on Y mirrors the sprite to face left.
        if (target.x < transform.position.x) _spriteRenderer.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        else _spriteRenderer.transform.rotation = Quaternion.identity;
    }

    private void OnDisable()
    {
        // Pooled thieves are reused, so the flag and state must not carry over.
        if (_targetItem != null) _targetItem.grabbable.beingStolen = false;
        _targetItem = null;
        _fastFlee = false;
    }
}
