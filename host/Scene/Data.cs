using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The land's data assets: item data (GameManager.itemDatas), the item behaviours, the ItemList and
/// the WorkerList. The lists are filled with the prefabs that BuildLand makes.
/// </summary>
public static partial class MainScene
{
    /// <summary>The land's items, by id: name, money value, gum value, behaviour asset (or null).</summary>
    internal static readonly (string name, int money, int gum, string behaviour)[] LandItems =
    {
        ("Bottle", 1, 1, null),
        ("Can", 3, 1, null),
        ("Tire", 8, 2, null),
        ("Barrel", 15, 2, "ItemExplodes"),
        ("Firework", 10, 2, "ItemChainExplodes"),
        ("Magnet", 5, 1, "ItemMagnet"),
        ("Uranium", 5, 1, "ItemAura"),
        ("BigBag", 20, 4, "ItemSplit"),
        ("Battery", 6, 1, "ItemShockNearby"),
        ("Fish", 12, 2, "ItemLoseValue"),
        ("Gear", 4, 1, "ItemGeneratorBoost"),
        ("SuperTrash", 100, 10, null),
        ("ToxicWaste", 40, 5, null),
    };
    public const int SuperTrashId = 11;
    public const int SuperPollutionItemId = 12;

    static partial void BuildData(SceneContext scene)
    {
        GameManager gm = scene.Get<GameManager>("GameManager");
        var datas = new List<ItemData>();
        for (int id = 0; id < LandItems.Length; id++)
        {
            // Once bubble gum is unlocked, 5% of the plain items come out as gum (additiveGum is the chance).
            var data = new ItemData { id = id, multipliers = new List<int> { 0, 0, 0, 0 }, additiveGum = id <= 2 ? 5 : 0 };
            datas.Add(data);
        }
        Set(gm, "itemDatas", datas);
        scene.ItemDatas = datas;

        Behaviour<ItemExplodes>(scene, ItemBehaviorExecution.OnBin, b => b.recycleCarSpeedMultiplier = 6f);
        Behaviour<ItemChainExplodes>(scene, ItemBehaviorExecution.OnPickedUp, b => { b.chainRadius = 3f; b.chainChance = 50; b.bigExplosionChance = 5; });
        Behaviour<ItemMagnet>(scene, ItemBehaviorExecution.OnLanded, b => { b.Radius = 5f; b.Duration = 3f; b.Speed = 8f; });
        Behaviour<ItemAura>(scene, ItemBehaviorExecution.OnLanded, b => { b.workerId = 0; b.radius = 4f; b.lifetime = 5f; });
        Behaviour<ItemSplit>(scene, ItemBehaviorExecution.OnPickedUp, b => { b.count = 3; b.splitPercentage = 50; });
        Behaviour<ItemShockNearby>(scene, ItemBehaviorExecution.OnLanded, b => { b.Radius = 5f; b.MaxShockedItems = 5; });
        Behaviour<ItemLoseValue>(scene, ItemBehaviorExecution.OnLanded, b => b.TimerDuration = 5f);
        Behaviour<ItemGeneratorBoost>(scene, ItemBehaviorExecution.OnBin, b => { b.speedMultiplier = 2f; b.duration = 10f; });
        // The sea's bag behaviours, for the sea items the sea part builds.
        Behaviour<SeaItemCounterCurrent>(scene, ItemBehaviorExecution.OnSpawn, b => b.counterCurrentSpeed = 0.3f);
        Behaviour<SeaItemKnockback>(scene, ItemBehaviorExecution.OnLanded, b => { b.radius = 4f; b.pushForce = 6f; });

        var items = ScriptableObject.CreateInstance<ItemList>();
        items.items = new List<GameObject>();
        items.normalItems = new List<GameObject>();
        items.superItems = new List<GameObject>();
        scene.Add("ItemList", items);
        var workers = ScriptableObject.CreateInstance<WorkerList>();
        workers.workers = new List<GameObject>();
        scene.Add("WorkerList", workers);
        Set(gm, "workerList", workers);
    }

    static T Behaviour<T>(SceneContext scene, ItemBehaviorExecution timing, System.Action<T> setup) where T : ItemBehavior
    {
        var behaviour = ScriptableObject.CreateInstance<T>();
        behaviour.executionTiming = timing;
        setup(behaviour);
        return scene.Add("ItemBehavior:" + typeof(T).Name, behaviour);
    }
}

public partial class SceneContext
{
    /// <summary>GameManager.itemDatas as built (ItemData is a plain class, so it is not in Named).</summary>
    public List<ItemData> ItemDatas;
}
