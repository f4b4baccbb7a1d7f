/*
 * Plays the skill tree through the host: every test first writes a save with TreeSave, giving a
 * gum amount and the listed nodes bought and unlocked, then launches the host. NodeUI maps a node
 * id to its VisualElement through the manager's nodeUIList. Buy turns that element into its
 * 1-based position among all shown "node" elements, which is what the host's click command takes.
 * State reads the manager's live UpgradeState, so it can also be edited to set up a test.
 * Assertions follow gum, levels, the save file, shown and locked elements, GameManager values,
 * spawned objects, and the Steam achievement and analytics records.
 */
using System;
using System.IO;
using System.Linq;
using Steamworks;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// The skill tree and its upgrade logics, played through the host: Tab and the buttons open it, nodes
/// bought for gum reveal their children and are saved, ctrl buys as many levels as the gum allows, demo locks, pan
/// and zoom, the breathe hint, node 39's workers tab, the full-tree achievement, and the logics on purchase and load.
/// </summary>
public class SkillTreeTests : SceneTest
{
    /// <summary>
    /// nodes follows the optional parameters, so tests pass demo explicitly whenever they list
    /// nodes; calling Start again relaunches from a new save.
    /// </summary>
    void Start(double gum, bool demo = false, params (int id, int level)[] nodes)
    {
        TreeSave.Write(_dir, gum, nodes);
        _host = GameHost.Start(_dir, _log, demo);
        _host.Wait(0.5f);
    }

    /// <summary>
    /// Looked up fresh each time, so after a relaunch it refers to the new scene's manager.
    /// </summary>
    static SkillTreeManager Tree => MainScene.LastScene.Get<SkillTreeManager>("SkillTreeManager");
    static UpgradeState State(int id) => Tree.GetNodeUpgradeState(MainScene.LastScene.Get<NodeData>("Node:" + id));
    static VisualElement Root => MainScene.LastScene.Get<UIDocument>("SkillTreeUI").rootVisualElement;
    /// <summary>
    /// First throws if no node UI carries that id.
    /// </summary>
    static VisualElement NodeUI(int id) => Tree.nodeUIList.First(p => p.Value.id == id).Key;
    static bool Shown(VisualElement e) => UIHost.IsShown(e);
    /// <summary>
    /// A node counts as locked while its lock overlay is shown, even when the node itself is
    /// visible.
    /// </summary>
    static bool Locked(int id) => Shown(NodeUI(id).Q("lock"));
    /// <summary>The tooltip label of the last hovered node.</summary>
    static string Tip(string label) => Root.Query<Label>(label).ToList().Single(Shown).text;

    void Buy(int id, bool ctrl = false)
    {
        // IndexOf gives -1 for a node that is not in the shown list, which becomes 0 and fails the
        // assertion below with the node id.
        int number = UIHost.Find("node").IndexOf(NodeUI(id).Q("node")) + 1;
        Assert.True(number > 0, "node " + id + " is not shown");
        _host.Execute("click node " + number + (ctrl ? " ctrl" : ""));
    }

    [Fact]
    public void TabOpensTheTreeAndANodeBoughtForGumRevealsItsChildrenAndSaves()
    {
        Start(250);
        // Tab pressed with Alt held does not open the tree.
        _host.Execute("hold LeftAlt");
        _host.Execute("key Tab");
        _host.Execute("release LeftAlt");
        Assert.False(Shown(Root.Q("main")));
        _host.Execute("key Tab");
        Assert.True(Shown(Root.Q("main")) && SkillTreeManager.SkillTreeOpen);
        // Node 0 is visible from the start but locked; node 1 stays hidden until something unlocks
        // it.
        Assert.True(Shown(NodeUI(0).Q("node")) && Locked(0));
        Assert.False(Shown(NodeUI(1).Q("node")));

        Buy(MainScene.FirstNode);
        // The first node's first level costs 100 (250 - 150).
        Assert.Equal(150, Gm.gum);
        Assert.Equal(1, State(MainScene.FirstNode).currentLevel);
        // Its logic gives bottles (item 0) one bubble gum extra income.
        Assert.Equal(1, Gm.itemDatas[0].bubbleGumExtraIncome);
        Assert.True(State(0).unlocked && !Locked(0));
        // Buying the first node unlocks node 0 and reveals node 1, which is still locked.
        Assert.True(Shown(NodeUI(1).Q("node")) && Locked(1));
        // The tooltip shows the next level's cost: 100 * 1.5 = 150.
        Assert.Equal(("Sticky Bottles", "1/5", "150"), (Tip("title"), Tip("level"), Tip("cost")));
        var saved = JsonUtility.FromJson<SaveData>(File.ReadAllText(Path.Combine(_dir, "SaveUpgrades.json")));
        Assert.Equal(1, saved.nodeStates[MainScene.FirstNode].currentLevel);
        // The purchase is saved at once, both the level and the unlock of node 0.
        Assert.True(saved.nodeStates[0].unlocked);

        _host.Execute("click close");
        // Closing the tree clears both the panel and the static SkillTreeOpen flag.
        Assert.False(Shown(Root.Q("main")) || SkillTreeManager.SkillTreeOpen);
        _host.Execute("click skilltree");
        Assert.True(Shown(Root.Q("main")));
    }

    [Fact]
    public void CtrlClickBuysAsManyLevelsAsTheGumAllowsUpToMax()
    {
        Start(1000);
        _host.Execute("key Tab");
        Buy(MainScene.FirstNode, ctrl: true);
        // 100, 150, 225 and 337 (1.5 times more a level); the fifth, 506, is more than the 188 left.
        Assert.Equal(4, State(MainScene.FirstNode).currentLevel);
        // 1000 - (100 + 150 + 225 + 337) = 188.
        Assert.Equal(188, Gm.gum);
        Assert.False(Shown(NodeUI(MainScene.FirstNode).Q("max")));
        Gm.AddGum(10000);
        Buy(MainScene.FirstNode, ctrl: true);
        // The first ctrl-click buys level 5 for 506; the second does nothing at the maximum, so
        // gum is 10188 - 506.
        Buy(MainScene.FirstNode, ctrl: true);
        Assert.Equal(5, State(MainScene.FirstNode).currentLevel);
        Assert.Equal(10188 - 506, Gm.gum);
        // The max badge appears after a delay.
        _host.Wait(0.6f);
        Assert.True(Shown(NodeUI(MainScene.FirstNode).Q("max")));
        Assert.Equal(("5/5", "MAX"), (Tip("level"), Tip("cost")));
    }

    [Fact]
    public void TooLittleGumOrALockedPreviewBuysNothing()
    {
        Start(99);
        _host.Execute("key Tab");
        Buy(MainScene.FirstNode);
        Assert.Equal(0, State(MainScene.FirstNode).currentLevel);
        // 99 is one short of the 100 the first level costs, so nothing is taken.
        Assert.Equal(99, Gm.gum);
        Gm.AddGum(1000);
        Buy(0);
        // The click is refused because the lock overlay covers the node, and the gum stays at
        // 1099.
        Assert.Contains("click: node is covered by lock", _log.ToString());
        Assert.False(State(0).unlocked);
        Assert.Equal(1099, Gm.gum);
    }

    [Fact]
    public void DemoBuildLocksTheFullGamesNodesBehindDemoMarkers()
    {
        // Faster Party Animals (30), the last of the demo's spine, opens Faster Scrappers (57).
        var spine = new[] { (MainScene.FirstNode, 1), (15, 1), (18, 1), (22, 1), (26, 1), (30, 1) };
        // Demo build with the demo's spine already bought, which leaves node 57 reachable.
        Start(1e6, true, spine);
        Assert.True(Gm.DemoBuild);
        _host.Execute("key Tab");
        // Exactly one demo marker is shown, at the edge of the demo's part of the tree.
        Assert.Single(UIHost.Find("demomarker"));
        Buy(57);
        Assert.Equal(0, State(57).currentLevel);
        // The refused purchase takes no gum.
        Assert.Equal(1e6, Gm.gum);
        Assert.True(Shown(UIHost.Find("demo").Single()));
        // The demo panel appears instead of the node tooltip, so no level label is shown.
        Assert.Empty(UIHost.Find("level"));

        // The same save under the full build has no markers, and node 57 can be bought.
        Start(1e6, false, spine);
        Assert.False(Gm.DemoBuild);
        _host.Execute("key Tab");
        Assert.Empty(UIHost.Find("demomarker"));
        Buy(57);
        Assert.Equal(1, State(57).currentLevel);
    }

    [Fact]
    public void DragPansAndTheWheelZoomsWithinTheirLimits()
    {
        Start(0);
        _host.Execute("key Tab");
        VisualElement mover = Root.Q("mover"), container = Root.Q("container"), background = Root.Q("background");
        _host.Execute("wheel main -50");
        // A wheel delta of -50 zooms to 3.
        Assert.Equal(3f, mover.resolvedStyle.scale.value.x);
        _host.Execute("wheel main -1000");
        // A larger delta stops at the upper limit of 4.
        Assert.Equal(4f, mover.resolvedStyle.scale.value.x);
        _host.Execute("drag main 400 -200");
        // A drag moves the tree by its length over the zoom.
        Assert.Equal((100f, -50f), (container.resolvedStyle.translate.x.value, container.resolvedStyle.translate.y.value));
        // The background moves a tenth as far as the container: 100 / 10 and -50 / 10.
        Assert.Equal((10f, -5f), (background.resolvedStyle.translate.x.value, background.resolvedStyle.translate.y.value));
        _host.Execute("wheel main 1000");
        // Zooming out stops at the lower limit of 0.2.
        Assert.Equal(0.2f, mover.resolvedStyle.scale.value.x, 4);
        _host.Execute("drag main 5000 -5000");
        // At zoom 0.2 the drag would move the tree by 25000, -25000; the pan is clamped to 2500
        // across and -1000 down.
        Assert.Equal((2500f, -1000f), (container.resolvedStyle.translate.x.value, container.resolvedStyle.translate.y.value));
    }

    [Fact]
    public void AButtonReleasedOutsideTheTreeEndsTheDrag()
    {
        Start(0);
        _host.Execute("key Tab");
        VisualElement main = Root.Q("main"), container = Root.Q("container");
        UIHost.Hover(main);
        // The press starts a drag.
        main.SendEvent(new PointerDownEvent());
        // Out into the game world, where the button is released; then back over the tree with no button held.
        UIHost.Leave();
        UIHost.Hover(main);
        main.SendEvent(new PointerMoveEvent { deltaPosition = new Vector3(100f, 50f, 0f) });
        // With no button held, the move after re-entering must not pan, so the translate stays at
        // 0.
        Assert.Equal(0f, container.resolvedStyle.translate.x.value);
    }

    [Fact]
    public void TheTreeButtonBreathesWhileTheFirstNodeIsAffordableAndUnbought()
    {
        // 150 gum covers the first node's 100 while it is unbought, which makes the button pulse.
        Start(150);
        VisualElement button = UIHost.Find("skilltree").Single();
        _host.Wait(0.2f);
        Assert.NotEqual(1f, button.resolvedStyle.scale.value.x);
        _host.Execute("key Tab");
        _host.Wait(0.2f);
        // Opening the tree stops the pulse and puts the scale back to 1.
        Assert.Equal(1f, button.resolvedStyle.scale.value.x);

        // Once the first node is bought there is no pulse, even with enough gum.
        Start(150, false, (MainScene.FirstNode, 1));
        _host.Wait(0.2f);
        Assert.Equal(1f, UIHost.Find("skilltree").Single().resolvedStyle.scale.value.x);
    }

    [Fact]
    public void Node39OpensTheWorkersTabWithABreathingButton()
    {
        // The first node and node 0 are bought, which opens the path to the workers node.
        Start(1000, false, (MainScene.FirstNode, 1), (0, 1));
        // The workers tab starts behind its lock overlay.
        Assert.Single(UIHost.Find("lockworkers"));
        _host.Execute("key Tab");
        Buy(MainScene.WorkersNode);
        Assert.Empty(UIHost.Find("lockworkers"));
        VisualElement workers = UIHost.Find("workers").Single();
        // Buying the workers node removes the lock and badges the tab.
        Assert.True(Shown(workers.Q("newpopup")));
        _host.Wait(0.2f);
        Assert.NotEqual(1f, workers.resolvedStyle.scale.value.x);
        _host.Execute("key Tab");
        _host.Execute("click workers");
        _host.Wait(0.2f);
        // Opening the tab stops the pulse and shows the Worker card first.
        Assert.Equal(1f, workers.resolvedStyle.scale.value.x);
        Assert.Equal("Worker", UIHost.Find("upgradename").OfType<Label>().First().text);
    }

    [Fact]
    public void MaxingTheLastNodeUnlocksTheFullTreeAchievement()
    {
        Start(1e6);
        // Every node at its last level but the root, one level short.
        foreach (NodeData node in MainScene.LastScene.Get<SkillTreeList>("SkillTreeList").nodeDatas)
            State(node.id).currentLevel = node.id == MainScene.FirstNode ? 4 : node.upgradeData.maxLevel;
        // SteamUserStats.AchievementsSet records the achievements set during the test.
        Assert.DoesNotContain("ACH_FULL_SKILL_TREE", SteamUserStats.AchievementsSet);
        _host.Execute("key Tab");
        Buy(MainScene.FirstNode);
        // Buying the root's last level completes the tree and sets the achievement.
        Assert.Contains("ACH_FULL_SKILL_TREE", SteamUserStats.AchievementsSet);
    }

    [Fact]
    public void EachLogicSetsItsValueFromTheLevelOnLoad()
    {
        var all = Enumerable.Range(0, MainScene.NodeCount).Select(id => (id, 1)).ToArray();
        // Node 47 at level 2 checks that its logic follows the level and not just whether the node
        // is bought.
        all[47] = (47, 2);
        Start(0, false, all);
        // The wait gives the load-time logics time to run and spawn.
        _host.Wait(1f);
        // The absence of this log line shows that every node's logic ran without error on load.
        Assert.DoesNotContain("Node replay failed", _log.ToString());
        // Node 15 at level 1 gives a divider of 2, one more than its level, matching the 5 at
        // level 4 later.
        Assert.Equal(2f, Gm.GetFireRateDivider(0));
        Assert.Equal(new object[] { 1.5f, 4f, 120f, 6f, 1.5f, 3, true, true, 1.25f, true, true, true, 0.5f, 15 }, new object[]
        {
            Gm.MouseHoverValue, Gm.GoldenRarityPercent, Gm.GoldenValueMultiplier, Gm.DiamondValueMultiplier, Gm.fishCurrentBoostMultiplier,
            Gm.throwingTimeDivider, Gm.canSpawnBubbleGumCar, Gm.EvolvedAngelSynced, Gm.ThiefSpeedDivider,
            Gm.SharkUnlocked, Gm.HookCarEnabled, Gm.WorkerThrowSkill, Gm.workerInfos[2].extraSpeed, Gm.PickupStorage,
        });
        Assert.Equal((10, 1, 110), (Gm.itemDatas[3].duplicatePercent, Gm.itemDatas[3].bubbleGumExtraIncome, Gm.itemDatas[3].additiveIncome));
        Assert.Equal(110, Gm.seaItemDatas[4].additiveIncome);
        Assert.Equal(0.5f, MainScene.LastScene.Get<ItemAura>("ItemBehavior:ItemAura").extraRadius);
        Assert.True(MainScene.LastScene.Get<Mouse>("Mouse").MouseLightning);
        // Spawns follow the level: two thieves (node 47 at level 2), one angel; the ending is not replayed.
        Assert.Equal(2, UnityEngine.Object.FindObjectsByType<Thief>(FindObjectsSortMode.None).Length);
        Assert.Single(UnityEngine.Object.FindObjectsByType<BBGumAngel>(FindObjectsSortMode.None));
        Assert.False(EndGameSequence.IsPlaying);
        // As after buying DemoLastNode in the super pollution test, the first shop card reads
        // Unknown.
        Assert.Equal("Unknown", UIHost.Find("upgradename").OfType<Label>().First().text);
    }

    [Fact]
    public void AHigherFirerateNodeSpeedsTheGenerators()
    {
        Start(1e5, false, (MainScene.FirstNode, 1));
        // Clicks the first shop button so that a generator is producing before the measurement.
        _host.Execute("click button 1");
        _host.Wait(1f);
        int before = GameStats.TrashProducedByGenerators;
        _host.Wait(9f);
        // Trash produced in nine seconds at the base fire rate.
        int slow = GameStats.TrashProducedByGenerators - before;
        _host.Execute("key Tab");
        Buy(15, ctrl: true);
        Assert.Equal(4, State(15).currentLevel);
        // A divider of 5 at level 4 means the generators should fire five times as often.
        Assert.Equal(5f, Gm.GetFireRateDivider(0));
        _host.Execute("key Tab");
        before = GameStats.TrashProducedByGenerators;
        _host.Wait(9f);
        // The check asks for at least three times the earlier output rather than five, which
        // leaves room for timing jitter in the count.
        Assert.True(GameStats.TrashProducedByGenerators - before >= 3 * slow, slow + " items before, then " + (GameStats.TrashProducedByGenerators - before));
    }

    [Fact]
    public void SuperPollutionSwapsTheShopCardAndRemovesTheOldGenerators()
    {
        // Node 33 bought opens the path to DemoLastNode.
        Start(1e6, false, (33, 1));
        Gm.AddMoney(1000);
        // Three clicks on the first shop button bring Kid to level 3.
        for (int i = 0; i < 3; i++) _host.Execute("click button 1");
        _host.Wait(0.5f);
        // Kids throw bottles (item 0); the Student card opened at level 3 brought a student.
        int Kids() => UnityEngine.Object.FindObjectsByType<Generator>(FindObjectsSortMode.None).Count(g => g.itemPrefab.GetComponent<Item>().id == 0);
        Assert.Equal(3, Kids());
        _host.Execute("key Tab");
        Buy(MainScene.DemoLastNode);
        _host.Execute("key Tab");
        _host.Wait(0.1f);
        // The generators of the old card are removed from the scene.
        Assert.Equal(0, Kids());
        Assert.Equal("Unknown", UIHost.Find("upgradename").OfType<Label>().First().text);
        // The card shown in its place starts at 0 of its 20 levels.
        Assert.Equal("0/20", UIHost.Find("upgradelevel").OfType<Label>().First().text);
    }

    [Fact]
    public void BuyingTheDemosLastNodeRecordsDemoFinishedOnce()
    {
        Start(1e6, false, (33, 1));
        _host.Execute("key Tab");
        Buy(MainScene.DemoLastNode);
        // The second purchase must not send the analytics event again.
        Buy(MainScene.DemoLastNode);
        Assert.Single(AnalyticsService.Instance.Sent, e => e.Name == "demo_finished");
    }
}

/// <summary>Writes the save the tests start from.</summary>
internal static class TreeSave
{
    /// <summary>A save holding that gum, the demo prompt seen, and those nodes bought at those levels.</summary>
    public static void Write(string dir, double gum, params (int id, int level)[] nodes)
    {
        // The prompt is marked seen, so it cannot cover the tree at launch.
        var data = new SaveData { bubblegum = gum, seenDemoMigrationPrompt = true };
        // One state per node in id order, so the list index equals the node id.
        for (int i = 0; i < MainScene.NodeCount; i++) data.nodeStates.Add(new UpgradeState { id = i });
        foreach (var (id, level) in nodes)
        {
            // An id outside 0 to NodeCount - 1 throws here; bought nodes are also marked unlocked.
            data.nodeStates[id].currentLevel = level;
            data.nodeStates[id].unlocked = true;
        }
        File.WriteAllText(Path.Combine(dir, "SaveUpgrades.json"), JsonUtility.ToJson(data));
    }
}
