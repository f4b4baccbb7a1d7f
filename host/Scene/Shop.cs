using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UIElements;

// Names this part registers in SceneContext (scene.Get<T>(name)):
//   "UpgradeList" (the shop's cards), "Upgrade:<id>" (each card's UpgradeData, ids below), "UpgradesManager",
//   "UpgradesAlgorithm", "UpgradesUI" (UIDocument of View("Upgrades")), "CurrencyUI", "CurrencyDocument"
//   (UIDocument of View("Currency")), "AudioMixer", "BubbleGumUnlockEffect".
// Card ids: 0..12 pollution (MorePeople, generator <id>; 12 is the super-pollution generator, hidden until
//   unlocked elsewhere), 13..23 upgrades ItemIncome (item id - 13), 24..30 upgrades (ShopExtras),
//   31..33 workers (SpawnWorker Normal, Dog, Super).

/// <summary>
/// The shop and the top bar: UpgradesManager with UpgradesAlgorithm and the shop's UpgradeList (pollution,
/// upgrades and workers tabs), the upgrades document with its tooltip, CurrencyUI with the currency
/// document, and the bubble-gum unlock effect.
/// </summary>
public static partial class MainScene
{
    public const int FirstIncomeCard = 13, FirstWorkerCard = 31;

    /// <summary>Pollution cards by generator id: name, people and items (tooltip keywords), base cost, achievement.</summary>
    static readonly (string name, string people, string items, double cost, string achievement)[] PollutionCards =
    {
        ("Kid", "kids", "bottles", 10, null),
        ("Student", "students", "cans", 60, null),
        ("Biker", "bikers", "tires", 300, Achievements.Bike),
        ("Trucker", "truckers", "barrels", 1500, null),
        ("Party Animal", "party animals", "fireworks", 6000, null),
        ("Scrapper", "scrappers", "magnets", 25000, null),
        ("Gorilla", "gorillas", "uranium rods", 1e5, Achievements.Gorilla),
        ("Chad", "chads", "big bags", 4e5, Achievements.Chad),
        ("Robot", "robots", "batteries", 1.6e6, null),
        ("Fisherman", "fishermen", "fish", 6.5e6, null),
        ("Tank", "tanks", "gears", 2.6e7, Achievements.Tank),
        ("Tycoon", "tycoons", "super trash", 1e8, null),
        ("Unknown", "unknowns", "toxic waste", 5e8, Achievements.UnknownSuperPollution),
    };

    /// <summary>Reads a view of src/UI (copied next to the program).</summary>
    internal static VisualTreeAsset LoadView(string name)
        => VisualTreeAsset.Load(Path.Combine(AppContext.BaseDirectory, "UI", name + ".uxml"));

    static partial void BuildShop(SceneContext scene)
    {
        GameManager gm = scene.Get<GameManager>("GameManager");
        var list = scene.Add("UpgradeList", ScriptableObject.CreateInstance<UpgradeList>());
        list.upgradeDatas = new List<UpgradeData>();
        BuildCards(scene, list);

        GameObject currencyObject = Obj("CurrencyUI", Vector3.zero);
        UIDocument currencyDocument = scene.Add("CurrencyDocument", currencyObject.AddComponent<UIDocument>());
        currencyDocument.visualTreeAsset = LoadView("Currency");
        CurrencyUI currency = scene.Add("CurrencyUI", currencyObject.AddComponent<CurrencyUI>());
        Set(currency, "audioMixer", scene.Add("AudioMixer", new AudioMixer { name = "Mixer" }));
        Set(currency, "uiClickSound", Sound(currencyObject, "UiClickSound"));

        GameObject upgradesObject = Obj("UpgradesUI", Vector3.zero);
        UIDocument upgradesDocument = scene.Add("UpgradesUI", upgradesObject.AddComponent<UIDocument>());
        upgradesDocument.visualTreeAsset = LoadView("Upgrades");
        Set(upgradesObject.AddComponent<UpgradesTooltip>(), "upgradesUI", upgradesDocument);

        GameObject managerObject = Obj("UpgradesManager", Vector3.zero, null, "UpgradeManager");
        UpgradesManager manager = scene.Add("UpgradesManager", managerObject.AddComponent<UpgradesManager>());
        UpgradesAlgorithm algorithm = scene.Add("UpgradesAlgorithm", managerObject.AddComponent<UpgradesAlgorithm>());
        manager.upgradeList = list;
        manager.upgradeStates = new List<UpgradeState>();
        Set(manager, "upgradesUI", upgradesDocument);
        Set(manager, "gameManager", gm);
        Set(manager, "upgradeSound", Sound(managerObject, "UpgradeSound"));
        Set(manager, "upgradeButtonTemplate", LoadView("UpgradeCard"));
        Set(manager, "upgradesAlgorithm", algorithm);
        Set(manager, "tabClickedSprite", Art("TabClicked"));
        Set(manager, "tabNormalSprite", Art("TabNormal"));
        Set(manager, "tabClickSound", Sound(managerObject, "TabClickSound"));
        Set(algorithm, "upgradeList", list);
        Set(algorithm, "upgradesManager", manager);
        Set(algorithm, "gameManager", gm);
        Set(algorithm, "itemList", scene.Get<ItemList>("ItemList"));
        algorithm.pollutionDatas = new List<UpgradeData>();
        algorithm.upgradeDatas = new List<UpgradeData>();

        GameObject effectObject = Obj("BubbleGumUnlockEffect", Vector3.zero, null, "BubbleGumUnlockEffect");
        BubbleGumUnlockEffect effect = scene.Add("BubbleGumUnlockEffect", effectObject.AddComponent<BubbleGumUnlockEffect>());
        Set(effect, "gumIcon", Art("GumIcon"));
        Set(effect, "currencyDocument", currencyDocument);

        Set(scene.Get<Mouse>("Mouse"), "upgradesUI", upgradesDocument);
        Set(scene.Get<SeaManager>("SeaManager"), "upgradesUi", upgradesDocument);
        _builtValues = Values(gm);
    }

    static Dictionary<string, object> _builtValues = new Dictionary<string, object>();

    /// <summary>
    /// What the upgrade logics set: GameManager's public number and flag fields, its item data and worker
    /// infos, and the cursor's scale.
    /// </summary>
    static Dictionary<string, object> Values(GameManager gm)
    {
        var values = new Dictionary<string, object>();
        void AddFields(string prefix, object target)
        {
            foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                if ((f.FieldType.IsPrimitive || f.FieldType == typeof(List<int>)) && f.Name != "money" && f.Name != "gum" && f.Name != "id")
                    values[prefix + f.Name] = f.GetValue(target) is List<int> l ? string.Join("/", l) : f.GetValue(target);
        }
        AddFields("", gm);
        foreach (ItemData data in gm.itemDatas) AddFields("item " + data.id + " ", data);
        foreach (var (id, info) in gm.workerInfos) AddFields("worker " + id + " ", info);
        GameObject cursor = GameObject.FindGameObjectWithTag("MouseArea");
        if (cursor != null) values["cursorScale"] = cursor.transform.localScale.x;
        return values;
    }

    /// <summary>The values that differ from those the scene was built with (a worker info added since, from a fresh one's).</summary>
    internal static List<string> ChangedValues(GameManager gm)
    {
        var fresh = new WorkerInfo();
        object Built(string key) => _builtValues.TryGetValue(key, out object built) ? built
            : key.StartsWith("worker ") ? typeof(WorkerInfo).GetField(key.Substring(key.LastIndexOf(' ') + 1)).GetValue(fresh) : null;
        return Values(gm).Where(kv => !Equals(Built(kv.Key), kv.Value))
            .Select(kv => kv.Key + "=" + Convert.ToString(kv.Value, System.Globalization.CultureInfo.InvariantCulture)).ToList();
    }

    static void BuildCards(SceneContext scene, UpgradeList list)
    {
        UpgradeData Card<T>(int id, string name, UpgradeType type, double baseCost, int maxLevel, Action<T> setup,
            params string[] keywords) where T : UpgradeLogic
        {
            var logic = ScriptableObject.CreateInstance<T>();
            logic.name = typeof(T).Name + ":" + id;
            setup?.Invoke(logic);
            var data = ScriptableObject.CreateInstance<UpgradeData>();
            data.name = data.displayName = name;
            data.id = id;
            data.type = type;
            data.channel = type == UpgradeType.Pollution ? 0 : type == UpgradeType.Upgrade ? 1 : 2;
            data.upgradeLogic = logic;
            data.mainIcon = Art(name);
            data.unlockData = new List<UnlockData>();
            data.baseCost = baseCost;
            data.maxLevel = maxLevel;
            data.keywords = new List<string>(keywords);
            list.upgradeDatas.Add(data);
            return scene.Add("Upgrade:" + id, data);
        }
        UpgradeData C(int id) => scene.Get<UpgradeData>("Upgrade:" + id);
        void Unlocks(UpgradeData from, int atLevel, UpgradeData to)
            => from.unlockData.Add(new UnlockData { upgradeData = to, unlockAtLevel = atLevel });

        for (int g = 0; g < PollutionCards.Length; g++)
        {
            var (name, people, items, cost, achievement) = PollutionCards[g];
            GameObject generator = scene.Get<GameObject>("Generator:" + g);
            UpgradeData card = Card<MorePeople>(g, name, UpgradeType.Pollution, cost, 20, l =>
            {
                l.people = generator;
                l.posY = 6f;
            }, people, items);
            card.UnlockAchievement = achievement;
        }
        // The first card is free, so a new game starts producing; from level 10 its price restarts higher.
        C(0).showAtStart = true;
        C(0).freeUpgrades = 1;
        C(0).baseCostOverrides.Add(new BaseCostOverride { atLevel = 10, baseCost = 400 });

        for (int i = 0; i <= 10; i++)
        {
            int item = i;
            (string name, int money, int gum, string behaviour) = LandItems[item];
            Card<ItemIncome>(FirstIncomeCard + i, name + " Value", UpgradeType.Upgrade, PollutionCards[item].cost * 2, 25,
                l => { l.itemId = item; l.multiplier = 1; }, PollutionCards[item].items);
            // Each generator card opens the next one at level 3 and its item's income card at level 1,
            // with a NEW badge on the upgrades tab.
            Unlocks(C(item), 3, C(item + 1));
            Unlocks(C(item), 1, C(FirstIncomeCard + i));
            C(item).ShowPopupWhenUpgraded = true;
            C(item).ShowPopupAt = UpgradeType.Upgrade;
        }

        Card<MouseHolding>(24, "Bigger Hands", UpgradeType.Upgrade, 25, 5, null).showAtStart = true;
        Card<IncreaseArea>(25, "Wider Reach", UpgradeType.Upgrade, 50, 10, l => l.multiplier = 0.25f);
        Unlocks(C(24), 1, C(25));
        Card<ItemMultiplier>(26, "Bottle Deposit", UpgradeType.Upgrade, 200, 5, l => { l.itemId = 0; l.multiplierLayer = 0; l.multiplier = 2; });
        Unlocks(C(FirstIncomeCard), 5, C(26));
        Card<BinStorage>(27, "Bigger Bins", UpgradeType.Upgrade, 100, 10, l => l.multiplier = 5).showAtStart = true;
        Card<AddBin>(28, "Extra Bin", UpgradeType.Upgrade, 1000, 4, l =>
        {
            l.binPrefab = scene.Get<GameObject>("Prefab:Bin");
            l.spawnPoint = new Vector3(-4f, -8f, 0f);
        });
        Unlocks(C(27), 3, C(28));
        Card<RecycleCarSpeed>(29, "Faster Trucks", UpgradeType.Upgrade, 300, 10, l => l.speedPerLevel = 0.25f);
        Unlocks(C(27), 1, C(29));
        // Shown from the start (a card opened by another one gets its first level free), and priced from
        // the income it should take: 50 per second for a minute.
        UpgradeData gumCard = Card<UnlockBubbleGum>(30, "Bubble Gum", UpgradeType.Upgrade, 100, 1, null);
        gumCard.showAtStart = true;
        gumCard.ExpectedIncomePerSecond = 50;
        gumCard.TargetUnlockInSec = 60;
        gumCard.HiddenWhenMaxed = true;
        gumCard.ShowPopupWhenUpgraded = true;
        gumCard.ShowPopupAt = UpgradeType.SkillTree;

        string[] workers = { "Normal", "Dog", "Super" };
        string[] workerNames = { "Worker", "Dog", "Super Worker" };
        double[] workerCosts = { 500, 5000, 50000 };
        for (int w = 0; w < workers.Length; w++)
        {
            GameObject prefab = scene.Get<GameObject>("Worker:" + workers[w]);
            Card<SpawnWorker>(FirstWorkerCard + w, workerNames[w], UpgradeType.Worker, workerCosts[w], 10, l =>
            {
                l.worker = prefab;
                l.workerRace = WorkerRace.Normal;
            });
            if (w > 0) Unlocks(C(FirstWorkerCard + w - 1), 3, C(FirstWorkerCard + w));
        }
        C(FirstWorkerCard).showAtStart = true;
        C(FirstWorkerCard + 1).UnlockAchievement = Achievements.Dog;
    }
}
