/*
 * Runs the main scene through a game host and exercises the sea and its creatures by buying skill
 * tree nodes, spawning pooled bags and cars, hovering the cursor and waiting frames. The
 * constructor writes a tree save with every node open at level 0 and plenty of gum, then starts
 * the host and clears the special crates. Every test therefore begins with no bought nodes and
 * buys what it needs through Buy, which clicks the tree UI. Bag and Car put pooled objects
 * straight into the scene, and WaitFor polls a condition frame by frame.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using Lean.Pool;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// The sea of the main scene as the host builds it: the sea button and the camera,
/// thrown bags, seabirds, drift and decay, the bag pickup, fish and the shark, harpooners, fans, the mouse
/// lightning, sea spots, the bubble-gum angel, thieves and monsters, and the sea's dressing.
/// </summary>
public class SeaTests : SceneTest
{
    GameManager _gm;
    SeaManager _sea;

    public SeaTests()
    {
        // Every node is open (level 0) and the gum is plenty, so a test buys the nodes it needs in the tree.
        TreeSave.Write(_dir, 1e12, Enumerable.Range(0, MainScene.NodeCount).Select(i => (i, 0)).ToArray());
        _host = GameHost.Start(_dir, _log);
        _gm = Gm;
        _sea = Named<SeaManager>("SeaManager");
        foreach (SpecialItem crate in All<SpecialItem>()) LeanPool.Despawn(crate.gameObject);
        Hover(30f, -20f, 0.5f);
    }
    static T[] All<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None);
    static Material Electrified => Named<Material>("Material:Electrified");

    /// <summary>
    /// First throws if no node's logic is a T that passes match; a null match takes the first T.
    /// </summary>
    static NodeData NodeOf<T>(Func<T, bool> match = null) where T : UpgradeLogic
        => Named<SkillTreeList>("SkillTreeList").nodeDatas.First(n => n.upgradeData.upgradeLogic is T l && (match == null || match(l)));

    /// <summary>Opens the skill tree, buys that many levels of the node whose logic matches, and closes it.</summary>
    void Buy<T>(Func<T, bool> match = null, int levels = 1) where T : UpgradeLogic
    {
        NodeData node = NodeOf(match);
        SkillTreeManager tree = Named<SkillTreeManager>("SkillTreeManager");
        _host.Execute("key Tab");
        VisualElement ui = tree.nodeUIList.First(p => p.Value == node).Key.Q("node");
        // Each click finds the node by its 1-based position among the tree's node elements, one
        // click per level.
        for (int i = 0; i < levels; i++) _host.Execute("click node " + (UIHost.Find("node").IndexOf(ui) + 1));
        _host.Execute("click close");
        // Equality with levels relies on the node starting at level 0, as the constructor's save
        // sets it.
        Assert.Equal(levels, tree.GetNodeUpgradeState(node).currentLevel);
    }

    void Spawn(string prefab, int levels) => Buy<SpawnMonster>(m => m.monster == Named<GameObject>(prefab), levels);

    void GoToSea()
    {
        Buy<UnlockSeaArea>();
        _host.Execute("click seabutton");
        _host.Wait(1.2f);
        Assert.True(SeaManager.AtSea);
    }

    /// <summary>A bag of that sea item floating (drowned) at a point, worth the value.</summary>
    static SeaItem Bag(int id, float x, float y, double value)
    {
        SeaItem bag = LeanPool.Spawn(Named<GameObject>("SeaItem:" + id), new Vector3(x, y, 0f), Quaternion.identity).GetComponent<SeaItem>();
        bag.binTrashValue = value;
        // Drowned puts the bag straight into its floating state, so it drifts and decays without
        // being thrown first.
        bag.Drowned();
        return bag;
    }

    /// <summary>A loaded recycle car at a point (the bin's cars drive along y -9).</summary>
    static RecycleCar Car(float x, double value)
    {
        RecycleCar car = LeanPool.Spawn(Named<GameObject>("RecycleCar"), new Vector3(x, -9f, 0f), Quaternion.identity).GetComponent<RecycleCar>();
        car.trashValue = value;
        return car;
    }

    static bool IsElectrified(SeaItem bag) => bag.GetComponentInChildren<SpriteRenderer>().sharedMaterial == Electrified;

    /// <summary>Waits, a frame at a time, until the condition holds; false after the given seconds.</summary>
    bool WaitFor(Func<bool> condition, float seconds)
    {
        // The condition is checked before each frame step and once more after the last, so a
        // condition met on the final frame still returns true.
        for (float t = 0f; t < seconds; t += GameHost.FrameTime)
        {
            if (condition()) return true;
            _host.Wait(GameHost.FrameTime);
        }
        return condition();
    }

    // ===== the sea =====

    [Fact]
    public void SeaButtonTravelsOnceUnlockedAndAThrownBagSellsAtTheSeaPickup()
    {
        _host.Execute("click seabutton");
        // Before the unlock the click lands on the lock overlay, and the host reports that in its
        // log.
        Assert.Contains("seabutton is covered by seabuttonlock", _log.ToString());
        GoToSea();
        Assert.Equal(new Vector3(50f, 0f, -10f), Camera.main.transform.position);

        // A loaded car at x 14 is expected to throw one bag, worth its 40, that is afloat within
        // 20 s.
        Car(14f, 40);
        Assert.True(WaitFor(() => All<SeaItem>().Any(b => b.isDrowned), 20f));
        // Up to 300 steps: the cursor hovers on the floating bag for 0.1 s to push it toward the
        // pickup, or waits when none is afloat, until one sale is counted.
        for (int i = 0; i < 300 && GameStats.SeaItemsSold == 0; i++)
        {
            SeaItem bag = All<SeaItem>().FirstOrDefault(b => b.isDrowned);
            if (bag != null) Hover(bag.transform.position.x, bag.transform.position.y, 0.1f);
            else _host.Wait(0.1f);
        }
        Assert.Equal(1, GameStats.SeaItemsSold);
        Assert.InRange(_gm.money, 1, 40);

        _host.Execute("click seabutton");
        Assert.False(SeaManager.AtSea);
        _host.Wait(1.2f);
        Assert.Equal(new Vector3(-4f, 0f, -10f), Camera.main.transform.position);
        NoExceptions();
    }

    [Fact]
    public void CarsThrowNothingUntilTheSeaIsUnlockedThenOneBagPerLevel()
    {
        Car(14f, 10);
        _host.Wait(0.2f);
        Assert.Empty(All<SeaItem>());
        Buy<UnlockSeaArea>();
        // The unlock plus two levels of the add-item node give three bags from one car, and each
        // carries the car's full 10 rather than a share.
        Buy<RecycleCarAddSeaItem>(levels: 2);
        Car(14f, 10);
        _host.Wait(0.1f);
        Assert.Equal(3, All<SeaItem>().Length);
        Assert.All(All<SeaItem>(), b => Assert.Equal(10, b.binTrashValue));
    }

    [Fact]
    public void TheSeaStaysOpenAfterARestart()
    {
        Buy<UnlockSeaArea>();
        // A second host on the same directory reloads the save, and _sea is fetched again from the
        // restarted scene.
        _host = GameHost.Start(_dir, _log);
        _host.Wait(0.5f);
        _sea = Named<SeaManager>("SeaManager");
        Assert.False(UIHost.IsShown(Named<UIDocument>("UpgradesUI").rootVisualElement.Q("seabuttonlock")));
        Car(14f, 10);
        _host.Wait(0.1f);
        Assert.Single(All<SeaItem>());
    }

    [Fact]
    public void SeabirdSnatchesABagInTheAirAndBringsABagBack()
    {
        Seabird bird = Named<Seabird>("Seabird:0");
        SeaItem bag = _sea.ThrowSeaItem(Named<GameObject>("SeaItem:0"), bird.transform.position + Vector3.down, 30).GetComponent<SeaItem>();
        // For up to five frames every seabird is moved onto the bag so one of them catches it,
        // shown by the bag getting a parent.
        for (int i = 0; i < 5 && bag.transform.parent == null; i++)
        {
            foreach (Seabird b in All<Seabird>()) b.transform.position = bag.transform.position;
            _host.Wait(GameHost.FrameTime);
        }
        Assert.NotNull(bag.transform.parent);
        Assert.DoesNotContain(bag.gameObject, _sea.allSeaItems);
        // The bird carries it off screen, then comes back with a bag (maybe the same pooled one) and drops it.
        Assert.True(WaitFor(() => All<SeaItem>().Any(b => b.isDrowned), 15f));
        SeaItem back = All<SeaItem>().First(b => b.isDrowned);
        Assert.InRange(back.transform.position.x, 36f, 50f);
        Assert.InRange(back.binTrashValue, 0.1, 30);
        NoExceptions();
    }

    [Fact]
    public void BagsDriftToThePickupAndDecay()
    {
        // A bag worth 100 placed at (45, -1) should lose about half its value in 10 s while
        // drifting to around x 50.
        SeaItem bag = Bag(0, 45f, -1f, 100);
        _host.Wait(10f);
        Assert.InRange(bag.binTrashValue, 45, 55);
        Assert.InRange(bag.transform.position.x, 48f, 52f);
        _host.Wait(13f);
        Assert.False(bag.gameObject.activeSelf);
        Assert.Equal(0, GameStats.SeaItemsSold);
    }

    [Fact]
    public void AGrabbedBagKeepsItsValueAndDecaysOnceFromItWhenDroppedAgain()
    {
        // Two seconds afloat take the value from 100 to about 90 before the grab.
        SeaItem bag = Bag(0, 40f, 4f, 100);
        _host.Wait(2f);
        bag.Grabbed();
        // Held past the 20 s decay, it neither fades out nor loses value.
        _host.Wait(21f);
        Assert.True(bag.gameObject.activeSelf);
        Assert.InRange(bag.binTrashValue, 89, 91);
        bag.Drowned();
        _host.Wait(10f);
        // Dropped again at about 90, ten more seconds halve it to about 45, so the decay restarts
        // from the held value rather than from 100.
        Assert.InRange(bag.binTrashValue, 43, 47);
    }

    [Fact]
    public void HoverAndFansPushBags()
    {
        GoToSea();
        Spawn("Prefab:Fan", 1);
        _host.Wait(0.1f);
        Assert.Equal(new Vector3(35f, -1f, 0f), Assert.Single(All<Fan>()).transform.position);
        // inLine shares the fan's row at y -1, aside sits 4 units above it, and hovered sits under
        // the cursor at (40, -5).
        SeaItem inLine = Bag(0, 38f, -1f, 10), aside = Bag(0, 38f, 3f, 10), hovered = Bag(0, 40f, -5f, 10);
        Hover(40f, -5f, 0.5f);
        // The bag in the fan's row must move more than three times as far right as the one beside
        // it.
        Assert.True(inLine.transform.position.x - 38f > 3f * (aside.transform.position.x - 38f));
        Assert.True(hovered.transform.position.x - 40f > 1.5f);
        NoExceptions();
    }

    // ===== the sea pickup =====

    [Fact]
    public void FullSeaPickupSlidesAwayAndBack()
    {
        PickupArea area = Named<PickupArea>("SeaPickupArea");
        // Eleven bags worth 5 each are placed at x 61 on the pickup: ten are sold, which fills it,
        // and the eleventh waits.
        for (int i = 0; i < 11; i++) Bag(0, 61f, -1f, 5);
        _host.Wait(0.2f);
        Assert.Equal(10, GameStats.SeaItemsSold);
        // Ten sales of 5 give 50, a little less if a bag decayed first.
        Assert.InRange(_gm.money, 49, 50);
        Assert.True(area.IsFull);
        _host.Wait(2f);
        // While full the pickup moves about 5 units to the right; after 4.3 s in all it is back at
        // x 61, empty, and sells the eleventh bag.
        Assert.InRange(area.transform.position.x, 65.5f, 66.5f);
        _host.Wait(2.3f);
        Assert.False(area.IsFull);
        Assert.Equal(61f, area.transform.position.x, 2);
        Assert.Equal(11, GameStats.SeaItemsSold);
    }

    [Fact]
    public void AddedSeaPickupsLineUpInAColumn()
    {
        Buy<AddPickupArea>(levels: 2);
        _host.Wait(0.1f);
        var extras = PickupArea.All.Where(a => a.IsSpawnedExtra).Select(a => a.transform.position.y).OrderBy(y => y);
        Assert.Equal(new[] { -5.5f, 3.5f }, extras);
    }

    // ===== sea creatures =====

    [Fact]
    public void FishGatherAtTheCursorAutoTargetAndThunder()
    {
        GoToSea();
        Spawn("Prefab:Fish", 3);
        _host.Wait(0.1f);
        Fish[] fish = All<Fish>();
        Assert.Equal(3, fish.Length);
        Assert.All(fish, f => Assert.True(_sea.SeaContains(f.transform.position)));

        // The cursor follows a heavy bag it pushes, and the fish gather around it.
        SeaItem whale = Bag(4, 40f, 2f, 10);
        // Twenty 0.05 s hovers keep the cursor on the whale bag, id 4, as it is pushed along.
        for (int i = 0; i < 20; i++) Hover(whale.transform.position.x, whale.transform.position.y, 0.05f);
        Assert.All(fish, f => Assert.True(Vector3.Distance(f.transform.position, whale.transform.position) < 4f));

        Hover(30f, -20f, 1f);
        SeaItem far = Bag(3, 60f, 5f, 10);
        Buy<FishAutoTargeting>();
        Assert.True(WaitFor(() => fish.Any(f => Vector3.Distance(f.transform.position, far.transform.position) < 1.5f), 3f));
        // Thunder is bought once a fish has reached the far bag and should electrify it within 0.1
        // s.
        Buy<FishThunder>();
        _host.Wait(0.1f);
        Assert.True(IsElectrified(far));
        NoExceptions();
    }

    [Fact]
    public void AFishThatCameInFromTheRightStaysUprightWhileItSlows()
    {
        Spawn("Prefab:Fish", 1);
        Buy<FishAutoTargeting>();
        Fish fish = Assert.Single(All<Fish>());
        // The fish starts at x 46, right of the bag at x 40, so it travels left toward it.
        Bag(4, 40f, 0f, 10);
        fish.transform.position = new Vector3(46f, 0f, 0f);
        _host.Wait(4f);
        Assert.True(fish.GetComponentInChildren<SpriteRenderer>().flipX);
        // Mirrored to face left, the sprite is upright when its up axis still points up.
        Assert.True((fish.transform.rotation * Vector3.up).y > 0.9f);
    }

    [Fact]
    public void SharkSellsListedBagsAtOnce()
    {
        GoToSea();
        Spawn("Prefab:Fish", 1);
        Buy<FishToShark>();
        _host.Wait(0.1f);
        Assert.Equal(Named<Sprite>("Sprite:Shark"), Assert.Single(All<Fish>()).GetComponentInChildren<SpriteRenderer>().sprite);
        SeaItem barrel = Bag(3, 40f, 4f, 10);
        // The cursor over a barrel, id 3, sells nothing and the barrel stays afloat; the same over
        // a bag with id 0 sells it at once for its 10.
        Hover(40f, 4f, 0.2f);
        Assert.Equal(0, GameStats.SeaItemsSold);
        Assert.True(barrel.isDrowned);
        Bag(0, 40f, -4f, 10);
        Hover(40f, -4f, 0.1f);
        Assert.Equal(1, GameStats.SeaItemsSold);
        Assert.InRange(_gm.money, 9.9, 10);
    }

    [Fact]
    public void HarpoonerHooksCarsAndThrowsTheirTiresThenTheCar()
    {
        Spawn("Prefab:Harpooner", 1);
        _host.Wait(0.1f);
        Assert.Equal(new Vector3(9f, -5.5f, 0f), Assert.Single(All<Harpooner>()).transform.position);
        RecycleCar car = Car(-2f, 40);
        // The car tweens from x -2 to 25 over 6 s, 4.5 units per second, and passes the harpooner
        // at x 9 about 2.4 s in.
        car.transform.DOMoveX(25f, 6f).SetEase(Ease.Linear);
        Assert.True(WaitFor(() => car.Harpooned, 4f));
        _host.Wait(0.1f);
        SeaItem[] tires = All<SeaItem>().Where(b => b.id == 1).ToArray();
        // The hooked car throws four tires, id 1, splitting its 40 into four bags of 10, and the
        // car itself stays.
        Assert.Equal(4, tires.Length);
        Assert.All(tires, t => Assert.Equal(10, t.binTrashValue));
        Assert.True(car.gameObject.activeSelf);

        // After a 3 s pause, the HarpoonerCar level makes the next hooked car leave as one bag, id
        // 2, worth its full 20, while the car is deactivated.
        _host.Wait(3f);
        Buy<HarpoonerCar>();
        RecycleCar second = Car(-2f, 20);
        second.transform.DOMoveX(25f, 6f).SetEase(Ease.Linear);
        Assert.True(WaitFor(() => !second.gameObject.activeSelf, 4f));
        Assert.Contains(All<SeaItem>(), b => b.id == 2 && b.binTrashValue == 20);
        NoExceptions();
    }

    [Fact]
    public void AHarpoonerDeactivatedMidShotLetsGoOfTheCarAndFiresAgain()
    {
        Spawn("Prefab:Harpooner", 1);
        _host.Wait(0.1f);
        Harpooner harpooner = Assert.Single(All<Harpooner>());
        RecycleCar car = Car(-2f, 40);
        car.transform.DOMoveX(25f, 6f).SetEase(Ease.Linear);
        // Waits until a hook clone exists, so the harpooner is switched off mid-shot.
        Assert.True(WaitFor(() => All<Transform>().Any(t => t.name == "Hook(Clone)"), 4f));
        harpooner.gameObject.SetActive(false);
        _host.Wait(0.1f);
        // Deactivating must release the car and remove both hook and rope clones; once
        // reactivated, the harpooner hooks the next car.
        Assert.False(car.PreGrabbed);
        Assert.DoesNotContain(All<Transform>(), t => t.name == "Hook(Clone)" || t.name == "Rope(Clone)");
        harpooner.gameObject.SetActive(true);
        RecycleCar second = Car(-2f, 20);
        second.transform.DOMoveX(25f, 6f).SetEase(Ease.Linear);
        Assert.True(WaitFor(() => second.Harpooned, 4f));
    }

    [Fact]
    public void MouseLightningElectrifiesAndPullsBagsLeftOfTheCursor()
    {
        GoToSea();
        // left sits 4 units left of the cursor at x 48 on its row, and right sits to the right and
        // higher.
        SeaItem left = Bag(0, 44f, 0f, 10), right = Bag(0, 52f, 3f, 10);
        Hover(48f, 0f, 0.2f);
        Assert.False(IsElectrified(left));
        Buy<SeaMouseLightning>();
        // After the node is bought the same hover electrifies only the left bag and pulls it from
        // 44 past 45.5, toward the cursor.
        Hover(48f, 0f, 0.3f);
        Assert.True(IsElectrified(left));
        Assert.False(IsElectrified(right));
        Assert.True(left.transform.position.x > 45.5f);
        Hover(70f, 0f, 0.1f);
        Assert.False(IsElectrified(left));
    }

    [Fact]
    public void SeaSpotsAppearOverTimeAndGoAway()
    {
        Assert.True(WaitFor(() => _sea.allSeaSpots.Count > 0, 16f));
        SeaSpot spot = _sea.allSeaSpots[0];
        Assert.True(_sea.SeaContains(spot.transform.position));
        Assert.IsType<LightningSpot>(spot.seaSpotLogic);
        _host.Wait(10.1f);
        // Unity's overloaded == makes a destroyed object compare equal to null, so this shows the
        // spot was destroyed within 10.1 s.
        Assert.True(spot == null);
    }

    [Fact]
    public void BagLandingOnALightningSpotIsStruckAndSold()
    {
        Assert.True(WaitFor(() => _sea.allSeaSpots.Count > 0, 16f));
        SeaSpot spot = _sea.allSeaSpots[0];
        Vector3 at = spot.transform.position + new Vector3(1f, 1f, 0f);
        // The bag is placed one unit right of and above the spot's centre and is struck at once,
        // selling for its full 25 before any frame is waited.
        SeaItem bag = Bag(0, at.x, at.y, 25);
        Assert.Equal(1, GameStats.SeaItemsSold);
        Assert.Equal(25, _gm.money);
        Assert.True(IsElectrified(bag));
        _host.Wait(0.1f);
        // The strike spends the spot: it is destroyed within 0.1 s and gone from the sea's list.
        Assert.True(spot == null);
        Assert.DoesNotContain(spot, _sea.allSeaSpots);
        NoExceptions();
    }

    // ===== the bubble-gum angel =====

    [Fact]
    public void AngelLaserTurnsItemsToGumAndTheEvolvedAngelTakesSuperTrash()
    {
        Spawn("Prefab:Angel", 1);
        _host.Wait(0.7f);
        BBGumHit hit = Assert.Single(All<BBGumHit>());
        Item item = Drop(0, hit.transform.position.x, hit.transform.position.y);
        _host.Wait(0.2f);
        Assert.True(item.isBubbleGum);
        // An item with id 0 dropped under the hit becomes gum worth 11 within 0.2 s.
        Assert.Equal(11, item.gumValue);

        Item super = Drop(MainScene.SuperTrashId, hit.transform.position.x, hit.transform.position.y);
        _host.Wait(0.2f);
        // The plain angel leaves super trash alone; after the evolved angel and its multiplier it
        // becomes gum worth 80, and the hit switches to the EvolvedHit animator.
        Assert.False(super.isBubbleGum);
        Buy<EvolvedAngel>();
        Buy<EvolvedAngelMultiplier>();
        _host.Wait(0.2f);
        Assert.True(super.isBubbleGum);
        Assert.Equal(80, super.gumValue);
        Assert.Equal(Named<RuntimeAnimatorController>("Animator:EvolvedHit"), hit.GetComponentInChildren<Animator>().runtimeAnimatorController);
        NoExceptions();
    }

    [Fact]
    public void BubbleGumUnlockRevealsTheGumCounter()
    {
        VisualElement root = Named<UIDocument>("CurrencyDocument").rootVisualElement;
        _host.Wait(0.2f);
        Assert.Equal(Visibility.Hidden, root.Q("gum").style.visibility.value);
        _host.Execute("click upgrades");
        // Enough money is added to afford the Bubble Gum card, which is found by its label and
        // clicked by its 1-based index among the buttons.
        _gm.AddMoney(1e6);
        VisualElement card = UIHost.Find("button").First(b => b.Q<Label>("upgradename")?.text == "Bubble Gum");
        int children = root.childCount;
        _host.Execute("click button " + (UIHost.Find("button").IndexOf(card) + 1));
        _host.Wait(0.4f);
        // A gum icon flies from the card to the counter, then the counter pops in.
        Assert.True(_gm.bubbleGumUnlocked);
        // The flying icon is one extra child of the currency root; once it is gone the counter is
        // visible at full scale.
        Assert.Equal(children + 1, root.childCount);
        Assert.Equal(Visibility.Hidden, root.Q("gum").style.visibility.value);
        _host.Wait(1f);
        Assert.Equal(children, root.childCount);
        Assert.Equal(Visibility.Visible, root.Q("gum").style.visibility.value);
        Assert.Equal(Vector2.one, (Vector2)root.Q("gum").style.scale.value.value);
        Assert.Equal(Visibility.Visible, root.Q("gumsprite").style.visibility.value);
    }

    // ===== monsters and thieves =====

    [Fact]
    public void ThiefTakesALandedItemAndRunsOff()
    {
        Item item = Drop(2, 2f, -2f);
        Spawn("Prefab:Thief", 1);
        _host.Wait(GameHost.FrameTime);
        Thief thief = Assert.Single(All<Thief>());
        // The thief must start stealing within 8 s and leave within 20 s, taking the item with it
        // and paying nothing.
        Assert.True(WaitFor(() => item.grabbable.beingStolen, 8f));
        Assert.True(WaitFor(() => !thief.gameObject.activeSelf, 20f));
        Assert.False(item.gameObject.activeSelf);
        Assert.Equal(0, _gm.money);
        NoExceptions();
    }

    [Fact]
    public void MonstersSpawnPerLevelAndTheCleanerEatsItems()
    {
        Spawn("Prefab:Fish", 2);
        _host.Wait(0.1f);
        Assert.Equal(2, All<Fish>().Length);
        // The node's logic run again at the same level (as on a load into this scene) spawns none.
        NodeOf<SpawnMonster>(m => m.monster == Named<GameObject>("Prefab:Fish")).upgradeData.upgradeLogic.Execute(
            new UpgradeState { id = NodeOf<SpawnMonster>(m => m.monster == Named<GameObject>("Prefab:Fish")).id, currentLevel = 2 });
        _host.Wait(0.1f);
        Assert.Equal(2, All<Fish>().Length);

        Item item = Drop(0, 0f, 0f);
        Spawn("Prefab:Monster", 1);
        Assert.True(WaitFor(() => item == null || !item.gameObject.activeInHierarchy, 15f));

        // Full, it walks 50 units to the right and is removed there.
        Cleaner raccoon = All<Cleaner>().Single();
        // Reflection sets the private maxStorage to 1, so one more item fills the cleaner.
        typeof(Cleaner).GetField("maxStorage", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(raccoon, 1);
        Drop(0, -8f, 0f);
        Assert.True(WaitFor(() => raccoon == null, 20f));
        NoExceptions();
    }

    [Fact]
    public void ACleanerWhoseItemIsEatenByAnotherSeeksTheNext()
    {
        Spawn("Prefab:Monster", 2);
        _host.Wait(0.1f);
        Cleaner[] raccoons = All<Cleaner>();
        // raccoons[1] stands at 0, next to the first item at 0.5; raccoons[0] stands at -10, two
        // units from the next item at -12.
        raccoons[0].transform.position = new Vector3(-10f, 0f, 0f);
        raccoons[1].transform.position = new Vector3(0f, 0f, 0f);
        // Both go for it; the nearer one eats it.
        Item first = Drop(0, 0.5f, 0f);
        Assert.True(WaitFor(() => first == null, 1f));
        Item next = Drop(0, -12f, 0f);
        Assert.True(WaitFor(() => next == null, 2.5f));
        // After losing the first item, raccoons[0] must have gone for the new one and eaten it
        // near x -12.
        Assert.True(Vector3.Distance(raccoons[0].transform.position, new Vector3(-12f, 0f, 0f)) < 1.5f);
        NoExceptions();
    }

    // ===== the sea's dressing =====

    [Fact]
    public void DockHidesAtSeaAndDriftersScrollBy()
    {
        GameObject dock = GameObject.Find("Dock");
        SpriteRenderer[] sprites = dock.GetComponentsInChildren<SpriteRenderer>();
        _host.Execute("key Tab");
        // Opening the skill tree with Tab hides the dock's main sprite, and closing the tree shows
        // it again.
        Assert.False(sprites.Single(s => s.name == "Sprite").enabled);
        _host.Execute("click close");
        Assert.True(sprites.Single(s => s.name == "Sprite").enabled);
        GoToSea();
        Assert.False(sprites.Single(s => s.name == "Sprite").enabled);
        Assert.True(sprites.Single(s => s.name == "Beacon").enabled);
        Assert.False(dock.GetComponentInChildren<Animator>().enabled);

        BackgroundDrifter drifter = Named<BackgroundDrifter>("BackgroundDrifter");
        drifter.StartSpawning();
        _host.Wait(1f);
        SeaItem[] drifting = All<SeaItem>().Where(b => b.IsBackgroundDrift).ToArray();
        Assert.NotEmpty(drifting);
        // Every drift bag seen after 1 s lies left of x 32, and StopAndClear removes every one
        // within 0.1 s.
        Assert.All(drifting, b => Assert.True(b.transform.position.x < 32f));
        drifter.StopAndClear();
        _host.Wait(0.1f);
        Assert.DoesNotContain(All<SeaItem>(), b => b.IsBackgroundDrift);

        _host.Execute("click seabutton");
        Assert.True(sprites.Single(s => s.name == "Sprite").enabled);
        // An animator that game code switches off after the start stays off once the skill tree closes.
        Animator gull = dock.GetComponentInChildren<Animator>();
        gull.enabled = false;
        _host.Execute("key Tab");
        _host.Execute("click close");
        Assert.False(gull.enabled);
        NoExceptions();
    }
}
