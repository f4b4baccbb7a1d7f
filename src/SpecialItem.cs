/*
 * Drives a pooled item that can be grabbed. Each time it activates, it joins the grid and the
 * Y-sort and starts a despawn timer. A hover countdown shows a shaking, breathing sprite and a
 * seconds label, and the Grabbable is told the item is ready once the countdown is done. Claiming
 * the item runs its behaviour once and returns it to the pool. Awake subscribes to the Grabbable a
 * single time. Start and OnEnable run Init, and OnDisable undoes what Init registered.
 */
using System.Collections;
using DG.Tweening;
using Lean.Pool;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(Grabbable))]
public class SpecialItem : MonoBehaviour
{
    public Grabbable grabbable;
    public ItemBehavior ItemBehaviourData;
    [SerializeField] private GameObject hoverText;
    public float despawnDelay = 10f;
    public float hoverDuration = 1f;

    private GameManager gameManager;
    private SpriteRenderer _spriteRenderer;
    private Coroutine _despawnCoroutine;
    private bool _isHovering;
    private float _hoverTimer;
    private GameObject _hoverTextInstance;
    /// <summary>
    /// OnEnable runs before Start on the first activation, so this flag makes that first OnEnable
    /// skip Init and leaves it to Start. Without it, Init would run twice, registering twice and
    /// starting two despawn timers.
    /// </summary>
    private bool _firstSpawn = true;
    /// <summary>
    /// Holds the behaviour set in the inspector, because OnClaimed nulls ItemBehaviourData and each
    /// reuse from the pool must restore it.
    /// </summary>
    private ItemBehavior _defaultBehaviour;

    private const float _hoverShakeAngle = 6f;
    private const float _hoverShakeSpeed = 22f;
    private const float _hoverBreatheScale = 0.03f;
    private const float _hoverBreatheSpeed = 8f;
    private const float _hoverPopYScale = 0.8f;
    private const float _hoverPopDuration = 0.25f;

    /// <summary>
    /// Counts down from _hoverPopDuration once hovering starts and adds a vertical stretch while
    /// above zero.
    /// </summary>
    private float _hoverPopTimer;


    private void Awake()
    {
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();

        if (grabbable == null)
            grabbable = GetComponent<Grabbable>();
        _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        _defaultBehaviour = ItemBehaviourData;

        grabbable.OnClaimed += OnClaimed;
        grabbable.OnHoverStarted += OnHoverStarted;
        grabbable.OnHoverStopped += OnHoverStopped;
        // Hands the Grabbable this item's own readiness check, which is based on the accumulated
        // hover time.
        grabbable.IsHoverReadyDelegate = IsHoverReady;
    }

    private void Start()
    {
        _firstSpawn = false;
        Init();
    }

    private void OnEnable()
    {
        if (_firstSpawn) return;

        Init();
    }

    private void Init()
    {
        // Clears the grab and hover state left over from a previous life in the pool.
        grabbable.mouseClaimed = false;
        grabbable.ClearHover();
        grabbable.isGrabbable = true;
        _isHovering = false;
        _hoverTimer = 0f;
        ItemBehaviourData = _defaultBehaviour;

        DestroyHoverText();
        ResetHoverAnim();

        gameManager.AddToGrid(gameObject);
        gameManager.RegisterYSort(transform, _spriteRenderer, 0);
        // The handle is kept so OnDisable can stop the timer when the item is pooled early.
        _despawnCoroutine = StartCoroutine(DespawnDelay());
    }

    private void Update()
    {
        TickHover();
    }

    private void TickHover()
    {
        if (!_isHovering) return;
        float hoverSpeed = grabbable.SumHoverValues();
        // Hover values speed the countdown but never slow it. With a sum of 2.5 and hoverDuration
        // 1, the item is ready after 0.4s. A sum of 0.3 counts as 1.
        if (hoverSpeed < 1) hoverSpeed = 1f;
        _hoverTimer += Time.deltaTime * hoverSpeed;

        HoverDurationText();
        TickHoverAnim();
    }

    private void HoverDurationText()
    {
        if (hoverText == null) return;

        if (_hoverTextInstance == null)
        {
            Vector3 spawnPosition = transform.position + new Vector3(0, 2, 0);
            // The label is created once per hover session, parented to the item, and tweened from
            // scale 0.1 up to 1.
            _hoverTextInstance = Instantiate(hoverText, spawnPosition, Quaternion.identity, transform);
            _hoverTextInstance.transform.localScale = Vector3.one * 0.1f;
            _hoverTextInstance.transform.DOScale(1,_hoverPopDuration).SetEase(Ease.OutBack);
        }

        float remaining = hoverDuration - _hoverTimer;
        if (remaining < 0f) remaining = 0f;
        // With hoverDuration 1 and a timer of 0.37, the label reads "0.6s". The clamp above keeps
        // it at "0.0s" rather than negative.
        string text = remaining.ToString("0.0");

        TMP_Text[] tmpTexts = _hoverTextInstance.GetComponentsInChildren<TMP_Text>(true);
        foreach (TMP_Text tmp in tmpTexts)
            tmp.text = text + "s";
    }

    private void DestroyHoverText()
    {
        if (_hoverTextInstance == null) return;
        // Kills the scale tween before destroying the label, so the tween does not keep targeting
        // a destroyed transform.
        _hoverTextInstance.transform.DOKill();
        Destroy(_hoverTextInstance);
        _hoverTextInstance = null;
    }

    private void TickHoverAnim()
    {
        if (_spriteRenderer == null) return;

        Transform t = _spriteRenderer.transform;
        int count = grabbable.EntitiesHoverCount;
        // The shake and breathe frequency scales with the number of hovering entities. Three
        // entities oscillate three times as fast, and zero still counts as one.
        if (count < 1) count = 1;
        float speedMul = count;
        float angle = Mathf.Sin(Time.time * _hoverShakeSpeed * speedMul) * _hoverShakeAngle;
        t.localRotation = Quaternion.Euler(0f, 0f, angle);

        float scale = 1f + Mathf.Sin(Time.time * _hoverBreatheSpeed * speedMul) * _hoverBreatheScale;

        float yPop = 0f;
        if (_hoverPopTimer > 0f)
        {
            _hoverPopTimer -= Time.deltaTime;
            if (_hoverPopTimer < 0f) _hoverPopTimer = 0f;
            // t01 falls from 1 to 0, so the extra Y scale starts at 0.8 and fades out over 0.25s.
            // With 0.125s left, it is 0.4.
            float t01 = _hoverPopTimer / _hoverPopDuration;
            yPop = _hoverPopYScale * t01;
        }

        t.localScale = new Vector3(scale, scale + yPop, 1f);
    }

    private void ResetHoverAnim()
    {
        _hoverPopTimer = 0f;
        if (_spriteRenderer == null) return;
        Transform t = _spriteRenderer.transform;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
    }

    private void OnHoverStarted(GameObject entity, float value)
    {
        _isHovering = true;
        _hoverPopTimer = _hoverPopDuration;
    }

    private void OnHoverStopped(GameObject entity, bool empty)
    {
        // Hover ends only when the Grabbable reports that no hovering entity remains.
        if (!empty) return;
        _isHovering = false;
        _hoverTimer = 0f;
        DestroyHoverText();
        ResetHoverAnim();
    }

    private bool IsHoverReady()
    {
        return _hoverTimer >= hoverDuration;
    }

    private void OnClaimed(GameObject claimer)
    {
        if (ItemBehaviourData != null)
        {
            ItemBehavior behavior = ItemBehaviourData;
            // Clearing the field before Execute means any further claim finds null and does not
            // run the behaviour again.
            ItemBehaviourData = null;
            behavior.Execute(gameObject);
        }
        Despawn();
    }

    private void Despawn()
    {
        // Skips the despawn when the item is already inactive, so a late claim cannot hand an
        // already-pooled object back a second time.
        if (!gameObject.activeInHierarchy) return;
        LeanPool.Despawn(gameObject, 0f);
    }

    IEnumerator DespawnDelay()
    {
        yield return new WaitForSeconds(despawnDelay);
        Despawn();
    }

    private void OnDisable()
    {
        if (gameManager == null) return;
        if (_despawnCoroutine != null)
        {
            StopCoroutine(_despawnCoroutine);
            _despawnCoroutine = null;
        }
        gameManager.RemoveFromGrid(gameObject);
        gameManager.UnregisterYSort(_spriteRenderer);
        // Mirrors Init in reverse, so the item cannot be grabbed while it sits in the pool.
        grabbable.isGrabbable = false;
        grabbable.mouseClaimed = false;
        grabbable.ClearHover();

        _isHovering = false;
        _hoverTimer = 0f;
        DestroyHoverText();
        ResetHoverAnim();
    }

    private void OnDestroy()
    {
        // Unsubscribing happens only here, because the Awake subscriptions are meant to survive
        // every trip through the pool.
        if (grabbable != null)
        {
            grabbable.OnClaimed -= OnClaimed;
            grabbable.OnHoverStarted -= OnHoverStarted;
            grabbable.OnHoverStopped -= OnHoverStopped;
        }
    }
}
