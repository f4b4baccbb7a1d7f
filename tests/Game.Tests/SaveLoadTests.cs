/*
 * Checks what comes back when a game host starts on a directory holding a save. Each test either
 * plays, quits and starts a new host on the same directory, or writes SaveUpgrades.json with
 * JsonUtility before the first start, so the game reads exactly the states the test chose. The
 * tests expect card states to be matched by id and node states by their position in the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// Save and load through the host: purchases and the running game are written to the save, and a
/// restart restores money, gum, levels with their effects, and the counters.
/// </summary>
public class SaveLoadTests : SceneTest
{
    string SavePath => Path.Combine(_dir, "SaveUpgrades.json");
    static int Count<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None).Length;

    [Fact]
    public void RestartRestoresMoneyGumLevelsAndCounters()
    {
        _host = GameHost.Start(_dir, _log);
        _host.Wait(0.5f);
        Gm.AddMoney(1000);
        Gm.AddGum(7);
        BuyCard("Kid");
        BuyCard("Kid");
        _host.Execute("click upgrades");
        BuyCard("Bigger Hands");
        double money = Gm.money;
        GameStats.TrashAddedToBin = 4;
        GameStats.TrashProducedByGenerators = 9;
        _host.Execute("quit");
        // The static counters are zeroed before the restart, so the later asserts pass only if 4
        // and 9 came back from the save.
        GameStats.TrashAddedToBin = GameStats.TrashProducedByGenerators = 0;

        GameHost.Start(_dir, _log);
        Assert.Equal(money, Gm.money);
        Assert.Equal(7, Gm.gum);
        Assert.Equal(4, GameStats.TrashAddedToBin);
        Assert.Equal(9, GameStats.TrashProducedByGenerators);
        EngineLoop.Run(0.5f);
        Assert.Equal(2, CardLevel(0));
        Assert.Equal(1, CardLevel(24));
        // The logics ran again from the saved levels.
        Assert.Equal(3, Gm.mouseMaxHolding);
        Assert.Equal(2, Count<Generator>());
        Assert.Equal(1, Gm.itemDatas[0].income);
        // The top bar shows the restored money (the gum stays hidden until bubble gum is unlocked).
        Assert.Equal(NumberUtils.SpecialFormat(money), ((Label)UIHost.Find("moneycolor").Single()).text);
        Assert.Empty(UIHost.Find("gum"));
    }

    [Fact]
    public void SavedNode39OpensTheWorkersTab()
    {
        // Forty node states with only node 39 at level 1; money 1e4 lets the test buy a worker and
        // see the balance drop.
        var nodes = Enumerable.Range(0, 40).Select(id => new UpgradeState { id = id }).ToList();
        nodes[39].currentLevel = 1;
        File.WriteAllText(SavePath, JsonUtility.ToJson(new SaveData { nodeStates = nodes, money = 1e4 }));
        _host = GameHost.Start(_dir, _log);
        _host.Wait(0.5f);
        _host.Execute("click workers");
        // The level is read before the purchase, so the check holds whatever level the workers
        // card starts at.
        int level = CardLevel(MainScene.FirstWorkerCard);
        BuyCard("Worker");
        Assert.Equal(level + 1, CardLevel(MainScene.FirstWorkerCard));
        Assert.True(Gm.money < 1e4);
        _host.Wait(0.1f);
        Assert.Equal(level + 1, Count<Worker>());
    }

    [Fact]
    public void SavedStatesReplayTheirLogicsByListIndex()
    {
        // Thirty-one card states where each entry's id equals its list index; only indexes 0, 27,
        // 28 and 30 carry levels, and the save holds 50 money.
        var states = Enumerable.Range(0, 31).Select(id => new UpgradeState { id = id }).ToList();
        states[0] = new UpgradeState { id = 0, currentLevel = 3, unlocked = true };
        states[27] = new UpgradeState { id = 27, currentLevel = 4, unlocked = true };
        states[28] = new UpgradeState { id = 28, currentLevel = 2, unlocked = true };
        states[30] = new UpgradeState { id = 30, currentLevel = 1, unlocked = true };
        File.WriteAllText(SavePath, JsonUtility.ToJson(new SaveData { upgradeStates = states, money = 50 }));

        _host = GameHost.Start(_dir, _log);
        _host.Wait(0.5f);
        Assert.Equal(3, Count<Generator>());
        Assert.Equal(70, Gm.BinStorage);
        Assert.Equal(3, Count<Bin>());
        Assert.True(Gm.bubbleGumUnlocked);
        Assert.Single(UIHost.Find("gum"));
        // Kid at level 3 opened the Student card during the load (with no free level).
        Assert.Equal(0, CardLevel(1));
        Assert.Contains(UIHost.Find("upgradename"), l => ((Label)l).text == "Student");
        _host.Execute("click upgrades");
        Assert.DoesNotContain(UIHost.Find("upgradename"), l => ((Label)l).text == "Bubble Gum");
    }

    [Fact]
    public void ASaveFromLongerListsStillLoadsByIdAndNodeIndex()
    {
        // The save's lists held a card (id 99, first) and a node (last) that the game has since dropped.
        var states = Enumerable.Range(-1, 35).Select(id => new UpgradeState { id = id < 0 ? 99 : id }).ToList();
        states[1] = new UpgradeState { id = 0, currentLevel = 3, unlocked = true };
        // One more node state than the game has; the extra entry comes last, while FirstNode keeps
        // its own index.
        var nodes = Enumerable.Range(0, MainScene.NodeCount + 1).Select(id => new UpgradeState { id = id }).ToList();
        nodes[MainScene.FirstNode] = new UpgradeState { id = MainScene.FirstNode, currentLevel = 1, unlocked = true };
        File.WriteAllText(SavePath, JsonUtility.ToJson(new SaveData { upgradeStates = states, nodeStates = nodes }));
        _host = GameHost.Start(_dir, _log);
        _host.Wait(0.5f);
        NoExceptions();
        // Card 0 gets level 3 although its state sits at index 1, and the node at FirstNode still
        // takes effect.
        Assert.Equal(3, CardLevel(0));
        Assert.Equal(3, Count<Generator>());
        Assert.Equal(1, Gm.itemDatas[0].bubbleGumExtraIncome);
    }

    /// <summary>
    /// A whitespace-only file and a truncated JSON object must both give a fresh start: no money, a
    /// free first card, and a save rewritten with an empty card list.
    /// </summary>
    [Theory]
    [InlineData("  \n")]
    [InlineData("{\"money\": 12,")]
    public void BlankOrBrokenSaveIsReplacedByAFreshOne(string content)
    {
        File.WriteAllText(SavePath, content);
        _host = GameHost.Start(_dir, _log);
        _host.Wait(0.5f);
        Assert.Equal(0, Gm.money);
        Assert.Equal("FREE", UIHost.Find("cost").Cast<Label>().First().text);
        SaveData saved = JsonUtility.FromJson<SaveData>(File.ReadAllText(SavePath));
        Assert.NotNull(saved);
        Assert.Empty(saved.upgradeStates);
    }
}
