/*
 * Moves a generator sprite back and forth along x and produces pooled items on a timer that
 * outside code advances through TickSpawn and TickMovement. Spawns are not created at once: each
 * is handed to GeneratorManager.EnqueueItemSpawn, and SpawnOneItemQueued creates, launches and
 * decorates the item. Start must run first: it caches components, picks the direction and speed,
 * and turns on spawning only if a prefab and a positive interval are set. Static counters shared
 * by all generators cap woosh sounds at 5 and spawn feedbacks at 8 per frame. Visibility follows
 * the sea, skill tree and hide-generators events.
 */
using DG.Tweening;
using Lean.Pool;
using UnityEngine;
using MoreMountains.Feedbacks;
public class Generator : MonoBehaviour
{
    public GameObject itemPrefab;
    public float spawnInterval = 1f;
    [SerializeField] private float speed = 1f;
    [SerializeField] private float duration = 1f;
    private float randomSpeed;
    [SerializeField] private MMF_Player itemSpawnFeedback;
    private GameManager gameManager;
    [SerializeField] private Animator animatorSprite;
    /// <summary>
    /// X bounds past which CheckMoveLimits reverses the direction of travel.
    /// </summary>
    private float MoveLimitForward = 11f;
    private float MoveLimitBackwards = -18.5f;
    public Vector3 moveDirection;
    private SpriteRenderer _spriteRenderer;
    private PixelArtShadow _pixelArtShadow;
    private int itemId;
    private Vector3 camOrigin;
    [SerializeField] private GameObject cracking;
    [SerializeField] private ParticleSystem generatorParticle;

    [SerializeField] private GameObject generatorTarget;
    [SerializeField] private AudioSource groundSound;
    [SerializeField] private AudioSource groundSound2;
    [SerializeField] private AudioSource wooshSound;
    [SerializeField] private bool isSuperPollution = false;
    [SerializeField] private int superPollutionId = 0;
    [SerializeField] private float superPollutionSpawnInterval = 2f;
    [SerializeField] private ItemBehavior SuperPollutionItemBehavior;
    /// <summary>
    /// Woosh clips playing across every generator; BounceY starts a new one only while this is
    /// below 5.
    /// </summary>
    private static int activeWooshCount;
    /// <summary>
    /// This generator's share of activeWooshCount, so OnDestroy can remove exactly what it added.
    /// </summary>
    private int _wooshesPlaying;

    /// <summary>
    /// Stays false unless Start passes its prefab and interval checks, so TickSpawn does nothing
    /// for a misconfigured generator.
    /// </summary>
    private bool _spawnEnabled;
    /// <summary>
    /// Scaled time gathered since the last spawn; an item spawns once it reaches _spawnTarget.
    /// </summary>
    private float _spawnProgress;
    private float _spawnTarget;

    /// <summary>
    /// Per-frame budget shared by every generator; _feedbackFrame records which frame
    /// _feedbackCount belongs to.
    /// </summary>
    private static int _feedbackCount;
    private static int _feedbackFrame = -1;
    private const int MaxSpawnFeedbacksPerFrame = 8;

    void Start()
    {
        _spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        _pixelArtShadow = GetComponentInChildren<PixelArtShadow>();
        var gameManagerObj = GameObject.FindGameObjectWithTag("GameManager");
        if (gameManagerObj != null)
        {
            gameManager = gameManagerObj.GetComponent<GameManager>();
        }

        // The bool these events pass is ignored; ApplySeaVisibility reads the current static state
        // itself. The call that follows sets the starting visibility.
        SeaManager.OnSeaToggled += ApplySeaVisibility;
        SkillTreeManager.OnSkillTreeToggled += ApplySeaVisibility;
        GameManager.OnHideGeneratorsToggled += ApplyVisibilityNoArg;
        ApplySeaVisibility(SeaManager.AtSea);



        // Captured once so the camera shake in BounceY can snap the camera back to this position.
        camOrigin = Camera.main.transform.position;
        // A 50% chance to start moving left, with the sprite flipped to match.
        bool flip = Random.value < 0.5f;
        moveDirection = flip ? -transform.right : transform.right;
        _spriteRenderer.flipX = flip;
        // A per-generator speed; with speed 1 it falls between 0.5 and 2.
        randomSpeed = Random.Range(speed / 2, speed * 2);
        // Cached id used for fire-rate and item-data lookups; -1 when no prefab is set.
        itemId = itemPrefab != null ? itemPrefab.GetComponent<Item>().id : -1;
        // Lower objects draw in front: y 2.5 gives 5000 - 250 = 4750, and y -1 gives 5100.
        _spriteRenderer.sortingOrder = 5000 - Mathf.RoundToInt(transform.position.y * 100f);

        // Returning here also skips RegisterSuperPollution.
        if (itemPrefab == null)
        {
            Debug.LogWarning("Generator: No item prefab assigned.", this);
            return;
        }

        if (spawnInterval <= 0)
        {
            Debug.LogWarning("Generator: Spawn interval must be greater than 0.", this);
            return;
        }

        // The first spawn gets a short random delay so generators do not all fire together; for
        // normal generators it does not depend on spawnInterval.
        if (!isSuperPollution)
            _spawnTarget = Random.Range(0f, 1.5f);
        else
            _spawnTarget = Random.Range(0f, superPollutionSpawnInterval);
        _spawnProgress = 0f;
        _spawnEnabled = true;
        RegisterSuperPollution();
    }

    private void RegisterSuperPollution()
    {
        if (!isSuperPollution)
            return;
        if (gameManager == null)
            return;
        // Writes this object at superPollutionId, replacing whatever was stored under that id.
        gameManager.AllSuperPollution[superPollutionId] = gameObject;
    }

    private void ApplyVisibilityNoArg()
    {
        ApplySeaVisibility(SeaManager.AtSea);
    }

    private void ApplySeaVisibility(bool a)
    {
        // Hidden while at sea, while the skill tree is open, or while the manager's HideGenerators
        // flag is set.
        bool hide = SeaManager.AtSea || SkillTreeManager.SkillTreeOpen;
        if (gameManager != null && gameManager.HideGenerators)
            hide = true;
        if (_spriteRenderer != null)
            _spriteRenderer.enabled = !hide;
        if (_pixelArtShadow != null)
            _pixelArtShadow.SetShadowVisible(!hide);
        if (animatorSprite != null)
            animatorSprite.enabled = !hide;
    }

    /// <summary>
    /// Static events would otherwise keep calling into a destroyed generator, and its woosh
    /// coroutines, stopped with it, would never release the shared woosh count.
    /// </summary>
    private void OnDestroy()
    {
        SeaManager.OnSeaToggled -= ApplySeaVisibility;
        SkillTreeManager.OnSkillTreeToggled -= ApplySeaVisibility;
        GameManager.OnHideGeneratorsToggled -= ApplyVisibilityNoArg;
        activeWooshCount -= _wooshesPlaying;
    }
    /// <summary>
    /// Places the generator 25 units above its spot and tweens it down over Random.Range(duration,
    /// 1) seconds; with the default 0.5 that is 0.5 to 1 s. A pooled target marker sits at the
    /// landing point and follows the generator's x during the fall. Landing removes the marker and
    /// plays the shake, crack, sounds and particles.
    /// </summary>
    public void BounceY(float duration = 0.5f)
    {
        Vector3 origin = transform.position;
        GameObject target = null;
        Coroutine trackCoroutine = null;
        if (generatorTarget != null)
        {
            target = LeanPool.Spawn(generatorTarget, origin, Quaternion.identity);
            trackCoroutine = StartCoroutine(TrackTargetX(target, origin.y));

            
        }
        if (activeWooshCount < 5)
            StartCoroutine(PlayWoosh());
        Vector3 targetPos = origin + new Vector3(0, 25, 0);
        transform.position = targetPos;
        transform.DOMoveY(targetPos.y - 25f, Random.Range(duration, 1f)).SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                if (trackCoroutine != null) StopCoroutine(trackCoroutine);
                if (target != null) LeanPool.Despawn(target);

                // The completion callback resets the camera to camOrigin, so any camera move made
                // since Start is undone as well.
                Camera.main.DOShakePosition(0.3f, 0.15f, 10, 90, true).OnComplete(() =>
                {
                    Camera.main.transform.position = camOrigin;
                });

                if (cracking != null)
                {
                    Quaternion randomRotation = Quaternion.Euler(0f, 0f, Random.Range(0f, 360f));
                    GameObject crack = LeanPool.Spawn(cracking, transform.position + new Vector3(0, -0.5f), randomRotation);

                    SpriteRenderer sr = crack.GetComponent<SpriteRenderer>();
                    // A pooled crack can come back already faded by an earlier DOFade, so alpha is
                    // set to 1 before it fades out over 2 s and is despawned.
                    sr.color = new Color(sr.color.r, sr.color.g, sr.color.b, 1f); // reset alpha
                    sr.DOFade(0f, 2f).OnComplete(() =>
                    {
                        LeanPool.Despawn(crack);
                    });
                    // The ground sounds play only inside this block, so they are silent when no
                    // crack prefab is set.
                    groundSound.pitch = Random.Range(0.8f, 1.0f);
                    groundSound.Play();
                    groundSound2.Play();
                }

                if (generatorParticle != null)
                {
                    // Instantiated rather than pooled, and destroyed 2 s later.
                    ParticleSystem ps = Instantiate(generatorParticle, transform.position, Quaternion.identity);
                    ps.Play();

                    Destroy(ps.gameObject, 2f);
                }
                // Sorting order is recomputed from the landing y.
                _spriteRenderer.sortingOrder = 5000 - Mathf.RoundToInt(transform.position.y * 100f);
            });
    }

    /// <summary>
    /// Holds both counters up for one clip length so the cap in BounceY sees sounds that are still
    /// playing.
    /// </summary>
    private System.Collections.IEnumerator PlayWoosh()
    {
        activeWooshCount++;
        _wooshesPlaying++;
        wooshSound.Play();
        yield return new WaitForSeconds(wooshSound.clip.length);
        activeWooshCount--;
        _wooshesPlaying--;
    }

    /// <summary>
    /// Pins the marker to the generator's x at the starting y each frame; BounceY's completion
    /// callback ends the loop with StopCoroutine.
    /// </summary>
    private System.Collections.IEnumerator TrackTargetX(GameObject target, float fixedY)
    {
        while (target != null)
        {
            Vector3 pos = target.transform.position;
            pos.x = transform.position.x;
            pos.y = fixedY;
            target.transform.position = pos;
            yield return null;
        }
    }
    public Item GetItemComponent()
    {
        return itemPrefab.GetComponent<Item>();
    }

    /// <summary>
    /// Example for a normal generator: deltaTime 0.02, divider 2 and multiplier 1.5 add 0.06 per
    /// tick, so a target of 1.0 is reached in 17 ticks. Super-pollution ignores the divider.
    /// </summary>
    public void TickSpawn(float deltaTime)
    {
        if (!_spawnEnabled)
            return;

        // No progress builds up while GeneratorManager is restoring.
        if (GeneratorManager.IsRestoring)
            return;

        float fireRateDivider = 1f;
        float speedMultiplier = 1f;
        if (gameManager != null)
        {
            fireRateDivider = gameManager.GetFireRateDivider(itemId);
            speedMultiplier = gameManager.GeneratorSpeedMultiplier;
        }

        if (!isSuperPollution)
            _spawnProgress += deltaTime * fireRateDivider * speedMultiplier;
        else
            _spawnProgress += deltaTime * speedMultiplier;

        if (_spawnProgress < _spawnTarget)
            return;

        // Overshoot past the target is dropped. The next target is spawnInterval times 0.8 to 1.2,
        // so 1 s becomes 0.8 to 1.2 s; super-pollution uses its fixed interval.
        _spawnProgress = 0f;
        SpawnItem();
        if (!isSuperPollution)
            _spawnTarget = spawnInterval * Random.Range(0.8f, 1.2f);
        else
            _spawnTarget = superPollutionSpawnInterval;
    }

    private void SpawnItem()
    {
        int spawnCount = 1;
        int itemDataIndex = gameManager != null ? gameManager.GetItemData(itemId) : -1;
        // Random.Range(0, 100) returns an int from 0 to 99, so a duplicatePercent of 25 matches 25
        // of the 100 values and doubles the spawn 25% of the time.
        if (itemDataIndex != -1 && gameManager.itemDatas[itemDataIndex].duplicatePercent > 0 && Random.Range(0, 100) < gameManager.itemDatas[itemDataIndex].duplicatePercent)
        {
            spawnCount = 2;
        }

        if (spawnCount == 1)
        {
            GeneratorManager.EnqueueItemSpawn(this);
        }
        else
        {
            // Two items are queued 0.04 s apart rather than in the same frame.
            StartCoroutine(SpawnItemsDelayed(spawnCount));
        }
    }
    private const float spawnSpreadDelay = 0.04f;
    private System.Collections.IEnumerator SpawnItemsDelayed(int spawnCount)
    {
        for (int i = 0; i < spawnCount; i++)
        {
            GeneratorManager.EnqueueItemSpawn(this);
            yield return new WaitForSeconds(spawnSpreadDelay);
        }
    }

    public void SpawnOneItemQueued()
    {
        // The item appears at the generator's position, and MoveToPos launches it along an arc.
        GameObject obj = LeanPool.Spawn(itemPrefab, transform.position, Unity.Mathematics.quaternion.identity);
        Item item = obj.GetComponent<Item>();
        item.isSuperPollution = isSuperPollution;
        GameStats.TrashProducedByGenerators++;
        MoveToPos(item);
        // Feedback is skipped once eight spawns have played it this frame.
        if (CanPlaySpawnFeedback())
            itemSpawnFeedback.PlayFeedbacks();
        gameManager.TryApplyGumToItem(item);

        if (isSuperPollution && SuperPollutionItemBehavior != null)
        {
            // OnSpawn behaviours run immediately on spawn; any other timing is stored on the
            // item to run later.
            if (SuperPollutionItemBehavior.executionTiming == ItemBehaviorExecution.OnSpawn)
            {
                SuperPollutionItemBehavior.Execute(obj);
            }
            else
            {
                item.ItemBehaviourData = SuperPollutionItemBehavior;
            }
        }
    }

    private static bool CanPlaySpawnFeedback()
    {
        // The first call in a new frame resets the shared count.
        if (_feedbackFrame != Time.frameCount)
        {
            _feedbackFrame = Time.frameCount;
            _feedbackCount = 0;
        }
        if (_feedbackCount >= MaxSpawnFeedbacksPerFrame)
            return false;
        _feedbackCount++;
        return true;
    }

    private void MoveToPos(Item item)
    {
        // Random launch vector with x from -1 to 1 and height from 2 to 7.5. The int range 345 to
        // 375 excludes 375, so the visual rotation is 345 to 374.
        float height = Random.Range(2f, 7.5f);
        float xDir = Random.Range(-1f, 1f);

        float forwardSpeed = item.LaunchNoPhysics(new Vector2(xDir, height));
        item.ConfigureArcVisualRotation(Random.Range(345, 375), forwardSpeed);
    }

    public void TickMovement()
    {
        float fireRateDivider = gameManager != null ? gameManager.GetFireRateDivider(itemId) : 1f;
        float speedMultiplier = gameManager != null ? gameManager.GeneratorSpeedMultiplier : 1f;
        // Moves a fixed step per call with no deltaTime. Example: randomSpeed 1, divider 2 and
        // multiplier 1 give 0.1 * 1.5 = 0.15 units per call.
        transform.position += moveDirection * randomSpeed / 10 * (1 + fireRateDivider / 4) * speedMultiplier;
        CheckMoveLimits();
    }

    private void CheckMoveLimits()
    {
        float x = transform.position.x;
        bool movingForward = moveDirection.x > 0;

        // Direction reverses only when moving toward the limit that was crossed, so a generator
        // still outside the bounds after turning does not flip again.
        if (movingForward && x > MoveLimitForward)
        {
            moveDirection = -transform.right;
            _spriteRenderer.flipX = true;
        }
        else if (!movingForward && x < MoveLimitBackwards)
        {
            moveDirection = transform.right;
            _spriteRenderer.flipX = false;
        }
    }
}
