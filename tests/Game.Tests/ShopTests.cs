using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// The shop (J12) and its upgrade logics (J14), played through the host's commands: buying one level or
/// as many as the money allows, tabs, free levels, unlock chains, cost growth and tooltips.
/// </summary>
public class ShopTests : IDisposable
{
    readonly string _dir = Directory.CreateTempSubdirectory("shop").FullName;
    readonly StringWriter _log = new StringWriter();
    readonly GameHost _host;

    public ShopTests()
    {
        _host = GameHost.Start(_dir, _log);
        _host.Wait(0.5f);
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        Directory.Delete(_dir, true);
    }

    static GameManager Gm => MainScene.LastScene.Get<GameManager>("GameManager");
    static UpgradesManager Shop => MainScene.LastScene.Get<UpgradesManager>("UpgradesManager");
    static void SetMoney(double money) => Gm.AddMoney(money - Gm.money);
    static int Level(int id) => Shop.GetUpgradeFromSaveData(MainScene.LastScene.Get<UpgradeData>("Upgrade:" + id)).currentLevel;

    /// <summary>The shown card of that name (on the open tab).</summary>
    static VisualElement Card(string name)
        => UIHost.Find("button").FirstOrDefault(b => b.Q<Label>("upgradename").text == name);

    static string Text(string card, string label) => Card(card).Q<Label>(label).text;

    void Buy(string card, bool ctrl = false)
    {
        int number = UIHost.Find("button").IndexOf(Card(card)) + 1;
        Assert.True(number > 0, card + " is not shown");
        _host.Execute("click button " + number + (ctrl ? " ctrl" : ""));
    }

    [Fact]
    public void BuyingACardTakesItsCostAndRunsItsLogic()
    {
        _host.Execute("click upgrades");
        SetMoney(100);
        Buy("Bigger Hands");
        Assert.Equal(75, Gm.money);
        Assert.Equal(1, Level(24));
        Assert.Equal(3, Gm.mouseMaxHolding);
        Assert.Equal("1/5", Text("Bigger Hands", "upgradelevel"));
        Assert.Equal("$41", Text("Bigger Hands", "cost"));
    }

    [Fact]
    public void CtrlClickBuysAsManyLevelsAsTheMoneyAllows()
    {
        _host.Execute("click upgrades");
        SetMoney(100);
        Buy("Bigger Hands", ctrl: true);
        // 25, then floor(25 * 1.65) = 41; the next, 68, is more than the 34 left.
        Assert.Equal(2, Level(24));
        Assert.Equal(34, Gm.money);
        Assert.Equal(5, Gm.mouseMaxHolding);
        SetMoney(1e6);
        Buy("Bigger Hands", ctrl: true);
        Assert.Equal(5, Level(24));
        Assert.Equal("MAX", Text("Bigger Hands", "cost"));
    }

    [Fact]
    public void TabSwitchShowsItsCardsAndName()
    {
        Assert.Equal("Pollution", UIHost.Find("tabtype").Single().Q<Label>().text);
        Assert.NotNull(Card("Kid"));
        _host.Execute("click upgrades");
        Assert.Equal("Upgrades", UIHost.Find("tabtype").Single().Q<Label>().text);
        Assert.Null(Card("Kid"));
        Assert.NotNull(Card("Bigger Hands"));
    }

    [Fact]
    public void WorkersTabStaysLockedWithoutItsNode()
    {
        _host.Execute("click workers");
        Assert.Contains("workers is covered by lockworkers", _log.ToString());
        Assert.Null(Card("Worker"));
    }

    [Fact]
    public void FreeLevelIsGivenWithoutMoney()
    {
        Assert.Equal("FREE", Text("Kid", "cost"));
        SetMoney(0);
        Buy("Kid");
        Assert.Equal(1, Level(0));
        Assert.Equal(0, Gm.money);
        Assert.Equal(1, MainScene.LastScene.Get<GeneratorManager>("GeneratorManager").generatorsCount[0]);
        Assert.Equal("$10", Text("Kid", "cost"));
        Buy("Kid");
        Assert.Equal(1, Level(0));
    }

    [Fact]
    public void UnlockChainOpensTheNextCardsWithAFreeLevelAndABadge()
    {
        VisualElement student = Card("Student");
        Assert.False(student.enabledSelf);
        Assert.True(UIHost.IsShown(student.Q("lock")));
        SetMoney(1000);
        Buy("Kid");
        // Level 1 opens the bottles' income card (given its first level) and badges the upgrades tab.
        Assert.Equal(1, Level(MainScene.FirstIncomeCard));
        Assert.Single(UIHost.Find("newpopup"));
        Buy("Kid");
        Assert.Equal(0, Level(1));
        Buy("Kid");
        Assert.Equal(1, Level(1));
        Assert.True(Card("Student").enabledSelf);
        Assert.Equal(2, MainScene.LastScene.Get<GeneratorManager>("GeneratorManager").generatorsCount.Count);
        _host.Execute("click upgrades");
        Assert.Empty(UIHost.Find("newpopup"));
        Assert.Equal("1/25", Text("Bottle Value", "upgradelevel"));
    }

    [Fact]
    public void CostGrowsByTheTabMultiplierAndRestartsAtAnOverride()
    {
        SetMoney(1e6);
        Buy("Kid");
        Buy("Kid");
        // Pollution cards grow by 1.15 a level past the free one: floor(10 * 1.15) = 11.
        Assert.Equal("$11", Text("Kid", "cost"));
        for (int i = 2; i < 10; i++) Buy("Kid");
        // From level 10 the base cost is 400: floor(400 * 1.15^-1) = 347.
        Assert.Equal(10, Level(0));
        Assert.Equal("$347", Text("Kid", "cost"));
    }

    [Fact]
    public void LanguageChangeRenamesCardsAndTab()
    {
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales.Single(l => l.Identifier.Code == "fr");
        _host.Wait(0.1f);
        Assert.NotNull(Card("Enfant"));
        _host.Execute("click upgrades");
        Assert.Equal("Améliorations", UIHost.Find("tabtype").Single().Q<Label>().text);
    }

    [Fact]
    public void TooltipsFillLevelValueAndIncrement()
    {
        Buy("Kid");
        _host.Wait(1.2f);
        // The first pollution card counts one more than its level; a bottle is now worth 1 + 1 income.
        Assert.Equal("2 kids throw bottles worth $2 each", Card("Kid").tooltip);
        _host.Execute("click upgrades");
        Assert.Equal("Increase bottles income by $1 (now $2)", Card("Bottle Value").tooltip);
        Assert.Equal(1, Gm.itemDatas[0].income);
    }
}
