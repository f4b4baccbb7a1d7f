/*
 * Takes trash items into a bin, pays their money at once and counts their size until the bin is
 * full, then sends a recycle car that drives in, empties the counters and drives off. AddTrash is
 * the main entry. It claims each item, adds money and gum, and starts a flight toward the bin.
 * CheckTrashFilled compares trashCount with maxTrashCount and triggers RecycleCar, whose tween
 * sequence resets the counters when the car arrives. Money and gum popups are spawned from pools
 * and tracked in static lists shared by every Bin, each capped at 100 at a time. Gum popups are
 * merged into one popup when too many are active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Lean.Pool;
using MoreMountains.Feedbacks;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;

/// <summary>
/// Keeps the fill state of one bin and runs its car cycle. The popup lists below are static, so
/// several bins share one popup budget.
/// </summary>
public class Bin : MonoBehaviour
{
    /// <summary>
    /// Number of GiveGum calls in RecycledBubbleGumSteps. Each call grants the full amount, so 20
    /// gum becomes 3 × 20 = 60.
    /// </summary>
    private int BubbleGumCarMultiplier = 3;
    /// <summary>
    /// Frame of the last sell sound and open feedback, so a batch of items landing in one frame
    /// plays them only once.
    /// </summary>
    private int _lastSellPresentationFrame = -1;

    /// <summary>
    /// Frame of the last gum sound in GiveGum, which limits that sound to one play per frame.
    /// </summary>
    private int _lastGumSoundFrame = -1;
    /// <summary>
    /// Items added by ItemToBin and removed by RemoveFromFlight. A HashSet ignores an item added
    /// twice.
    /// </summary>
    private HashSet<GameObject> _itemsInFlight = new HashSet<GameObject>();
    public int ItemsInFlightCount => _itemsInFlight.Count;

    /// <summary>
    /// Overwritten from GameManager.BinStorage in Start, in Update and on upgrade, so a value set
    /// here holds only until Start.
    /// </summary>
    public int maxTrashCount = 10;
    /// <summary>
    /// Sum of ItemSizeInBin for items taken since the last emptying. It can pass maxTrashCount,
    /// because the check runs after each addition.
    /// </summary>
    public int trashCount = 0;
    /// <summary>
    /// Money of the current load, copied to the car in RecycleCar and zeroed when the car empties
    /// the bin.
    /// </summary>
    public double trashValue;
    /// <summary>
    /// Gum gained since RecycledBubbleGum last ran. It is zeroed only there, not when the car
    /// empties the bin.
    /// </summary>
    public double gainedGum;
    /// <summary>
    /// Gum of the current load, handed to the car like trashValue and zeroed in the same emptying
    /// callback.
    /// </summary>
    public double AccumulatedGum;

    public float durationTrashEmptying = 5f;
    public float carExitSpeed = 5f;

    /// <summary>
    /// These colors tint only texts[0] of a popup, and the popup keeps its original alpha.
    /// </summary>
    [SerializeField] private Color goldenGainColor = new Color(1f, 0.84f, 0f, 1f);
    [SerializeField] private Color diamondGainColor = new Color(0.4f, 0.9f, 1f, 1f);
    [SerializeField] private Color superTrashGainColor = new Color(0.4f, 1f, 0.2f, 1f);
    [SerializeField] private Color gumColorTier1 = new Color(1f, 0.55f, 0f, 1f);
    [SerializeField] private Color gumColorTier2 = new Color(1f, 0.55f, 0f, 1f);
    [SerializeField] private Color gumColorTier3 = new Color(1f, 0.55f, 0f, 1f);

    /// <summary>
    /// While true, CheckTrashFilled does not call RecycleCar and BarAnimation advances the progress
    /// bar.
    /// </summary>
    private bool _isEmptying = false;
    [SerializeField] private UIDocument _progressBar;
    private ProgressBar bar;
    private float _timerBar;

    [SerializeField] private GameObject recycleCar;
    /// <summary>
    /// Allows one car per bin at a time. It is set when a car spawns and cleared in the car's
    /// emptying callback.
    /// </summary>
    public bool _SpawnedRecycle = false;
    [SerializeField] private Animator _binAnimator;
    public MMF_Player openFeedback;

    public AudioSource recycledSound;
    [SerializeField] private TMP_FontAsset tMP_FontAsset;
    public AudioSource sellSound;
    public AudioSource diamondSound;

    private GameManager _gameManager;
    [SerializeField] private GameObject textGainFeedback;
    [SerializeField] private GameObject textGainGum;
    [SerializeField] private AudioSource gumSound;
    [SerializeField] private GameObject bubbleGumCar;
    [SerializeField] private float explosionSpawnInterval = 0.15f;
    /// <summary>
    /// Popups ordered oldest first, so index 0 or the first unprotected entry is the one evicted
    /// when the cap is reached.
    /// </summary>
    private static readonly List<GainText> _activePopups = new List<GainText>();
    private static readonly List<GainText> _activeGumPopups = new List<GainText>();
    private MMF_Player carFeedback;
    public bool disablePopUps = false;
    public bool disableGumPopUps = false;
    private const int MaxConcurrentPopups = 100;
    private const int MaxConcurrentGumPopups = 100;
    /// <summary>
    /// Horizontal random spread for popups shown through bypassSeaHide. Other popups use ±0.25.
    /// </summary>
    private const float _seaPopupXSpread = 1f;
    /// <summary>
    /// Set by any explosive item taken into the bin and consumed by the next MoveRecycleCar. Only
    /// the last explosive behaviour seen is kept.
    /// </summary>
    private bool _hasExplosiveTrash;
    private ItemExplodes _explosiveBehaviour;
    /// <summary>
    /// One cached wait, reused for every gum step.
    /// </summary>
    private readonly WaitForSeconds _gumStepInterval = new WaitForSeconds(0.2f);
    /// <summary>
    /// Once more than 50 gum popups are active, or while a batch is open, gum amounts are summed
    /// for 0.05 s and shown as one popup.
    /// </summary>
    private const float GumPopupBatchWindow = 0.05f;
    private const int GumPopupBatchThreshold = 50;
    /// <summary>
    /// Pending batch state, written by gumFeedback and read and cleared by FlushGumBatch.
    /// </summary>
    private double _pendingGumAmount;
    private Vector3 _pendingGumPos;
    private GameObject _pendingGumText;
    private bool _gumBatchActive;

    /// <summary>
    /// Looks up the progress bar only once. The GameManager must exist with its tag before enable,
    /// or the GetComponent call fails.
    /// </summary>
    private void OnEnable()
    {
        if (bar == null && _progressBar != null)
        {
            bar = _progressBar.rootVisualElement.Q<ProgressBar>("bar");
        }

        _gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GameManager>();
        SkillTreeManager.OnUpgraded += BinUpgrade;
    }

    /// <summary>
    /// Resets the batch flag so gum amounts don't keep queuing into a batch that no running
    /// FlushGumBatch will flush.
    /// </summary>
    private void OnDisable()
    {
        SkillTreeManager.OnUpgraded -= BinUpgrade;
        _pendingGumAmount = 0;
        _pendingGumText = null;
        _gumBatchActive = false;
    }

    /// <summary>
    /// Reads capacity once GameManager has been found in OnEnable, then applies any skin override.
    /// </summary>
    private void Start()
    {
        maxTrashCount = _gameManager.BinStorage;

        if (_gameManager.BinSkinOverride != null)
        {
            ApplyBinSkin(_gameManager.BinSkinOverride);
        }
    }

    /// <summary>
    /// Leaves the current controller in place when either the animator or the new controller is
    /// null.
    /// </summary>
    public void ApplyBinSkin(RuntimeAnimatorController controller)
    {
        if (_binAnimator == null)
        {
            return;
        }

        if (controller == null)
        {
            return;
        }

        _binAnimator.runtimeAnimatorController = controller;
    }

    /// <summary>
    /// Unsubscribes again. Removing a handler that is no longer attached changes nothing.
    /// </summary>
    private void OnDestroy()
    {
        SkillTreeManager.OnUpgraded -= BinUpgrade;
    }

    /// <summary>
    /// Re-reads capacity every frame, so any change to BinStorage applies even without an upgrade
    /// event.
    /// </summary>
    void Update()
    {
        maxTrashCount = _gameManager.BinStorage;
    }

    void BinUpgrade(UpgradeState state)
    {
        maxTrashCount = _gameManager.BinStorage;
    }

    /// <summary>
    /// Closes the lid, plays the sell sound and open feedback at most once per frame, and grants
    /// the item's gum. An OnBin behaviour is cleared from the item before Execute, so it cannot run
    /// a second time for the same item.
    /// </summary>
    public void ItemToBinLogic(Item itemComponent)
    {
        _binAnimator.SetBool("isOpen", false);

        if (_lastSellPresentationFrame != Time.frameCount)
        {
            _lastSellPresentationFrame = Time.frameCount;
            if (!SeaManager.AtSea)
            {
                sellSound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
                sellSound.Play();
            }

            PolishFeedback();
        }

        GiveGum(_gameManager.CalculateItemBBGumIncome(itemComponent));

        if (itemComponent.ItemBehaviourData != null &&
            itemComponent.ItemBehaviourData.executionTiming == ItemBehaviorExecution.OnBin)
        {
            ItemBehavior behaviorCopy = itemComponent.ItemBehaviourData;
            itemComponent.ItemBehaviourData = null;
            behaviorCopy.Execute(itemComponent.gameObject);
        }
    }

    /// <summary>
    /// Starts an item's arc into the bin. The control point is 4 units above the item with a random
    /// x offset in ±1, and the spin direction is picked at random. When ReduceTrashAnimation is on,
    /// the sprite is hidden but the flight still runs.
    /// </summary>
    void ItemToBin(GameObject item)
    {
        _itemsInFlight.Add(item);

        Item itemComponent = item.GetComponent<Item>();
        _gameManager.SetMaxYSort(itemComponent.SpriteRenderer);

        if (_gameManager.ReduceTrashAnimation && itemComponent.SpriteRenderer != null)
        {
            itemComponent.SpriteRenderer.enabled = false;
        }

        float xOffset = UnityEngine.Random.Range(-1f, 1f);
        float rotDir = UnityEngine.Random.value > .5 ? 1 : -1;
        Vector3 midPoint = item.transform.position + new Vector3(xOffset, 4f, 0);
        itemComponent.StartBinFlight(midPoint, transform.position, rotDir);
    }

    /// <summary>
    /// Drops the item from the in-flight set and kills any tweens on its transform.
    /// </summary>
    public void RemoveFromFlight(GameObject item)
    {
        _itemsInFlight.Remove(item);
        item.transform.DOKill();
    }

    public void PolishFeedback()
    {
        openFeedback.PlayFeedbacks();
    }

    void PlayDiamondSound()
    {
        if (SeaManager.AtSea)
        {
            return;
        }

        if (diamondSound == null)
        {
            return;
        }

        diamondSound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
        diamondSound.Play();
    }

    /// <summary>
    /// Returns the items that were not taken. If the bin is already full, it releases every item
    /// from its worker and returns a copy of the whole list. Otherwise each valid item is claimed,
    /// paid at once through Recycled and sent flying, and it stops once full. Example: with max 10
    /// and count 8, items of size 1, 2 and 1 take the count to 9, then to 11, then stop, and the
    /// third item is returned.
    /// </summary>
    public List<GameObject> AddTrash(List<GameObject> items, bool isWorker = false, float feedbackOffsetY = 0f)
    {
        List<GameObject> itemsToRemove = new List<GameObject>(items);
        if (CheckTrashFilled())
        {
            foreach (GameObject item in itemsToRemove)
            {
                if (item != null && item.TryGetComponent(out Item invalidItem))
                {
                    invalidItem.grabbable.grabbedByWorker = null;
                }
            }

            return itemsToRemove;
        }

        _binAnimator.SetBool("isOpen", true);


        double moneys = 0;

        // Loops over a copy, because taken items are removed from items inside the loop.
        foreach (GameObject item in itemsToRemove)
        {
            if (item == null)
            {
                continue;
            }

            Item itemComponent = item.GetComponent<Item>();
            // binClaimed keeps an item from being taken twice, by this bin or another. Inactive
            // items are skipped too.
            if (itemComponent == null || itemComponent.binClaimed || !item.activeInHierarchy)
            {
                continue;
            }

            itemComponent.binClaimed = true;
            GameStats.TrashAddedToBin++;
            itemComponent.targetBin = this;
            itemComponent.CancelDestroyTimer();

            if (itemComponent.IsDiamond())
            {
                PlayDiamondSound();
            }

            // An explosive behaviour is not executed here. It is stored for the next car, and the
            // item's copy is cleared.
            if (itemComponent.ItemBehaviourData is ItemExplodes explosiveBehaviour)
            {
                _hasExplosiveTrash = true;
                _explosiveBehaviour = explosiveBehaviour;
                itemComponent.ItemBehaviourData = null;
            }
            else if (itemComponent.ItemBehaviourData != null &&
                     itemComponent.ItemBehaviourData.executionTiming == ItemBehaviorExecution.OnPickedUp)
            {
                ItemBehavior behaviorCopy = itemComponent.ItemBehaviourData;
                itemComponent.ItemBehaviourData = null;
                behaviorCopy.Execute(item);
            }

            double itemMoney = CalculateItemMoney(itemComponent);


            moneys += itemMoney;
            double itemGum = _gameManager.CalculateItemBBGumIncome(itemComponent);
            gainedGum += itemGum;
            AccumulatedGum += itemGum;
            // Only the size counts toward capacity. Money is paid to the GameManager right away,
            // not when the car arrives.
            trashCount += itemComponent.ItemSizeInBin;
            trashValue += itemMoney;

            Recycled(isWorker, itemMoney, item.transform.position, item, feedbackOffsetY);

            items.Remove(item);
            _gameManager.allItems.Remove(item);
            _gameManager.workersItem.Remove(item);
            _gameManager.RemoveFromGrid(item);
            ItemToBin(item);

            // May spawn the car. Items left after the break stay in items and are returned.
            if (CheckTrashFilled())
            {
                break;
            }
        }

        return items;
    }

    /// <summary>
    /// Applies the multipliers one after another. Example: base 10, golden ×5, aura ×2 gives 100.
    /// An item that is both golden and diamond gets both multipliers.
    /// </summary>
    private double CalculateItemMoney(Item itemComponent)
    {
        double itemMoney = _gameManager.CalculateItemIncome(itemComponent.id, itemComponent.moneyValue);
        if (itemComponent.IsGolden())
        {
            itemMoney *= _gameManager.GoldenValueMultiplier;
        }

        if (itemComponent.IsDiamond())
        {
            itemMoney *= _gameManager.DiamondValueMultiplier;
        }

        Worker carriedByBooster = AuraBoostedCarrier(itemComponent);
        if (carriedByBooster != null)
        {
            itemMoney *= carriedByBooster.AuraMoneyMult;
        }

        return itemMoney;
    }

    /// <summary>
    /// False when there is no carrier, the carrier has no Worker, or its id is missing from
    /// workerInfos.
    /// </summary>
    private bool IsCarriedByGoldenWorker(Item itemComponent)
    {
        if (itemComponent.grabbable.grabbedByWorker == null)
        {
            return false;
        }

        if (!itemComponent.grabbable.grabbedByWorker.TryGetComponent(out Worker worker))
        {
            return false;
        }

        if (!_gameManager.workerInfos.TryGetValue(worker.id, out WorkerInfo workerInfo))
        {
            return false;
        }

        return workerInfo.isGolden;
    }

    /// <summary>
    /// Returns the carrying worker only when it is aura boosted, otherwise null.
    /// </summary>
    private Worker AuraBoostedCarrier(Item itemComponent)
    {
        if (itemComponent.grabbable.grabbedByWorker == null)
        {
            return null;
        }

        if (!itemComponent.grabbable.grabbedByWorker.TryGetComponent(out Worker worker))
        {
            return null;
        }

        if (!worker.IsAuraBoosted)
        {
            return null;
        }

        return worker;
    }

    /// <summary>
    /// Adds frame time to the bar only while emptying, so bar must have been found in OnEnable.
    /// </summary>
    private void BarAnimation()
    {
        if (_isEmptying)
        {
            _timerBar += Time.deltaTime;
            bar.value = _timerBar;
        }
    }

    /// <summary>
    /// HalfFilled uses integer division, so with a max of 9 the half mark is 4. The two flags are
    /// exclusive: a full bin shows Filled only.
    /// </summary>
    private void UpdateFillAnimator()
    {
        bool filled = trashCount >= maxTrashCount;
        bool halfFilled = trashCount >= maxTrashCount / 2;

        _binAnimator.SetBool("Filled", filled);
        _binAnimator.SetBool("HalfFilled", halfFilled && !filled);
    }

    /// <summary>
    /// Also refreshes the animator and, when full and not emptying, spawns a car. Calling it is not
    /// free of side effects.
    /// </summary>
    public bool CheckTrashFilled()
    {
        UpdateFillAnimator();
        if (trashCount >= maxTrashCount)
        {
            if (!_isEmptying)
            {
                RecycleCar();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Spawns the car 30 units to the left, with y between 2 and 1.5 below the bin. It passes the
    /// load's money and gum to the car, then moves it. Sorting follows y: a car at y −1.8 gets
    /// 10000 + 180 = 10180, so lower cars draw in front.
    /// </summary>
    void RecycleCar()
    {
        if (_SpawnedRecycle)
        {
            return;
        }

        float yOffset = UnityEngine.Random.Range(0f, 0.5f);
        Vector3 startingPos = new Vector3(-30, -2 + yOffset, 0);
        bool isGumCar = _gameManager.CheckBubblegumCar();
        GameObject carPrefab = recycleCar;
        if (isGumCar)
        {
            carPrefab = bubbleGumCar;
        }

        GameObject currentRecycleCar = LeanPool.Spawn(carPrefab, transform.position + startingPos, quaternion.identity);
        currentRecycleCar.transform.DOKill();
        {
            if (currentRecycleCar.TryGetComponent(out RecycleCar car))
            {
                car.trashValue = trashValue;
                car.gumValue = AccumulatedGum;
            }
        }

        MoveRecycleCar(currentRecycleCar, isGumCar);
        currentRecycleCar.GetComponentInChildren<SpriteRenderer>().sortingOrder =
            Mathf.FloorToInt(10000 - currentRecycleCar.transform.position.y * 100); //give car y-based sortingOrder
        _SpawnedRecycle = true;
    }

    void MoveRecycleCar(GameObject car, bool isGumCar = false)
    {
        // Takes the explosive state and clears it, so a later car does not inherit it.
        bool isExplosive = _hasExplosiveTrash;
        ItemExplodes explosiveBehaviour = _explosiveBehaviour;
        _hasExplosiveTrash = false;
        _explosiveBehaviour = null;

        Sequence sequence = DOTween.Sequence().SetTarget(car.transform);
        carFeedback = car.GetComponentInChildren<MMF_Player>();
        Animator carAnimator = car.GetComponent<Animator>();
        carAnimator.SetBool("Driving", true);

        // Despite its name, this value multiplies speed, and it divides every duration below.
        float speedMultiplier = _gameManager.recycleCarSpeedDivider;
        if (isExplosive && explosiveBehaviour != null)
        {
            speedMultiplier *= explosiveBehaviour.EffectiveRecycleCarSpeedMultiplier;
        }

        // Example: 5 s of emptying at speed 2 gives 2.5 s, and the drive in lasts 2.25 s.
        float timeToApproach = durationTrashEmptying / speedMultiplier;

        sequence.Append(car.transform.DOMoveX(transform.position.x, timeToApproach - .25f).SetEase(Ease.OutQuad));

        sequence.AppendCallback(() =>
        {
            carAnimator.SetBool("Driving", false);
        });
        sequence.AppendInterval(.5f / speedMultiplier);
        // The counters reset only here, after the stop. Until then the bin stays full and AddTrash
        // rejects new items.
        sequence.AppendCallback(() =>
        {
            carAnimator.SetBool("Driving", true);
            // Clearing the flag lets the next fill spawn a new car while this one is still driving
            // away.
            _SpawnedRecycle = false;
            trashCount = 0;
            trashValue = 0d;
            AccumulatedGum = 0d;
            UpdateFillAnimator();

            if (!SeaManager.AtSea)
            {
                recycledSound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
                recycledSound.Play();
            }

            openFeedback.PlayFeedbacks();
            carFeedback.PlayFeedbacks();

            if (isExplosive && explosiveBehaviour != null)
            {
                StartCoroutine(SpawnCarExplosions(car, explosiveBehaviour));
            }
        });
        // The exit runs as coroutines on this bin, so they stop if the bin's GameObject is
        // deactivated.
        sequence.AppendCallback(() =>
        {
            StartCoroutine(MoveCarConstant(car, speedMultiplier));
            StartCoroutine(MoveCarOffsetY(car, speedMultiplier));
        });
        sequence.Play();
    }

    /// <summary>
    /// Spawns an explosion at the car every explosionSpawnInterval until the car is destroyed or
    /// despawned.
    /// </summary>
    IEnumerator SpawnCarExplosions(GameObject car, ItemExplodes explosiveBehaviour)
    {
        WaitForSeconds wait = new WaitForSeconds(explosionSpawnInterval);
        while (car != null && car.activeInHierarchy)
        {
            explosiveBehaviour.SpawnExplosion(car.transform.position);
            yield return wait;
        }
    }

    /// <summary>
    /// Drives right for 10 s at carExitSpeed × speed × jitter of 0.75 to 1.25. Example: 5 × 1 × 1
    /// covers 50 units. It then despawns the car unless the car is already inactive.
    /// </summary>
    IEnumerator MoveCarConstant(GameObject car, float speedMultiplier)
    {
        float jitter = UnityEngine.Random.Range(0.75f, 1.25f);
        float elapsed = 0f;
        while (elapsed < 10f)
        {
            if (car == null || !car.activeInHierarchy)
            {
                yield break;
            }

            car.transform.position += Vector3.right * carExitSpeed * speedMultiplier * jitter * Time.deltaTime;
            elapsed += Time.deltaTime;
            yield return null;
        }

        if (car != null && car.activeInHierarchy)
        {
            LeanPool.Despawn(car);
        }
    }

    /// <summary>
    /// Raises the car 1 unit at 0.5 × speed per second, which takes 2 s at speed 1.
    /// </summary>
    IEnumerator MoveCarOffsetY(GameObject car, float speedMultiplier)
    {
        if (car == null)
        {
            yield break;
        }

        float startY = car.transform.position.y;
        float targetY = startY + 1f;

        while (car.transform.position.y < targetY)
        {
            if (car == null || !car.activeInHierarchy)
            {
                yield break;
            }

            car.transform.position += Vector3.up * 0.5f * speedMultiplier * Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Always adds the money. A popup appears only when a position is given.
    /// </summary>
    private void Recycled(bool isWorker = false, double value = 0, Vector3? pos = null, GameObject sourceItem = null,
        float offsetY = 0f)
    {
        _gameManager.AddMoney(value);
        if (pos != null)
            AccumulateGainFeedback(value, pos.Value, sourceItem, offsetY);
    }

    /// <summary>
    /// Takes gainedGum, zeroes it and trashCount, and grants it once, or three times 0.2 s apart
    /// for a gum car.
    /// </summary>
    private void RecycledBubbleGum(bool isGumCar = false)
    {
        double gumToAdd = gainedGum;
        gainedGum = 0;
        trashCount = 0;

        if (isGumCar)
        {
            StartCoroutine(RecycledBubbleGumSteps(gumToAdd));
            return;
        }

        GiveGum(gumToAdd);
    }

    IEnumerator RecycledBubbleGumSteps(double gumPerStep)
    {
        for (int i = 0; i < BubbleGumCarMultiplier; i++)
        {
            GiveGum(gumPerStep);
            yield return _gumStepInterval;
        }
    }

    /// <summary>
    /// Does nothing until bubble gum is unlocked. AddGum runs for any amount, but the popup and
    /// sound need a positive amount, and the sound plays at most once per frame.
    /// </summary>
    void GiveGum(double gum)
    {
        if (!_gameManager.bubbleGumUnlocked)
        {
            return;
        }

        _gameManager.AddGum(gum);
        if (gum > 0)
        {
            gumFeedback(gum, textGainGum);
            if (!SeaManager.AtSea && _lastGumSoundFrame != Time.frameCount)
            {
                _lastGumSoundFrame = Time.frameCount;
                gumSound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
                gumSound.Play();
            }
        }
    }

    /// <summary>
    /// Pays items without capacity checks, flight, claims or fill counting, despawns them at once
    /// and shows one combined money popup at feedbackPos. Every non-null item must have an Item
    /// component.
    /// </summary>
    public void AddTrashInstant(List<GameObject> items, Vector3 feedbackPos)
    {
        if (items.Count == 0)
        {
            return;
        }

        List<GameObject> itemsToRemove = new List<GameObject>(items);
        double moneys = 0;
        int trashItems = 0;
        foreach (GameObject item in itemsToRemove)
        {
            if (item == null)
            {
                continue;
            }

            Item itemComponent = item.GetComponent<Item>();
            if (itemComponent.IsDiamond())
            {
                PlayDiamondSound();
            }

            double itemMoney = CalculateItemMoney(itemComponent);
            moneys += itemMoney;
            trashItems++;
            LeanPool.Despawn(item);
        }

        GameStats.TrashAddedToBin += trashItems;

        _gameManager.AddMoney(moneys);
        AccumulateGainFeedback(moneys, feedbackPos);

        // Once bubble gum is unlocked, the instant path grants exactly 1 gum per item, not
        // CalculateItemBBGumIncome. Five items give 5 gum.
        if (!_gameManager.bubbleGumUnlocked)
        {
            return;
        }

        _gameManager.AddGum(trashItems);
        if (trashItems > 0)
        {
            gumFeedback(trashItems, textGainGum, feedbackPos);
            // Unlike GiveGum, this sound has no once-per-frame guard.
            if (!SeaManager.AtSea)
            {
                gumSound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
                gumSound.Play();
            }
        }
    }

    /// <summary>
    /// Goes through the sea, skill tree, global and gum-only filters, then shows a popup right away
    /// or adds the amount to the batch. A batch is used once more than 50 gum popups are active or
    /// while a batch is already open.
    /// </summary>
    void gumFeedback(double gum, GameObject text, Vector3? overridePos = null, bool bypassSeaHide = false)
    {
        if (SeaManager.AtSea && !bypassSeaHide)
        {
            return; // No popups during sailing
        }

        if (SkillTreeManager.SkillTreeOpen)
        {
            return;
        }

        if (_gameManager.disablePopUps)
        {
            return;
        }

        if (disableGumPopUps)
        {
            return;
        }

        if (gum <= 0)
        {
            return;
        }

        Vector3 pos = overridePos ?? transform.position;

        if (!_gumBatchActive && _activeGumPopups.Count <= GumPopupBatchThreshold)
        {
            SpawnIndividualGumPopup(gum, text, pos);
            return;
        }

        _pendingGumAmount += gum;
        _pendingGumPos = pos;
        _pendingGumText = text;

        if (!_gumBatchActive)
        {
            _gumBatchActive = true;
            StartCoroutine(FlushGumBatch());
        }
    }

    /// <summary>
    /// Clears the pending state before spawning the popup. Example: 10, 20 and 5 gum within the
    /// window become one popup of 35 at the last position.
    /// </summary>
    IEnumerator FlushGumBatch()
    {
        yield return new WaitForSeconds(GumPopupBatchWindow);

        double gum = _pendingGumAmount;
        Vector3 pos = _pendingGumPos;
        GameObject text = _pendingGumText;

        _pendingGumAmount = 0;
        _pendingGumText = null;
        _gumBatchActive = false;

        if (gum > 0 && text != null)
        {
            SpawnIndividualGumPopup(gum, text, pos);
        }
    }

    /// <summary>
    /// Pooled popups can keep the alpha left by an earlier fade, so the colors are restored from
    /// the originals before reuse. Texts needs at least two entries. The popup rises 3.5 to 4 units
    /// over 1 s and fades over 0.35 s starting at 0.4 s.
    /// </summary>
    void SpawnIndividualGumPopup(double gum, GameObject text, Vector3 pos)
    {
        Vector3 spawnAdd = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0, 100);
        GameObject gumPopup = LeanPool.Spawn(text, pos + spawnAdd, quaternion.identity);
        if (gumPopup == null)
        {
            return;
        }

        gumPopup.transform.DOKill();
        GainText gainText = gumPopup.GetComponent<GainText>();
        for (int i = 0; i < gainText.Texts.Length; i++)
        {
            gainText.Texts[i].DOKill();
            gainText.Texts[i].color = gainText.OriginalColors[i];
        }

        for (int i = 0; i < gainText.Sprites.Length; i++)
        {
            gainText.Sprites[i].DOKill();
            gainText.Sprites[i].color = gainText.OriginalSpriteColors[i];
        }

        string amountText = NumberUtils.Format(gum);
        gainText.Texts[0].text = amountText;
        gainText.Texts[1].text = amountText;

        float fadeDuration = 1f;
        float yAmount = UnityEngine.Random.Range(3.5f, 4f);

        Vector3 yMove = gumPopup.transform.position;
        yMove.y = pos.y;
        gumPopup.transform.position = yMove;

        gumPopup.transform.DOScale(1, .25f).SetEase(Ease.OutBack);
        foreach (TextMeshPro tmp in gainText.Texts)
        {
            tmp.DOFade(0f, 0.35f).SetEase(Ease.Linear).SetDelay(fadeDuration - 0.6f);
        }

        foreach (SpriteRenderer sprite in gainText.Sprites)
        {
            sprite.DOFade(0f, 0.35f).SetEase(Ease.Linear).SetDelay(fadeDuration - 0.6f);
        }

        gumPopup.transform.DOMoveY(pos.y + yAmount, fadeDuration).SetEase(Ease.OutCubic)
            .OnComplete(gainText.OnDoneCallback);

        RegisterGumPopup(gainText);
    }

    /// <summary>
    /// Ignores zero or negative amounts. The long argument is truncated by the cast.
    /// </summary>
    void AccumulateGainFeedback(double amount, Vector3 pos, GameObject sourceItem = null, float offsetY = 0f,
        bool bypassSeaHide = false, bool forceGolden = false)
    {
        if (amount <= 0)
        {
            return;
        }

        gainFeedbackRework(NumberUtils.Format(amount), textGainFeedback, (long)amount, false, pos, false, sourceItem,
            offsetY, bypassSeaHide, forceGolden);
    }

    /// <summary>
    /// Shows a money popup even at sea, with the wider sea spread, and does not add money.
    /// </summary>
    public void ShowSellPopup(double amount, Vector3 pos, bool forceGolden = false)
    {
        AccumulateGainFeedback(amount, pos, bypassSeaHide: true, forceGolden: forceGolden);
    }

    /// <summary>
    /// Adds the gum and shows its popup even at sea. The sound plays only on land.
    /// </summary>
    public void ShowGumPopup(double gum, Vector3 pos)
    {
        if (gum <= 0)
        {
            return;
        }
        
        if (!_gameManager.bubbleGumUnlocked)
        {
            return;
        }

        _gameManager.AddGum(gum);
        gumFeedback(gum, textGainGum, pos, bypassSeaHide: true);
        if (!SeaManager.AtSea)
        {
            gumSound.pitch = UnityEngine.Random.Range(0.75f, 1.25f);
            gumSound.Play();
        }
    }

    /// <summary>
    /// Positions, styles and animates one pooled money popup. Diamond is checked before golden, so
    /// a golden diamond uses diamond styling.
    /// </summary>
    void gainFeedbackRework(string amountText, GameObject text, long rawAmount, bool isWorker = false,
        Vector3? overridePos = null, bool isGum = false, GameObject sourceItem = null, float offsetY = 0f,
        bool bypassSeaHide = false, bool forceGolden = false)
    {
        if (SeaManager.AtSea && !bypassSeaHide)
        {
            return; // No popups during sailing
        }

        if (SkillTreeManager.SkillTreeOpen)
        {
            return;
        }

        if (_gameManager.disablePopUps)
        {
            return;
        }

        if (isGum && disableGumPopUps)
        {
            return;
        }

        Vector3 pos = overridePos ?? transform.position;
        pos.y += offsetY;

        float xSpread = bypassSeaHide ? _seaPopupXSpread : 0.25f;
        float xOffset = UnityEngine.Random.Range(-xSpread, xSpread);
        float yRandom = UnityEngine.Random.Range(-3f, 3f);
        float yAmount = UnityEngine.Random.Range(3.5f, 4f);
        if (isGum)
        {
            xOffset *= 2;
        }

        GameObject newText =
            LeanPool.Spawn(text, pos + new Vector3(xOffset, 0, 100), quaternion.identity);

        if (newText == null)
            return;

        newText.transform.DOKill();
        GainText gainText = newText.GetComponent<GainText>();
        if (gainText.Wave != null)
        {
            gainText.Wave.enabled = false;
        }

        TextMeshPro[] texts = gainText.Texts;
        foreach (TextMeshPro textMesh in texts)
        {
            textMesh.DOKill();
        }

        texts[0].text = amountText;
        texts[1].text = amountText;

        // Keeps the gaps between renderers on top of a y-based base. Example: originals 5 and 7 on
        // base 300 become 300 and 302.
        int positionSortingBase = GameManager.ComputeYSortOrder(pos.y);
        int minInjectedSorting = Mathf.Min(gainText.OriginalSortingOrders[0], gainText.OriginalSortingOrders[1]);
        for (int index = 0; index < gainText.Renderers.Length; index++)
        {
            int relative = gainText.OriginalSortingOrders[index] - minInjectedSorting;
            gainText.Renderers[index].sortingOrder = positionSortingBase + relative;
        }

        float riseDuration = 1.5f;
        float popScale = 1f;
        bool isGolden = forceGolden;
        bool isDiamond = false;
        bool isSuperTrash = false;
        if (sourceItem != null && sourceItem.TryGetComponent(out Item sourceItemComponent))
        {
            isGolden = forceGolden || sourceItemComponent.IsGolden();
            isDiamond = sourceItemComponent.IsDiamond();
            isSuperTrash = sourceItemComponent.IsSuperTrash();
        }

        // Diamonds move to a top layer at order 32767, the largest short, and become Protected, so
        // the cap never evicts them.
        if (isDiamond)
        {
            popScale = 1.3f;
            riseDuration += 2;
            newText.transform.position =
                new Vector3(newText.transform.position.x, newText.transform.position.y, -3f);
            texts[0].color = new Color(diamondGainColor.r, diamondGainColor.g, diamondGainColor.b,
                gainText.OriginalColor0.a);
            texts[0].text = amountText + "!";
            texts[1].text = amountText + "!";
            foreach (MeshRenderer renderer in gainText.Renderers)
            {
                renderer.sortingLayerName = "New Layer 7";
                renderer.sortingOrder = 32767;
            }
            if (gainText.Wave != null)
            {
                gainText.Wave.enabled = true;
            }

            gainText.Protected = true;
        }
        else if (!isGum && isGolden)
        {
            popScale = 1.15f;
            riseDuration += .5f;
            newText.transform.position =
                new Vector3(newText.transform.position.x, newText.transform.position.y, -3f);
            foreach (MeshRenderer renderer in gainText.Renderers)
            {
                renderer.sortingOrder += 10;
            }

            texts[0].color = new Color(goldenGainColor.r, goldenGainColor.g, goldenGainColor.b,
                gainText.OriginalColor0.a);
        }
        else if (!isGum && isSuperTrash)
        {
            popScale = 1.1f;
            riseDuration += 1f;
            newText.transform.position =
                new Vector3(newText.transform.position.x, newText.transform.position.y, -3f);
        }

        // The popup starts at 0.1 scale and pops up to popScale with an overshoot.
        newText.transform.localScale = Vector3.one * .1f;

        newText.transform.DOScale(popScale, .25f).SetEase(Ease.OutBack);
        foreach (TextMeshPro textMesh in texts)
        {
            // The move lasts riseDuration seconds and the fade begins one second before it ends. A
            // plain popup (1.5) fades after 0.5 s. A diamond (3.5) fades after 2.5 s.
            textMesh.DOFade(0f, 0.2f).SetEase(Ease.Linear).SetDelay(riseDuration - 1);
        }

        newText.transform.DOMoveY(pos.y + yAmount, riseDuration).SetEase(Ease.OutCubic)
            .OnComplete(gainText.OnDoneCallback);

        RegisterPopup(gainText);
    }

    /// <summary>
    /// Ignores duplicates. A new unprotected popup evicts the oldest unprotected ones until fewer
    /// than 100 remain. Protected popups are neither counted nor evicted.
    /// </summary>
    static void RegisterPopup(GainText popup)
    {
        if (_activePopups.Contains(popup))
        {
            return;
        }

        if (!popup.Protected)
        {
            while (CountUnprotectedPopups() >= MaxConcurrentPopups)
            {
                GainText oldest = FindOldestUnprotectedPopup();
                if (oldest == null)
                    break;
                _activePopups.Remove(oldest);
                oldest.ExpireEarly();
            }
        }

        _activePopups.Add(popup);
    }

    /// <summary>
    /// Null entries are skipped, not counted.
    /// </summary>
    static int CountUnprotectedPopups()
    {
        int count = 0;
        foreach (GainText popup in _activePopups)
        {
            if (popup == null) continue;
            if (!popup.Protected) count++;
        }
        return count;
    }

    /// <summary>
    /// Returns the first unprotected entry in insertion order, which is the oldest.
    /// </summary>
    static GainText FindOldestUnprotectedPopup()
    {
        foreach (GainText popup in _activePopups)
        {
            if (popup == null) continue;
            if (!popup.Protected)
                return popup;
        }
        return null;
    }

    /// <summary>
    /// A plain first-in, first-out cap of 100 with no protection. Null entries at the front are
    /// removed and also free a slot.
    /// </summary>
    static void RegisterGumPopup(GainText popup)
    {
        if (_activeGumPopups.Contains(popup))
        {
            return;
        }

        while (_activeGumPopups.Count >= MaxConcurrentGumPopups)
        {
            GainText oldest = _activeGumPopups[0];
            _activeGumPopups.RemoveAt(0);
            if (oldest != null) oldest.ExpireEarly();
        }

        _activeGumPopups.Add(popup);
    }

    /// <summary>
    /// Removes the popup from both lists. A list that doesn't hold it is left unchanged.
    /// </summary>
    public static void UnregisterPopup(GainText popup)
    {
        _activePopups.Remove(popup);
        _activeGumPopups.Remove(popup);
    }
}
