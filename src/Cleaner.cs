/*
 * Moves a collector toward the nearest item in the GameManager's shared workersItem list, grabs it
 * on trigger contact, and walks off once full. Move picks a new target when the old one is gone.
 * OnTriggerStay2D starts DelayAnimation, which after 0.2 s removes the item from the shared list,
 * destroys it, counts it and schedules Clean through CleanLoop. Clean keeps polling every 0.1 s
 * while no item is found.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Cleaner : MonoBehaviour
{
    [SerializeField] private Animator _animator;
    [SerializeField] private int maxStorage = 10;
    [SerializeField] private float speed;
    private GameManager _gameManager;

    public GameObject closestItem;

    Vector3 currentPos;
    Vector3 lastPos;
    Vector3 posDelta;
    private SpriteRenderer _spriteRenderer;

    /// <summary>
    /// Set during the 0.2 s grab delay so movement pauses and contact does not start a second grab
    /// coroutine.
    /// </summary>
    private bool _isGrabbing;
    
    private int storage;
    private bool _leaving;
    private Vector3 _exitPoint;
    void Start()
    {
        _spriteRenderer = GetComponent<SpriteRenderer>();
        _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        Clean();
    }
    void Update()
    {
        Move();
        FlipSprite();
    }
    void Clean()
    {
        closestItem = FindClosestItem();

        if (closestItem == null)
        {
            StartCoroutine(CleanLoop());
        }
    }
    void Move()
    {
        // The target may be gone (another cleaner ate it); then the nearest item is sought again.
        if (closestItem == null && !_isGrabbing) closestItem = FindClosestItem();
        if (closestItem == null) return;

        if (storage < maxStorage)
        {
            if (_isGrabbing) return;
            Vector3 pos = Vector3.MoveTowards(transform.position, closestItem.transform.position, speed * Time.deltaTime);
            transform.position = pos;
        }
        else 
        {
            // Once storage is full it walks off along +x instead of collecting, to a point 50 units
            // right of where it filled up, and is removed there.
            if (!_leaving)
            {
                _leaving = true;
                _exitPoint = transform.position + new Vector3(50, 0, 0);
            }
            Vector3 pos = Vector3.MoveTowards(transform.position, _exitPoint, speed * Time.deltaTime);
            transform.position = pos;
            float distanceFrame = Vector3.Distance(transform.position, _exitPoint);
            if (distanceFrame <= 1)
            {
                Destroy(gameObject);
            }
        }
    }
    void OnTriggerStay2D(Collider2D collision)
    {
        // Compares the collider's root object, so a collider on a child of the target item still
        // counts as touching it.
        if (collision.transform.root.gameObject == closestItem)
        {
            if (_isGrabbing) return;
            StartCoroutine(DelayAnimation());
        }
    }

    IEnumerator DelayAnimation()
    {
        print("animation");
        _isGrabbing = true;
        _animator.SetTrigger("Grab");
        yield return new WaitForSeconds(0.2f);
        // Removing the item from the shared list keeps FindClosestItem, in this cleaner and any
        // other, from choosing it again.
        _gameManager.workersItem.Remove(closestItem);
        Destroy(closestItem);
        StartCoroutine(CleanLoop());
        _isGrabbing = false;
        // When storage reaches maxStorage, Move stops collecting and switches to the leaving
        // branch.
        storage++;
    }
    void FlipSprite()
    {
        currentPos = transform.position;
        posDelta = currentPos - lastPos;

        // With no horizontal movement this frame, neither branch runs and the current facing is
        // kept.
        if(posDelta.x < 0)
        {
            _spriteRenderer.transform.rotation = Quaternion.Euler(0f, 180f, 0f);

        }
        if (posDelta.x > 0)
        {
            _spriteRenderer.transform.rotation = Quaternion.Euler(0f,0f,0f);
        }
        lastPos = transform.position;
    }
    IEnumerator CleanLoop()
    {
        yield return new WaitForSeconds(0.1f);
        Clean();
    }
    GameObject FindClosestItem()
    {
        // Only items within 100 units are found. Because the test is <=, a tie goes to the later
        // item; with two items both 30 units away, the second is chosen.
        float closestDistance = 100f;
        GameObject closestItem = null;

        foreach (GameObject item in _gameManager.workersItem)
        {
            float distance = Vector3.Distance(transform.position, item.transform.position);

            if (distance <= closestDistance)
            {
                closestDistance = distance;
                closestItem = item;
            }
        }
        return closestItem;
    }

}
