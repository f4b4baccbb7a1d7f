/*
 * Checks GameManager in a freshly started host: its static currency events, the income sums it
 * derives from item and sea item data, and the two grid dictionaries that file each item by cell.
 * Tests edit the live data objects and read the results back at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// GameManager on the scene the host builds: the currency events, the income rules read from the item
/// data, and the two item grids.
/// </summary>
public class GameManagerTests : SceneTest
{
    readonly GameManager _gm;

    public GameManagerTests()
    {
        // xUnit builds a new instance for each test, so each test gets its own started host.
        _host = GameHost.Start(_dir, _log);
        _gm = Gm;
    }

    [Fact]
    public void EventsCarryTheNewTotalInsideTheCall()
    {
        var seen = new List<(double arg, double field)>();
        Action<double> onMoney = total => seen.Add((total, _gm.money));
        // GetMoney is static, so the handler is removed after use; left attached, it would keep
        // firing into a finished test's list.
        GameManager.GetMoney += onMoney;
        _gm.AddMoney(25);
        _gm.AddMoney(-10);
        GameManager.GetMoney -= onMoney;
        // Two AddMoney calls are expected to give three totals, starting at 0, and the money field
        // must already hold each total when the event fires.
        Assert.Equal(new[] { 0.0, 25.0, 15.0 }, seen.Select(s => s.arg));
        Assert.All(seen, s => Assert.Equal(s.arg, s.field));

        double gum = -1;
        Action<double> onGum = total => gum = total;
        GameManager.GetGum += onGum;
        _gm.AddGum(3);
        GameManager.GetGum -= onGum;
        Assert.Equal(3, gum);
    }

    [Fact]
    public void ItemIncomeAddsTheFlatIncomeThenAppliesThePercentsAndTheNonZeroMultipliers()
    {
        ItemData data = _gm.itemDatas[_gm.GetItemData(1)];
        data.income = 3;
        data.additiveIncome = 0;
        data.multipliers = new List<int> { 0, 0 };
        // 5 + 3 = 8 while the percent and both multipliers are 0, which leave the sum unchanged.
        Assert.Equal(8, _gm.CalculateItemIncome(1, 5));
        data.additiveIncome = 150;
        data.multipliers = new List<int> { 2, 0 };
        // 150 percent and a multiplier of 2 give 8 × 1.5 × 2 = 24; the zero multiplier is skipped
        // rather than multiplied in.
        Assert.Equal(24, _gm.CalculateItemIncome(1, 5));
        // (5 + 2) × 1.5 × 2 = 21 and, for an id with no data, 5 + 2 = 7, so the third argument
        // takes the place of the data's flat income.
        Assert.Equal(21, _gm.CalculateItemIncome(1, 5, 2));
        Assert.Equal(7, _gm.CalculateItemIncome(999, 5, 2));

        Item item = Drop(1, 2.5f, 0.5f);
        data.gumAdditiveIncome = 0;
        Assert.Equal(1, _gm.CalculateItemBBGumIncome(item));
        data.gumAdditiveIncome = 200;
        Assert.Equal(2, _gm.CalculateItemBBGumIncome(item));
    }

    [Fact]
    public void SeaIncomeUsesItsPercentsWhereSet()
    {
        SeaItemData data = _gm.seaItemDatas[0];
        data.additiveIncome = 0;
        data.gumAdditiveIncome = 200;
        Assert.Equal(10, _gm.CalculateSeaItemIncome(data.id, 10));
        Assert.Equal(20, _gm.CalculateSeaItemGumIncome(data.id, 10));
    }

    [Fact]
    public void BothGridsFollowAnItemThatMovesAndLeaveIt()
    {
        Item item = Drop(1, 2.5f, 0.5f);
        AssertFiledIn(item, _gm.GetGridCell(item.transform.position));

        item.transform.position = new Vector3(-3.5f, 1.5f, 0f);
        _gm.UpdateGrid(item.gameObject);
        // (-3.5, 1.5) is expected in cell (-4, 1), as flooring each coordinate gives.
        AssertFiledIn(item, new Vector2Int(-4, 1));
        Assert.DoesNotContain(_gm.workersItemInGrid.Values, cell => cell.Contains(item.gameObject) && cell != _gm.workersItemInGrid[new Vector2Int(-4, 1)]);

        _host.Execute("mouse -3.5 1.5");
        _host.Wait(0.3f);
        Assert.DoesNotContain(_gm.workersItemInGrid.Values, cell => cell.Contains(item.gameObject));
        Assert.DoesNotContain(_gm.workerItemsInGrid.Values, cell => cell.Contains(item));
    }

    void AssertFiledIn(Item item, Vector2Int cell)
    {
        Assert.Contains(item.gameObject, _gm.workersItemInGrid[cell]);
        Assert.Contains(item, _gm.workerItemsInGrid[cell]);
    }
}
