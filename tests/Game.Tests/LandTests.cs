/*
 * Starts the main scene in a fresh host for every test. Each test drops items or spawns generators
 * and workers, moves the cursor and lets time pass with Wait, then checks money, gum, GameStats
 * counters, the bin and the scene objects. The constructor removes the special crates and parks
 * the cursor at (30, -20), away from the items. Tests return the cursor there between pickups, so
 * each hover collects only what lies under it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GarbageGrowth;
using Lean.Pool;
using Steamworks;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.UnityConsent;
using Xunit;

/// <summary>
/// The land of the main scene as the host builds it: generators, items, the
/// cursor, bins and cars, item behaviours, rarity and gum, workers, the land pickup area, achievements,
/// analytics, the Steam check and the dressing.
/// </summary>
public class LandTests : SceneTest
{
    readonly GameManager _gm;
    readonly Bin _bin;

    public LandTests()
    {
        _host = GameHost.Start(_dir, _log);
        _gm = Gm;
        _bin = GameObject.FindGameObjectWithTag("Bin").GetComponent<Bin>();
        // The special-crate spawner's first crate lies at the land's center; the tests use their own.
        foreach (SpecialItem crate in UnityEngine.Object.FindObjectsByType<SpecialItem>(FindObjectsSortMode.None))
            LeanPool.Despawn(crate.gameObject);
        _host.Execute("mouse 30 -20");
        _host.Wait(0.1f);
    }

    Worker SpawnWorker(string type, int upgradeId)
    {
        // Spawns from the prefab named Worker:<type> with the given upgrade id at level 1; the
        // short wait lets the worker appear before it is looked up.
        WorkerManager.Instance.SpawnWorker(Named<GameObject>("Worker:" + type), new UpgradeState { id = upgradeId, currentLevel = 1 });
        _host.Wait(0.1f);
        // The last worker found is taken as the new one. It is moved to (-3, 0), so the tests
        // measure their drop distances from there.
        Worker worker = UnityEngine.Object.FindObjectsByType<Worker>(FindObjectsSortMode.None).Last();
        worker.transform.position = new Vector3(-3f, 0f, 0f);
        return worker;
    }

    [Fact]
    public void StartBuildsTheLandAndCreatesTheSave()
    {
        // Starting the host alone must write SaveUpgrades.json into the test folder.
        Assert.True(File.Exists(Path.Combine(_dir, "SaveUpgrades.json")));
        Assert.Single(_gm.binComponents);
        Assert.Equal(50, _bin.maxTrashCount);
        Assert.NotNull(GameObject.FindGameObjectWithTag("MouseArea").GetComponent<Mouse>());
        Assert.Equal(13, Named<ItemList>("ItemList").items.Count);
        // Each of the 13 item prefabs must carry an Item whose id equals its index in the list.
        Assert.All(Named<ItemList>("ItemList").items.Select((p, i) => (p, i)), e => Assert.Equal(e.i, e.p.GetComponent<Item>().id));
        Assert.Equal(new[] { 0, 1, 2 }, Named<WorkerList>("WorkerList").GetWorkerIds());
        Assert.Equal(3, _gm.workerInfos.Count);
        NoExceptions();
    }

    [Fact]
    public void GeneratorThrowsItemsThatLand()
    {
        GeneratorManager.Instance.SpawnGenerator(Named<GameObject>("Generator:0"), new UpgradeState { id = 1, currentLevel = 1 }, 6f);
        _host.Wait(6f);
        // Over 6 s at least two items must have been thrown, and every item on the land must have
        // stopped below y = 4.
        Assert.True(GameStats.TrashProducedByGenerators >= 2);
        Item[] landed = _gm.workersItem.Select(g => g.GetComponent<Item>()).ToArray();
        Assert.NotEmpty(landed);
        Assert.All(landed, i => Assert.True(i._hasStopped && i.transform.position.y < 4f));
        NoExceptions();
    }

    [Fact]
    public void GeneratorBoughtLaterDropsFromTheSky()
    {
        _host.Wait(1f);
        GeneratorManager.Instance.SpawnGenerator(Named<GameObject>("Generator:0"), new UpgradeState { id = 1, currentLevel = 1 }, 6f);
        _host.Wait(0.05f);
        Generator generator = UnityEngine.Object.FindObjectsByType<Generator>(FindObjectsSortMode.None).Single();
        // A generator bought after the first second appears above y = 20, lands between 4.7 and
        // 7.3 within 1.2 s and leaves a crack.
        Assert.True(generator.transform.position.y > 20f);
        _host.Wait(1.2f);
        Assert.InRange(generator.transform.position.y, 4.7f, 7.3f);
        Assert.Contains(UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name == "Crack(Clone)");
        NoExceptions();
    }

    [Fact]
    public void SpawnsAskedTogetherRunAFewAFrame()
    {
        for (int i = 0; i < 13; i++)
            GeneratorManager.Instance.SpawnGenerator(Named<GameObject>("Generator:0"), new UpgradeState { id = 1, currentLevel = 13 }, 6f);
        // Only one frame passes, so the check sees the queue part-way through.
        _host.Wait(GameHost.FrameTime);
        // At most 12 a frame; until the queue is empty the generators throw nothing.
        Assert.True(GeneratorManager.IsRestoring);
        Assert.InRange(UnityEngine.Object.FindObjectsByType<Generator>(FindObjectsSortMode.None).Length, 2, 12);
        _host.Wait(0.2f);
        // 0.2 s more empties the queue: restoring is over and all 13 generators exist.
        Assert.False(GeneratorManager.IsRestoring);
        Assert.Equal(13, UnityEngine.Object.FindObjectsByType<Generator>(FindObjectsSortMode.None).Length);
    }

    [Fact]
    public void UnlockedGumTurnsNewItemsToGum()
    {
        _gm.bubbleGumUnlocked = true;
        // With gum unlocked, an additiveGum of 100 on item 0's data must make every item thrown
        // within 4 s a gum item.
        MainScene.LastScene.ItemDatas[0].additiveGum = 100;
        GeneratorManager.Instance.SpawnGenerator(Named<GameObject>("Generator:0"), new UpgradeState { id = 1, currentLevel = 1 }, 6f);
        _host.Wait(4f);
        Assert.NotEmpty(_gm.allItems);
        Assert.All(_gm.allItems, g => Assert.True(g.GetComponent<Item>().isBubbleGum));
    }

    [Fact]
    public void CursorSendsItemsToTheBinAndPays()
    {
        Drop(1, 0f, 0f);
        Drop(1, 0.3f, 0.2f);
        Hover(0f, 0f, 0.2f);
        // Hovering over two id-1 items pays 3 each, puts 2 items in the bin and leaves a floating
        // gain text.
        Assert.Equal(6, _gm.money);
        Assert.Equal(2, GameStats.TrashAddedToBin);
        Assert.Equal(2, _bin.trashCount);
        Assert.NotEmpty(UnityEngine.Object.FindObjectsByType<GainText>(FindObjectsSortMode.None));
        _host.Wait(1.5f);
        // 1.5 s later the collected items must be gone from allItems.
        Assert.Empty(_gm.allItems);
        NoExceptions();
    }

    [Fact]
    public void GoldenAndDiamondItemsPayMore()
    {
        Drop(0, 0f, 0f).ToGolden();
        Hover(0f, 0f, 0.2f);
        // An id-0 item pays 1 in the other tests, so a golden one pays exactly the golden
        // multiplier.
        Assert.Equal(_gm.GoldenValueMultiplier, _gm.money);
        // The cursor leaves before the next drop, so that item is not collected as soon as it
        // lands.
        Hover(30f, -20f, 0.1f);
        Drop(0, 5f, 0f).ToDiamond();
        Hover(5f, 0f, 0.2f);
        // The diamond's pay is added to the first: 1 times each multiplier.
        Assert.Equal(_gm.GoldenValueMultiplier + _gm.DiamondValueMultiplier, _gm.money);
    }

    [Fact]
    public void FullBinTurnsItemsAwayWithAnArc()
    {
        _bin.trashCount = _bin.maxTrashCount;
        Item item = Drop(0, 0f, 0f);
        Hover(0f, 0f, 0.1f);
        // With the bin at its limit the item is refused: nothing is paid, the cursor releases it,
        // and it is either in flight or moved off y = 0.
        Assert.Equal(0, _gm.money);
        Assert.False(item.grabbable.mouseClaimed);
        Assert.True(item.IsInFlight() || item.transform.position.y != 0f);
    }

    [Fact]
    public void SuperTrashWaitsForItsCountdown()
    {
        Item super = Drop(MainScene.SuperTrashId, 0f, 0f);
        Hover(0f, 0f, 2f);
        Assert.Equal(0, GameStats.TrashAddedToBin);
        string countdown = super.GetComponentsInChildren<TMPro.TMP_Text>().First().text;
        // After 2 s of hovering, the countdown still shows 2.x s or 3.x s and nothing has gone in.
        Assert.Matches(@"^[23]\.\ds$", countdown);
        _host.Wait(3.5f);
        Assert.Equal(1, GameStats.TrashAddedToBin);
        // 3.5 s later it has gone in, paying 100 and taking 5 places in the bin.
        Assert.Equal(100, _gm.money);
        Assert.Equal(5, _bin.trashCount);
    }

    [Fact]
    public void SpecialItemRunsItsBehaviourAfterTheCountdown()
    {
        GameObject crate = LeanPool.Spawn(Named<GameObject>("SpecialItem"), new Vector3(0f, 0f, 0f), Quaternion.identity);
        Hover(0f, 0f, 1f);
        // After 1 s of hovering the crate is still there. One second more and it is gone with the
        // generator speed multiplier at 2, which is back to 1 within the next 10 s.
        Assert.True(crate.activeSelf);
        Assert.Equal(1f, _gm.GeneratorSpeedMultiplier);
        _host.Wait(1f);
        Assert.False(crate.activeSelf);
        Assert.Equal(2f, _gm.GeneratorSpeedMultiplier);
        _host.Wait(10f);
        Assert.Equal(1f, _gm.GeneratorSpeedMultiplier);
    }

    [Fact]
    public void FullBinSendsACarThatEmptiesIt()
    {
        // One place short of full, so this item fills the bin and one car is sent.
        _bin.trashCount = _bin.maxTrashCount - 1;
        Drop(0, 0f, 0f);
        Hover(0f, 0f, 0.1f);
        RecycleCar car = Assert.Single(RecycleCar.Active);
        Assert.Equal("RecycleCar(Clone)", car.name);
        Assert.True(_bin.CheckTrashFilled());
        _host.Wait(5.5f);
        // Within 5.5 s the car has emptied the bin; a second later it is further right, driving
        // off.
        Assert.Equal(0, _bin.trashCount);
        float dumpX = car.transform.position.x;
        _host.Wait(1f);
        Assert.True(car.transform.position.x > dumpX);
        NoExceptions();
    }

    [Fact]
    public void ExplosiveLoadSpeedsTheCarAndLeavesExplosions()
    {
        _bin.trashCount = _bin.maxTrashCount - 1;
        Drop(3, 0f, 0f);
        Hover(0f, 0f, 0.1f);
        // Speed 6: the car reaches the bin in 5 / 6 s and dumps half a second later.
        _host.Wait(1.5f);
        Assert.Equal(0, _bin.trashCount);
        _host.Wait(0.5f);
        // Half a second after the dump, an active explosion must be in the scene.
        Assert.Contains(GameObject.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name == "Explosion(Clone)" && t.gameObject.activeSelf);
    }

    [Fact]
    public void GumCarIsSentOnceBubbleGumCarsAreUnlocked()
    {
        _gm.canSpawnBubbleGumCar = true;
        _gm.bubbleGumUnlocked = true;
        _bin.trashCount = _bin.maxTrashCount - 1;
        Drop(2, 0f, 0f);
        Hover(0f, 0f, 0.1f);
        // With both flags set, the one car sent is the gum car.
        Assert.Equal("BubbleGumCar(Clone)", Assert.Single(RecycleCar.Active).name);
        NoExceptions();
    }

    [Fact]
    public void MagnetPullsNearbyItemsAndTakesTheirValue()
    {
        Item bottle = Drop(0, 3f, 0f);
        Item magnet = Drop(5, 0f, 0f);
        // The magnet is worth 7 the moment it lands. In the following second it pulls the bottle
        // from 3 units away to within 1 unit.
        Assert.Equal(5 + 2, magnet.moneyValue);
        _host.Wait(1f);
        Assert.True(Vector3.Distance(bottle.transform.position, magnet.transform.position) < 1f);
    }

    [Fact]
    public void AuraBoostsWorkersInItsRadius()
    {
        Worker worker = SpawnWorker("Normal", 20);
        // The rod lies 1 unit from the worker, inside the aura's radius.
        Drop(6, worker.transform.position.x + 1f, worker.transform.position.y);
        _host.Wait(0.3f);
        Assert.True(worker.IsAuraBoosted);
        Assert.Equal(2f, worker.AuraMoneyMult);
        // The boosted worker carries the rod itself to the bin: 5 paid twice.
        _host.Wait(2f);
        Assert.Equal(1, GameStats.TrashAddedToBin);
        Assert.Equal(10, _gm.money);
    }

    [Fact]
    public void ChainExplosionSendsNeighboursToTheBin()
    {
        // A chance of 100 makes every chain step fire.
        Named<ItemChainExplodes>("ItemBehavior:ItemChainExplodes").chainChance = 100;
        Drop(0, 1.5f, 0f);
        Drop(0, 3f, 0f);
        Drop(4, 0f, 0f);
        Hover(0f, 0f, 0.1f);
        Hover(30f, -20f, 0.5f);
        // The explosive and both bottles, 1.5 and 3 units away, all reach the bin, and an
        // explosion is left behind.
        Assert.Equal(3, GameStats.TrashAddedToBin);
        Assert.Contains(GameObject.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name == "Explosion(Clone)");
        // With the bin full, a neighbour the chain reaches stays where it lies and keeps its gum.
        _bin.trashCount = _bin.maxTrashCount - 1;
        Item neighbour = Drop(0, 2.5f, 0f);
        Drop(4, 0f, 0f);
        Hover(0f, 0f, 0.1f);
        Hover(30f, -20f, 0.5f);
        Assert.Equal(1, neighbour.gumValue);
    }

    [Fact]
    public void BigExplosionSendsEverythingInItsRadiusToTheBin()
    {
        _gm.ChainBigExplosionUnlocked = true;
        // The big explosion needs both the unlock flag and a chance of 100.
        Named<ItemChainExplodes>("ItemBehavior:ItemChainExplodes").bigExplosionChance = 100;
        Drop(0, 6f, 0f);
        Drop(0, -5f, 3f);
        Drop(4, 0f, 0f);
        Hover(0f, 0f, 0.1f);
        Hover(30f, -20f, 0.1f);
        // Bottles 6 units away and at (-5, 3), about 5.8 units away, are still within the big
        // explosion's reach.
        Assert.Equal(3, GameStats.TrashAddedToBin);
        Assert.Contains(GameObject.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name == "BigExplosion(Clone)");
    }

    [Fact]
    public void SplitItemBreaksIntoSmallerPieces()
    {
        // The cursor reaches the bag's edge but not the point above it where the pieces appear.
        Drop(7, 0f, 0f);
        Hover(1.2f, -0.5f, 0.1f);
        Hover(30f, -20f, 0.2f);
        Item[] pieces = _gm.allItems.Select(g => g.GetComponent<Item>()).ToArray();
        Assert.Equal(3, pieces.Length);
        // Each of the 3 pieces is an id-0 item worth 10 money and 2 gum.
        Assert.All(pieces, p => Assert.Equal((0, 10, 2), (p.id, p.moneyValue, p.gumValue)));
    }

    [Fact]
    public void ShockTurnsNearbyItemsToGum()
    {
        Item near = Drop(0, 2f, 0f);
        Item far = Drop(0, 9f, 0f);
        Drop(8, 0f, 0f);
        _host.Wait(0.3f);
        // Within 0.3 s the item 2 units away turns to gum, while the one 9 units away does not.
        Assert.True(near.isBubbleGum);
        Assert.False(far.isBubbleGum);
    }

    [Fact]
    public void FishLosesHalfItsValue()
    {
        Item fish = Drop(9, 0f, 0f);
        _host.Wait(2.5f);
        // Midway its value lies between 7 and 11; by 5.5 s it has settled at 6.
        Assert.InRange(fish.moneyValue, 7, 11);
        _host.Wait(3f);
        Assert.Equal(6, fish.moneyValue);
    }

    [Fact]
    public void GumIsPaidOnceBubbleGumIsUnlocked()
    {
        Drop(2, 0f, 0f);
        Hover(0f, 0f, 1.5f);
        // Before the unlock, the id-2 item pays no gum; after it, the same item pays 2.
        Assert.Equal(0, _gm.gum);
        _gm.bubbleGumUnlocked = true;
        Hover(30f, -20f, 0.1f);
        Drop(2, 0f, 0f);
        Hover(0f, 0f, 1.5f);
        Assert.Equal(2, _gm.gum);
    }

    [Fact]
    public void WorkerCarriesTrashToTheBin()
    {
        Worker worker = SpawnWorker("Normal", 20);
        // The bottle lies 3 units to the worker's right; within 4 s it is carried to the bin and
        // pays 1.
        Drop(0, worker.transform.position.x + 3f, worker.transform.position.y);
        _host.Wait(4f);
        Assert.Equal(1, GameStats.TrashAddedToBin);
        Assert.Equal(1, _gm.money);
        NoExceptions();
    }

    [Fact]
    public void GoldenWorkerIsGoldAndOthersLeaveGoldenItems()
    {
        Worker dog = SpawnWorker("Dog", 21);
        Drop(0, 0f, 0f, golden: true);
        _host.Wait(3f);
        // A plain Dog worker leaves the golden item alone for 3 s.
        Assert.Equal(0, GameStats.TrashAddedToBin);
        // Setting isGolden on entry 1 of workerInfos makes the next Dog golden: it shows sprite 1
        // of the prefab's list and takes the golden item within 3.5 s.
        _gm.workerInfos[1].isGolden = true;
        Worker golden = SpawnWorker("Dog", 21);
        _host.Wait(1.5f);
        Assert.Equal(Named<GameObject>("Worker:Dog").GetComponent<Worker>().workerSprites[1].Sprite, golden.GetComponentInChildren<SpriteRenderer>().sprite);
        Assert.NotEqual(golden.GetComponentInChildren<SpriteRenderer>().sprite, dog.GetComponentInChildren<SpriteRenderer>().sprite);
        _host.Wait(2f);
        Assert.Equal(1, GameStats.TrashAddedToBin);
    }

    [Fact]
    public void TeamworkWorkersShareASuperTrash()
    {
        // Teamwork is unlocked before the two Super workers spawn; the super trash 2 units from
        // the first must go in once within 8 s.
        WorkerManager.Instance.UnlockWorkerTeamwork();
        Worker first = SpawnWorker("Super", 22);
        Worker second = SpawnWorker("Super", 22);
        Drop(MainScene.SuperTrashId, first.transform.position.x + 2f, first.transform.position.y);
        _host.Wait(8f);
        Assert.Equal(1, GameStats.TrashAddedToBin);
        NoExceptions();
    }

    [Fact]
    public void LandPickupAreaSellsItemsAtOnceAndSlidesAwayWhenFull()
    {
        PickupArea area = Named<PickupArea>("PickupArea");
        Vector3 center = area.transform.position;
        Item item = Drop(1, center.x + 1f, center.y);
        _host.Wait(0.2f);
        // Within 0.2 s the area has taken the id-1 item: it is disabled, pays 3 and no gum, and
        // counts as added to the bin.
        Assert.False(item.gameObject.activeSelf);
        Assert.Equal(3, _gm.money);
        Assert.Equal(0, _gm.gum);
        Assert.Equal(1, GameStats.TrashAddedToBin);
        // Together with the first item, PickupStorage - 1 more fill the area. It is then full and
        // slid over 4 units right, then back at its x within 2.5 s more.
        for (int i = 0; i < _gm.PickupStorage - 1; i++) Drop(0, center.x, center.y + 0.5f);
        _host.Wait(2.2f);
        Assert.True(area.IsFull);
        Assert.True(area.transform.position.x > center.x + 4f);
        _host.Wait(2.5f);
        Assert.False(area.IsFull);
        Assert.Equal(center.x, area.transform.position.x, 3);
    }

    [Fact]
    public void AchievementsReachSteamOnce()
    {
        Drop(0, 0f, 0f).ToGolden();
        Hover(0f, 0f, 2.5f);
        Hover(30f, -20f, 0.1f);
        Drop(0, 0f, 0f).ToGolden();
        Hover(0f, 0f, 2.5f);
        // Two golden pickups, yet each achievement name must appear once in AchievementsSet.
        Assert.Equal(1, SteamUserStats.AchievementsSet.Count(a => a == "ACH_FIRST_TRASH"));
        Assert.Equal(1, SteamUserStats.AchievementsSet.Count(a => a == "ACH_GOLDEN_TRASH"));
    }

    [Fact]
    public void AnalyticsConsentAndSessionEnd()
    {
        // Analytics consent must already be granted once the host has started.
        Assert.Equal(ConsentStatus.Granted, EndUserConsent.GetConsentState().AnalyticsIntent);
        _host.Execute("quit");
        // Quitting through the host must send a session_end event.
        Assert.Contains(AnalyticsService.Instance.Sent, e => e.Name == "session_end");
    }

    [Fact]
    public void SteamCheckLogsTheUser()
    {
        // The whole line logged at start is matched, including the user name, app id 480 and the
        // logged-on state.
        Assert.Contains("[SteamInitCheck] OK. Steam user: Player | AppID Steam sees: 480 | Logged on: True", _log.ToString());
    }

    [Fact]
    public void DressingRunsAndTurnsGenerators()
    {
        GeneratorManager.Instance.SpawnGenerator(Named<GameObject>("Generator:0"), new UpgradeState { id = 1, currentLevel = 1 }, 6f);
        _host.Wait(0.1f);
        Generator generator = UnityEngine.Object.FindObjectsByType<Generator>(FindObjectsSortMode.None).Single();
        generator.transform.position = new Vector3(9.8f, 6f, 0f);
        generator.moveDirection = Vector3.right;
        _host.Wait(1f);
        // Placed at x 9.8 and heading right, the generator must turn back within 1 s; moved to
        // -17.5, it must be beyond x 5 within 0.2 s.
        Assert.True(generator.moveDirection.x < 0f);
        generator.transform.position = new Vector3(-17.5f, 6f, 0f);
        _host.Wait(0.2f);
        Assert.True(generator.transform.position.x > 5f);
        Assert.All(UnityEngine.Object.FindObjectsByType<RandomSprite>(FindObjectsSortMode.None).Where(r => r.name == "Tree"),
            r => Assert.StartsWith("Tree", r.GetComponent<SpriteRenderer>().sprite.name));
        // The camera's orthographic size must be 11.
        Assert.Equal(11f, Camera.main.orthographicSize);
        // Trees sort against the drone tagged "Player" (y within -4..5): the one above it draws behind, the one below in front.
        SpriteDepth[] depths = UnityEngine.Object.FindObjectsByType<SpriteDepth>(FindObjectsSortMode.None);
        Assert.Equal("Default", depths.Single(d => d.transform.position.y == 7f).GetComponent<SpriteRenderer>().sortingLayerName);
        Assert.Equal("Above All", depths.Single(d => d.transform.position.y == -6f).GetComponent<SpriteRenderer>().sortingLayerName);
        Assert.True(ShadowManager.Instance.transform.childCount > 5);
        _host.Wait(20f);
        // The skill tree hides the land and its generators, and shows them again once closed.
        SpriteRenderer tree = GameObject.Find("Tree").GetComponent<SpriteRenderer>();
        _host.Execute("key Tab");
        Assert.True(SkillTreeManager.SkillTreeOpen);
        Assert.False(tree.enabled || generator.GetComponentInChildren<SpriteRenderer>().enabled);
        _host.Execute("key Tab");
        Assert.True(tree.enabled && generator.GetComponentInChildren<SpriteRenderer>().enabled);
        // A squash set on the prefab flattens the shadows of its items by that much.
        BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
        // squash is private, so it is written through reflection; GetComponentInChildren(true)
        // also finds a shadow on an inactive child of the prefab.
        typeof(PixelArtShadow).GetField("squash", field).SetValue(Named<GameObject>("Item:1").GetComponentInChildren<PixelArtShadow>(true), 0.3f);
        PixelArtShadow shadow = Drop(1, 0f, 0f).GetComponentInChildren<PixelArtShadow>();
        // The dropped copy's private shadow transform must have a y scale of 0.3.
        Assert.Equal(0.3f, ((Transform)typeof(PixelArtShadow).GetField("_shadowTransform", field).GetValue(shadow)).localScale.y);
        NoExceptions();
    }
}
