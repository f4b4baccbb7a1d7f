using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// Save and load (J15) through the host: purchases and the running game are written to the save, and a
/// restart restores money, gum, levels with their effects, and the counters.
/// </summary>
public class SaveLoadTests : IDisposable
{
    readonly string _dir = Directory.CreateTempSubdirectory("saveload").FullName;
    readonly StringWriter _log = new StringWriter();
    string SavePath => Path.Combine(_dir, "SaveUpgrades.json");

    public void Dispose()
    {
        EngineLoop.Reset();
        Directory.Delete(_dir, true);
    }

    static GameManager Gm => MainScene.LastScene.Get<GameManager>("GameManager");
    static int Level(int id)
        => MainScene.LastScene.Get<UpgradesManager>("UpgradesManager")
            .GetUpgradeFromSaveData(MainScene.LastScene.Get<UpgradeData>("Upgrade:" + id)).currentLevel;
    static int Count<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None).Length;

    static void Buy(GameHost host, string card)
    {
        int number = UIHost.Find("button").FindIndex(b => b.Q<Label>("upgradename").text == card) + 1;
        Assert.True(number > 0, card + " is not shown");
        host.Execute("click button " + number);
    }

    [Fact]
    public void RestartRestoresMoneyGumLevelsAndCounters()
    {
        GameHost host = GameHost.Start(_dir, _log);
        host.Wait(0.5f);
        Gm.AddMoney(1000);
        Gm.AddGum(7);
        Buy(host, "Kid");
        Buy(host, "Kid");
        host.Execute("click upgrades");
        Buy(host, "Bigger Hands");
        double money = Gm.money;
        GameStats.TrashAddedToBin = 4;
        GameStats.TrashProducedByGenerators = 9;
        host.Execute("quit");
        GameStats.TrashAddedToBin = GameStats.TrashProducedByGenerators = 0;

        GameHost.Start(_dir, _log);
        Assert.Equal(money, Gm.money);
        Assert.Equal(7, Gm.gum);
        Assert.Equal(4, GameStats.TrashAddedToBin);
        Assert.Equal(9, GameStats.TrashProducedByGenerators);
        EngineLoop.Run(0.5f);
        Assert.Equal(2, Level(0));
        Assert.Equal(1, Level(24));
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
        var nodes = Enumerable.Range(0, 40).Select(id => new UpgradeState { id = id }).ToList();
        nodes[39].currentLevel = 1;
        File.WriteAllText(SavePath, JsonUtility.ToJson(new SaveData { nodeStates = nodes, money = 1e4 }));
        GameHost host = GameHost.Start(_dir, _log);
        host.Wait(0.5f);
        host.Execute("click workers");
        int level = Level(MainScene.FirstWorkerCard);
        Buy(host, "Worker");
        Assert.Equal(level + 1, Level(MainScene.FirstWorkerCard));
        Assert.True(Gm.money < 1e4);
        host.Wait(0.1f);
        Assert.Equal(level + 1, Count<Worker>());
    }

    [Fact]
    public void SavedStatesReplayTheirLogicsByListIndex()
    {
        var states = Enumerable.Range(0, 31).Select(id => new UpgradeState { id = id }).ToList();
        states[0] = new UpgradeState { id = 0, currentLevel = 3, unlocked = true };
        states[27] = new UpgradeState { id = 27, currentLevel = 4, unlocked = true };
        states[28] = new UpgradeState { id = 28, currentLevel = 2, unlocked = true };
        states[30] = new UpgradeState { id = 30, currentLevel = 1, unlocked = true };
        File.WriteAllText(SavePath, JsonUtility.ToJson(new SaveData { upgradeStates = states, money = 50 }));

        GameHost host = GameHost.Start(_dir, _log);
        host.Wait(0.5f);
        Assert.Equal(3, Count<Generator>());
        Assert.Equal(70, Gm.BinStorage);
        Assert.Equal(3, Count<Bin>());
        Assert.True(Gm.bubbleGumUnlocked);
        Assert.Single(UIHost.Find("gum"));
        // Kid at level 3 opened the Student card during the load (with no free level).
        Assert.Equal(0, Level(1));
        Assert.Contains(UIHost.Find("upgradename"), l => ((Label)l).text == "Student");
        host.Execute("click upgrades");
        Assert.DoesNotContain(UIHost.Find("upgradename"), l => ((Label)l).text == "Bubble Gum");
    }

    [Fact]
    public void BlankSaveIsReplacedByAFreshOne()
    {
        File.WriteAllText(SavePath, "  \n");
        GameHost host = GameHost.Start(_dir, _log);
        host.Wait(0.5f);
        Assert.Equal(0, Gm.money);
        Assert.Equal("FREE", UIHost.Find("cost").Cast<Label>().First().text);
        SaveData saved = JsonUtility.FromJson<SaveData>(File.ReadAllText(SavePath));
        Assert.NotNull(saved);
        Assert.Empty(saved.upgradeStates);
    }
}
