/*
 * Drifts the object between random points inside a box by chaining DOTween moves: when each move
 * completes, it picks a new point and starts the next move. A separate looping tween bobs the
 * child sprite up and down, and Stop pauses the drift for a set time.
 */
using UnityEngine;
using DG.Tweening;

public class FloatingWorker : MonoBehaviour
{
    [SerializeField] private float speed = 2f; // Unidades por segundo
    [SerializeField] private Vector3 boundsMin; // Limite inferior (X, Y, Z)
    [SerializeField] private Vector3 boundsMax;   // Limite superior (X, Y, Z)

    [Header("Float")]
    [SerializeField] private float floatAmplitude = 0.15f;
    [SerializeField] private float floatDuration = 1.2f;

    private Vector3 _target; // Position of the current target
    private SpriteRenderer _spriteRenderer;

    private void Start()
    {
        _spriteRenderer = GetComponentInChildren<SpriteRenderer>();

        // Picks the first random target within the bounds
        _target = PickRandomTarget();

        // Needs a SpriteRenderer on this object or a child. The base height is read once, so the
        // sprite yoyos between it and base plus floatAmplitude, and each leg takes floatDuration.
        float spriteBaseY = _spriteRenderer.transform.localPosition.y;
        _spriteRenderer.transform.DOLocalMoveY(spriteBaseY + floatAmplitude, floatDuration)
           .SetEase(Ease.InOutQuad)
           .SetLoops(-1, LoopType.Yoyo);

        MoveToTarget();
    }

    public void Stop(float seconds)
    {
        StartCoroutine(StopRoutine(seconds));
    }

    System.Collections.IEnumerator StopRoutine(float seconds)
    {
        // Only tweens targeting this transform pause; the bob runs on the sprite's own transform
        // and keeps going.
        transform.DOPause();

        yield return new WaitForSeconds(seconds);

        transform.DOPlay();
    }

    private void MoveToTarget()
    {
        Vector3 targetPos = new Vector3(_target.x, _target.y, transform.position.z);
        float distance = Vector3.Distance(transform.position, targetPos);
        // Keeps a constant pace: a 6-unit hop at speed 2 lasts 3 seconds.
        float duration = distance / speed;

        transform.DOMove(targetPos, duration)
            .SetEase(Ease.InOutQuad)
            .OnComplete(() =>
            {
                // Ao chegar, escolhe um novo alvo e continua
                _target = PickRandomTarget();
                MoveToTarget();
            });
    }

    private void FlipSprite(float directionX)
    {
        _spriteRenderer.flipX = directionX < 0f;
    }

    private Vector3 PickRandomTarget()
    {
        return new Vector3(
            Random.Range(boundsMin.x, boundsMax.x),
            Random.Range(boundsMin.y, boundsMax.y),
            transform.position.z
        );
    }
}
