/*
 * Plays the shop through the host's commands and checks money, card labels, tooltips and the
 * GameManager values that each card's upgrade logic sets. xUnit builds a new test class instance
 * for every test, so the constructor launches a fresh host each time and no state carries between
 * tests. Cards are found by their shown name through Card, bought through BuyCard and read through
 * CardLevel. SetMoney sets an exact balance before a purchase so that costs can be traced to whole
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// The shop and its upgrade logics, played through the host's commands: buying one level or
/// as many as the money allows, tabs, free levels, unlock chains, cost growth and tooltips.
/// </summary>
public class ShopTests : SceneTest
{
    public ShopTests()
    {
        _host = GameHost.Start(_dir, _log);
        _host.Wait(0.5f);
    }

    /// <summary>
    /// Adds the difference from the current balance, which is negative when lowering it, so the
    /// money always goes through AddMoney.
    /// </summary>
    static void SetMoney(double money) => Gm.AddMoney(money - Gm.money);

    static string Text(string card, string label) => Card(card).Q<Label>(label).text;

    [Fact]
    public void BuyingACardTakesItsCostAndRunsItsLogic()
    {
        // Bigger Hands is on the Upgrades tab, which has to be selected before the card can be
        // found.
        _host.Execute("click upgrades");
        SetMoney(100);
        BuyCard("Bigger Hands");
        // The first level costs 25 (100 - 75).
        Assert.Equal(75, Gm.money);
        Assert.Equal(1, CardLevel(24));
        // Holding goes 3 at level 1 and 5 at level 2 in these tests, two more a level.
        Assert.Equal(3, Gm.mouseMaxHolding);
        Assert.Equal("1/5", Text("Bigger Hands", "upgradelevel"));
        // The next cost is floor(25 * 1.65) = 41.
        Assert.Equal("$41", Text("Bigger Hands", "cost"));
    }

    [Fact]
    public void CtrlClickBuysAsManyLevelsAsTheMoneyAllows()
    {
        _host.Execute("click upgrades");
        SetMoney(100);
        BuyCard("Bigger Hands", ctrl: true);
        // 25, then floor(25 * 1.65) = 41; the next, 68, is more than the 34 left.
        Assert.Equal(2, CardLevel(24));
        Assert.Equal(34, Gm.money);
        Assert.Equal(5, Gm.mouseMaxHolding);
        SetMoney(1e6);
        // With 1e6 the whole run to level 5 is affordable, and ctrl-buying stops at the card's
        // maximum.
        BuyCard("Bigger Hands", ctrl: true);
        Assert.Equal(5, CardLevel(24));
        // At the maximum level the cost label reads MAX instead of a price.
        Assert.Equal("MAX", Text("Bigger Hands", "cost"));
    }

    [Fact]
    public void TabSwitchShowsItsCardsAndName()
    {
        // The shop opens on the Pollution tab.
        Assert.Equal("Pollution", UIHost.Find("tabtype").Single().Q<Label>().text);
        Assert.NotNull(Card("Kid"));
        _host.Execute("click upgrades");
        Assert.Equal("Upgrades", UIHost.Find("tabtype").Single().Q<Label>().text);
        // Cards from another tab are removed from the tree, not just hidden, so Card returns null.
        Assert.Null(Card("Kid"));
        Assert.NotNull(Card("Bigger Hands"));
    }

    [Fact]
    public void WorkersTabStaysLockedWithoutItsNode()
    {
        _host.Execute("click workers");
        // The host logs that an overlay covers the tab button, and the click does nothing.
        Assert.Contains("workers is covered by lockworkers", _log.ToString());
        Assert.Null(Card("Worker"));
    }

    [Fact]
    public void FreeLevelIsGivenWithoutMoney()
    {
        Assert.Equal("FREE", Text("Kid", "cost"));
        SetMoney(0);
        BuyCard("Kid");
        Assert.Equal(1, CardLevel(0));
        Assert.Equal(0, Gm.money);
        // The free level also places the first generator of that type.
        Assert.Equal(1, MainScene.LastScene.Get<GeneratorManager>("GeneratorManager").generatorsCount[0]);
        Assert.Equal("$10", Text("Kid", "cost"));
        BuyCard("Kid");
        // With no money, the paid second level is refused and the level stays at 1.
        Assert.Equal(1, CardLevel(0));
    }

    [Fact]
    public void UnlockChainOpensTheNextCardsWithAFreeLevelAndABadge()
    {
        VisualElement student = Card("Student");
        // A locked card is disabled and shows its lock overlay.
        Assert.False(student.enabledSelf);
        Assert.True(UIHost.IsShown(student.Q("lock")));
        SetMoney(1000);
        BuyCard("Kid");
        // Level 1 opens the bottles' income card (given its first level) and badges the upgrades tab.
        Assert.Equal(1, CardLevel(MainScene.FirstIncomeCard));
        Assert.Single(UIHost.Find("newpopup"));
        BuyCard("Kid");
        // Level 2 of Kid opens nothing; the Student card waits for level 3.
        Assert.Equal(0, CardLevel(1));
        BuyCard("Kid");
        Assert.Equal(1, CardLevel(1));
        Assert.True(Card("Student").enabledSelf);
        // Student's free level adds a second generator type.
        Assert.Equal(2, MainScene.LastScene.Get<GeneratorManager>("GeneratorManager").generatorsCount.Count);
        _host.Execute("click upgrades");
        // Opening the tab clears the badge.
        Assert.Empty(UIHost.Find("newpopup"));
        Assert.Equal("1/25", Text("Bottle Value", "upgradelevel"));
    }

    [Fact]
    public void CostGrowsByTheTabMultiplierAndRestartsAtAnOverride()
    {
        SetMoney(1e6);
        BuyCard("Kid");
        BuyCard("Kid");
        // Pollution cards grow by 1.15 a level past the free one: floor(10 * 1.15) = 11.
        Assert.Equal("$11", Text("Kid", "cost"));
        // Eight more purchases take Kid from level 2 to 10.
        for (int i = 2; i < 10; i++) BuyCard("Kid");
        // From level 10 the base cost is 400: floor(400 * 1.15^-1) = 347.
        Assert.Equal(10, CardLevel(0));
        Assert.Equal("$347", Text("Kid", "cost"));
    }

    [Fact]
    public void LanguageChangeRenamesCardsAndTab()
    {
        // The locale is set directly rather than through the settings dropdown.
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales.Single(l => l.Identifier.Code == "fr");
        _host.Wait(0.1f);
        // Card names are localized, so the card is looked up by its French name.
        Assert.NotNull(Card("Enfant"));
        _host.Execute("click upgrades");
        Assert.Equal("Améliorations", UIHost.Find("tabtype").Single().Q<Label>().text);
    }

    [Fact]
    public void TooltipsFillLevelValueAndIncrement()
    {
        BuyCard("Kid");
        // Tooltips refresh after a delay, hence the wait.
        _host.Wait(1.2f);
        // The first pollution card counts one more than its level; a bottle is now worth 1 + 1 income.
        Assert.Equal("2 kids throw bottles worth $2 each", Card("Kid").tooltip);
        _host.Execute("click upgrades");
        Assert.Equal("Increase bottles income by $1 (now $2)", Card("Bottle Value").tooltip);
        // The item data keeps only the added income of 1; the tooltip adds the base for its "now
        // $2".
        Assert.Equal(1, Gm.itemDatas[0].income);
    }

    [Fact]
    public void TheHoverTooltipStillShowsAfterTheShopIsHiddenAndShownAgain()
    {
        GameObject shop = Named<UIDocument>("UpgradesUI").gameObject;
        // Turning the UIDocument's GameObject off and on again must leave hover tooltips working.
        shop.SetActive(false);
        shop.SetActive(true);
        UIHost.Hover(Card("Kid"));
        Assert.Equal(Card("Kid").tooltip, UIHost.Find("tooltiplabel").Cast<Label>().Single().text);
    }
}
