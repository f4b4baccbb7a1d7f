using System;
using System.IO;
using System.Linq;
using Lean.Pool;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

/// <summary>
/// A test on the scene the host builds: its own save folder and log, the host it starts, and the engine
/// reset after it; with the ways of reaching into the scene that the tests share.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly string _dir;
    protected readonly StringWriter _log = new StringWriter();
    protected GameHost _host;

    /// <summary>The random numbers start from one seed, so a test plays the same game each run.</summary>
    protected SceneTest()
    {
        _dir = Directory.CreateTempSubdirectory(GetType().Name).FullName;
        UnityEngine.Random.InitState(1);
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        Directory.Delete(_dir, true);
    }

    protected static T Named<T>(string name) where T : UnityEngine.Object => MainScene.LastScene.Get<T>(name);
    protected static GameManager Gm => Named<GameManager>("GameManager");
    protected static void NoExceptions() => Assert.Empty(EngineLoop.Exceptions);

    /// <summary>Spawns an item that lands where it is at once, as one thrown there would.</summary>
    protected Item Drop(int id, float x, float y, bool golden = false)
    {
        Item item = LeanPool.Spawn(Named<GameObject>("Item:" + id), new Vector3(x, y, 0f), Quaternion.identity).GetComponent<Item>();
        if (golden) item.ToGolden();
        item.SetStopAtY(y - 0.05f);
        item.LaunchNoPhysics(Vector2.zero);
        _host.Wait(0.1f);
        Assert.True(item._hasStopped);
        return item;
    }

    /// <summary>The saved level of the shop card with that id.</summary>
    protected static int CardLevel(int id)
        => Named<UpgradesManager>("UpgradesManager").GetUpgradeFromSaveData(Named<UpgradeData>("Upgrade:" + id)).currentLevel;

    /// <summary>The shown shop card of that name (on the open tab).</summary>
    protected static VisualElement Card(string name)
        => UIHost.Find("button").FirstOrDefault(b => b.Q<Label>("upgradename").text == name);

    /// <summary>Clicks the shown shop card of that name, with ctrl to buy as many levels as the money allows.</summary>
    protected void BuyCard(string card, bool ctrl = false)
    {
        int number = UIHost.Find("button").IndexOf(Card(card)) + 1;
        Assert.True(number > 0, card + " is not shown");
        _host.Execute("click button " + number + (ctrl ? " ctrl" : ""));
    }

    /// <summary>Holds the cursor over a point for some seconds.</summary>
    protected void Hover(float x, float y, float seconds)
    {
        _host.Execute($"mouse {x} {y}");
        _host.Wait(seconds);
    }
}
