/*
 * Builds the skill tree: its UI objects and manager, and, through TreeBuilder, every NodeData with
 * its UpgradeData, cost and logic. BuildSkillTree creates the SkillTreeList, fills it from
 * TreeBuilder.Build and points the views' data-source resolver at it, so each node's list index
 * must equal its id. TreeBuilder hands out ids as nodes are created, skipping the ids reserved for
 * nodes the scripts name. It links each node to its parents, derives cost from depth and refuses
 * to finish with an empty id. Build fetches prefabs and behaviour assets from the land and sea
 * parts and the shop's "Upgrade:<id>" cards, so all of those must be registered before it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

// Names this part registers in SceneContext (scene.Get<T>(name)):
//   "SkillTreeList", "Node:<id>" (NodeData), "SkillTreeManager", "SkillTreeUI" (UIDocument of View("SkillTree")),
//   "NavigationUIToolkit".
// Node ids the scripts name: 8 the first node (the skill-tree button breathes until it is bought), 39 opens the
// workers tab, 56 the demo's last node (analytics' demo_finished), 142 opens the sea (SeaManager reads its saved
// level); the last node plays the end game. View("SkillTree") places one SkillNode per id (its data-source).

/// <summary>
/// The skill tree: SkillTreeManager with its document, tooltip and demo-marker views, NavigationUIToolkit, and the
/// SkillTreeList of nodes bought with gum, holding every skill-tree UpgradeLogic class (per item, per worker and
/// per sea item where the logic takes one). Nodes 0..56 are the demo's; the others are locked in the demo build.
/// </summary>
public static partial class MainScene
{
    /// <summary>
    /// Ids fixed in advance. NodeCount sizes the id space, so every id 0..152 must end up holding a
    /// node, and the last id, 152, belongs to the end game.
    /// </summary>
    public const int FirstNode = 8, WorkersNode = 39, DemoLastNode = 56, SeaNode = 142, NodeCount = 153;
    public const int EndGameNode = NodeCount - 1;

    static partial void BuildSkillTree(SceneContext scene)
    {
        GameManager gm = scene.Get<GameManager>("GameManager");
        gm.DemoBuild = scene.Host.Demo;
        var list = scene.Add("SkillTreeList", ScriptableObject.CreateInstance<SkillTreeList>());
        list.nodeDatas = new TreeBuilder(scene).Build();
        // Views name a node by an id string: "39" is parsed to 39 and resolves to nodeDatas[39],
        // which holds node 39 because Build returns nodes in id order. A non-numeric index throws
        // FormatException, and 153 or more throws ArgumentOutOfRangeException.
        VisualTreeAsset.dataSourceResolver = index => list.nodeDatas[int.Parse(index)];

        GameObject go = Obj("SkillTree", Vector3.zero, null, "SkillTreeManager");
        UIDocument document = scene.Add("SkillTreeUI", go.AddComponent<UIDocument>());
        document.visualTreeAsset = LoadView("SkillTree");
        SkillTreeManager manager = scene.Add("SkillTreeManager", go.AddComponent<SkillTreeManager>());
        Set(manager, "skillTreeUI", document);
        Set(manager, "upgradesUI", scene.Get<UIDocument>("UpgradesUI"));
        Set(manager, "skillTreeTooltipUI", LoadView("SkillTooltip"));
        Set(manager, "demoTextUI", LoadView("DemoMarker"));
        Set(manager, "skillTreeList", list);
        Set(manager, "gameManager", gm);
        // nodeStates starts empty.
        Set(manager, "nodeStates", new List<UpgradeState>());
        Set(manager, "saveSystem", scene.Get<SaveSystem>("SaveSystem"));
        Set(manager, "mouse", scene.Get<Mouse>("Mouse"));
        Set(manager, "currencyUI", scene.Get<CurrencyUI>("CurrencyUI"));
        var stateSprites = new List<NodeIconStateSprite>();
        // One sprite pair per NodeIconState value, looked up as "Node" + state and "Node" + state
        // + "Hovered". Icons are handled the same way below, one per IconType as "Icon" + type.
        foreach (NodeIconState state in Enum.GetValues(typeof(NodeIconState)))
            stateSprites.Add(new NodeIconStateSprite { state = state, sprite = Art("Node" + state), hoveredSprite = Art("Node" + state + "Hovered") });
        Set(manager, "nodeIconStateSprites", stateSprites);
        var typeSprites = new List<IconTypeSprite>();
        foreach (IconType type in Enum.GetValues(typeof(IconType)))
            typeSprites.Add(new IconTypeSprite { iconType = type, sprite = Art("Icon" + type) });
        Set(manager, "iconTypeSprites", typeSprites);
        foreach (string sound in new[] { "hoverSound", "buySound", "maxLevelSound", "skillTreeButtonSound" })
            Set(manager, sound, Sound(go, sound));

        // Pan limits: x -2500..2500, y -1000..2500.
        NavigationUIToolkit navigation = scene.Add("NavigationUIToolkit", go.AddComponent<NavigationUIToolkit>());
        navigation.uIDocument = document;
        navigation.panXBounds = new Vector2(-2500f, 2500f);
        navigation.panYBounds = new Vector2(-1000f, 2500f);
    }

    /// <summary>
    /// Builds the nodes in the order of the tree, each at the next free id (the ids the scripts name are kept
    /// for their nodes), its gum cost growing with its depth.
    /// </summary>
    sealed class TreeBuilder
    {
        /// <summary>
        /// Ids that automatic numbering skips; only At with an explicit id fills them.
        /// </summary>
        static readonly int[] Reserved = { FirstNode, WorkersNode, DemoLastNode, SeaNode, EndGameNode };
        readonly SceneContext _scene;
        /// <summary>
        /// Nodes by id; a null slot is a free id.
        /// </summary>
        readonly NodeData[] _nodes = new NodeData[NodeCount];
        /// <summary>
        /// Depth of every built node, read when it becomes a parent, so a parent not created by
        /// this builder throws KeyNotFoundException.
        /// </summary>
        readonly Dictionary<NodeData, int> _depth = new Dictionary<NodeData, int>();
        /// <summary>
        /// Next id to try. It only ever moves forward.
        /// </summary>
        int _free;
        /// <summary>
        /// Switched on once the demo's nodes are done; every node created afterwards is
        /// demo-locked.
        /// </summary>
        bool _demoLocked;

        public TreeBuilder(SceneContext scene) { _scene = scene; }

        T Get<T>(string name) where T : UnityEngine.Object => _scene.Get<T>(name);

        /// <summary>
        /// Creates the logic asset named after its type and runs setup at once, so any loop value a
        /// setup lambda captures is read immediately.
        /// </summary>
        static T L<T>(Action<T> setup = null) where T : UpgradeLogic
        {
            var logic = ScriptableObject.CreateInstance<T>();
            logic.name = typeof(T).Name;
            setup?.Invoke(logic);
            return logic;
        }

        NodeData N(string name, string desc, UpgradeLogic logic, int maxLevel, params NodeData[] parents)
            => At(-1, name, desc, logic, maxLevel, parents);

        NodeData At(int id, string name, string desc, UpgradeLogic logic, int maxLevel, params NodeData[] parents)
        {
            // Moves _free past filled and reserved ids: with id 8 taken by the root and reserved,
            // numbering that reaches 8 continues at 9. Once every id up to 152 is used, the next
            // automatic node reads past the array and throws IndexOutOfRangeException.
            if (id < 0)
            {
                while (_nodes[_free] != null || Array.IndexOf(Reserved, _free) >= 0) _free++;
                id = _free;
            }
            var node = ScriptableObject.CreateInstance<NodeData>();
            var data = ScriptableObject.CreateInstance<UpgradeData>();
            // Node, data and display share one name. The icon is "Skill" plus the name without
            // spaces, for example SkillStrongGrip.
            node.name = data.name = data.displayName = name;
            node.upgradeData = data;
            data.desc = desc;
            data.id = node.id = id;
            data.type = UpgradeType.SkillTree;
            data.upgradeLogic = logic;
            data.mainIcon = Art("Skill" + name.Replace(" ", ""));
            data.unlockData = new List<UnlockData>();
            data.maxLevel = maxLevel;
            // Default multiplier 1.6; Build sets the root's to 1.5.
            data.multiplier = 1.6f;
            data.IsDemoLocked = _demoLocked;
            int depth = 0;
            node.connections = new List<NodeData>();
            // Each parent gains this node as a connection, and depth is one more than the deepest
            // parent's: parents at depths 2 and 5 give 6. With no parents, depth stays 0.
            foreach (NodeData parent in parents)
            {
                parent.connections.Add(node);
                depth = Math.Max(depth, _depth[parent] + 1);
            }
            // 100 gum at the root, 2.2 times more a step down the tree, kept to two digits.
            double cost = 100 * Math.Pow(2.2, depth);
            // The unit is ten to the power of (digit count minus two), so rounding keeps two
            // significant digits. Depth 2 gives 484, unit 10, 480; depth 3 gives 1064.8, unit 100,
            // 1100; depth 1 stays 220.
            double unit = Math.Pow(10, Math.Floor(Math.Log10(cost)) - 1);
            data.baseCost = Math.Round(cost / unit) * unit;
            // A node without parents is a root. A max level of 1 shows the Add icon; anything
            // higher shows Increase.
            node.rootUpgrade = parents.Length == 0;
            node.iconType = maxLevel == 1 ? IconType.Add : IconType.Increase;
            _depth[node] = depth;
            _nodes[id] = node;
            return _scene.Add("Node:" + id, node);
        }

        /// <summary>
        /// Flags the node to show a popup on that tab when upgraded, and returns the node for
        /// chaining.
        /// </summary>
        static NodeData Popup(NodeData node, UpgradeType tab)
        {
            node.upgradeData.ShowPopupWhenUpgraded = true;
            node.upgradeData.ShowPopupAt = tab;
            return node;
        }

        /// <summary>
        /// Upper-cases the first letter of each space-separated word, so "super workers" becomes
        /// "Super Workers". An empty word, as from a doubled space, throws
        /// IndexOutOfRangeException.
        /// </summary>
        static string Cap(string s) => string.Join(" ", s.Split(' ').Select(w => char.ToUpperInvariant(w[0]) + w.Substring(1)));

        /// <summary>
        /// Builds the demo's nodes with _demoLocked off and checks that ids 0..56 are all filled.
        /// Then it builds the full game's nodes with the flag on, checks all 153 ids and returns
        /// them in id order. Parents must always be built before their children, and each check
        /// throws InvalidOperationException naming the first empty id.
        /// </summary>
        public List<NodeData> Build()
        {
            ItemAura aura = Get<ItemAura>("ItemBehavior:ItemAura");
            ItemSplit split = Get<ItemSplit>("ItemBehavior:ItemSplit");
            ItemChainExplodes chain = Get<ItemChainExplodes>("ItemBehavior:ItemChainExplodes");
            // Card(id) fetches the shop's UpgradeData registered as "Upgrade:<id>"; Items and
            // People read the names stored in PollutionCards[item].
            UpgradeData Card(int id) => Get<UpgradeData>("Upgrade:" + id);
            string Items(int item) => PollutionCards[item].items;
            string People(int item) => PollutionCards[item].people;

            // ----- the demo's nodes: ids 0..56 -----
            NodeData root = At(FirstNode, "Sticky Bottles", "Bottles give one more gum per level",
                L<ItemBBGumValue>(l => { l.itemId = 0; l.value = 1; }), 5);
            root.upgradeData.multiplier = 1.5f;
            NodeData grip = N("Strong Grip", "Your cursor pulls trash in faster", L<MouseHoverStrength>(l => l.strengthPerLevel = 0.5f), 5, root);
            N("Quick Super Trash", "Super trash needs a shorter hover", L<ItemHoverDuration>(l => { l.itemId = SuperTrashId; l.multiplierPerLevel = 0.85f; }), 5, grip);
            NodeData autoSell = N("Auto Sell", "Bins sell by themselves, sooner each level", L<AutoSell>(), 5, grip);
            NodeData storage = N("Bigger Pickup", "Pickup areas hold 5 more before they drive off", L<PickupStorage>(), 5, autoSell);
            // Takes the reserved id 39 and, once bought, shows its popup on the Worker tab.
            NodeData hire = Popup(At(WorkersNode, "Hire Help", "Opens the workers tab of the shop",
                L<UnlockUpgrade>(l => l.upgradeData = Card(FirstWorkerCard)), 1, grip), UpgradeType.Worker);
            NodeData[] workerSpeed = new NodeData[3], goldenWorker = new NodeData[3];
            string[] workers = { "workers", "dogs", "super workers" };
            // Builds worker w's five nodes in series under parent and keeps its speed and golden
            // nodes by w. Later chains hang off earlier speed nodes, so worker 0's chain must be
            // built before 1's, and 1's before 2's.
            NodeData WorkerChain(int w, NodeData parent)
            {
                string who = workers[w];
                workerSpeed[w] = N("Quick " + Cap(who), Cap(who) + " walk faster", L<WorkerSpeed>(l => l.workerId = w), 5, parent);
                NodeData n = N("Eager " + Cap(who), Cap(who) + " pick up again sooner", L<WorkerCooldown>(l => l.workerId = w), 5, workerSpeed[w]);
                n = N("Steady " + Cap(who), Cap(who) + " pull trash in faster", L<WorkerHoverStrength>(l => l.workerId = w), 5, n);
                n = N("Gum " + Cap(who), Cap(who) + " earn 2 more gum per level", L<WorkerBBGumMultiplier>(l => l.workerId = w), 5, n);
                return goldenWorker[w] = N("Golden " + Cap(who), Cap(who) + " turn golden and pay more", L<GoldenWorker>(l => l.workerId = w), 1, n);
            }
            WorkerChain(0, hire);
            NodeData pockets = N("Big Pockets", "Workers carry 5 more pieces of trash", L<WorkerStorage>(), 5, hire);

            NodeData golden = N("Golden Touch", "More trash comes out golden", L<GoldenRarity>(l => l.percent = 4f), 5, root);
            golden = N("Shinier Gold", "Golden trash is worth more", L<GoldenValue>(l => l.multiplier = 20f), 5, golden);
            NodeData diamond = N("Diamonds", "A little trash comes out as diamonds", L<DiamondRarity>(), 5, golden);
            N("Flawless Diamonds", "Diamonds are worth even more", L<DiamondValue>(), 5, diamond);

            // Each item's chain: faster people, duplicates, gum (the root is the bottles'), then free income levels.
            NodeData[] faster = new NodeData[11], expert = new NodeData[11];
            // An item's Faster node hangs under the previous item's Faster node (the root for item
            // 0), so items must be built in ascending id order. Item 0 skips the Sticky node
            // because the root already gives bottles their gum.
            void ItemChain(int i)
            {
                faster[i] = N("Faster " + Cap(People(i)), Cap(People(i)) + " throw " + Items(i) + " faster",
                    L<HigherFirerate>(l => l.itemId = i), 4, i == 0 ? root : faster[i - 1]);
                NodeData n = N(Cap(Items(i)) + " Duplicator", "Each level gives " + Items(i) + " a 10% chance to come in pairs",
                    L<ItemDuplicator>(l => l.itemId = i), 5, faster[i]);
                if (i > 0) n = N("Sticky " + Cap(Items(i)), Cap(Items(i)) + " give one more gum per level", L<ItemBBGumValue>(l => l.itemId = i), 5, n);
                // The Expert label comes from the item's income card: " Value" is removed and
                // "BigBag" is spaced, so a card named "BigBag Value" gives "Big Bag Expert".
                string item = Card(FirstIncomeCard + i).displayName.Replace(" Value", "").Replace("BigBag", "Big Bag");
                expert[i] = Popup(N(item + " Expert", "Free levels of " + item + " Value in the shop",
                    L<IncreaseItemLevel>(l => l.upgradeData = Card(FirstIncomeCard + i)), 5, n), UpgradeType.Upgrade);
            }
            // Items 0..4 belong to the demo; 5..10 are built after the lock is switched on.
            for (int i = 0; i <= 4; i++) ItemChain(i);
            N("Quick Throw", "People throw with less wind-up", L<ReduceThrowing>(), 5, faster[0]);

            NodeData truck = N("Gum Truck", "Full bins may call the bubble-gum truck", L<BubbleGumCar>(), 1, root);
            NodeData boom = N("Nitro Barrels", "Exploding barrels speed the trucks up more",
                L<ItemExplodesRecycleCarSpeed>(l => l.explodesBehavior = Get<ItemExplodes>("ItemBehavior:ItemExplodes")), 5, truck);
            boom = N("Chain Reaction", "Fireworks set off their neighbours more often", L<ItemChainExplodesChainChance>(l => l.chainBehavior = chain), 5, boom);
            boom = N("Blast Radius", "Fireworks reach farther", L<ItemChainExplodesChainRadius>(l => l.chainBehavior = chain), 5, boom);
            N("Big Bang", "Chains can end in a big explosion", L<ChainBigExplosion>(), 1, boom);
            N("Shiny Bins", "A fresh coat of paint for the bins",
                L<BinSkin>(l => l.binAnimator = new RuntimeAnimatorController { name = "ShinyBin" }), 1, truck).upgradeData.UnlockAchievement = Achievements.HiddenSkill;
            NodeData magnet = N("Magnet Reach", "Magnets pull from farther away", L<ItemMagnetRadius>(), 5, truck);
            NodeData magnetSpeed = N("Strong Magnets", "Magnets pull faster",
                L<ItemMagnetSpeed>(l => l.magnetBehavior = Get<ItemMagnet>("ItemBehavior:ItemMagnet")), 5, magnet);
            NodeData splitter = N("Bag Splitter", "Big bags split more often", L<ItemSplitChance>(l => l.splitBehavior = split), 5, magnet);
            N("More Pieces", "Big bags split into more pieces", L<ItemSplitCount>(l => l.splitBehavior = split), 3, splitter);
            NodeData auraReach = N("Aura Reach", "Uranium auras reach farther", L<ItemAuraRadius>(l => l.auraBehavior = aura), 5, magnetSpeed);

            NodeData thief = N("Thieves", "A thief per level sneaks in and steals landed trash",
                L<SpawnMonster>(l => l.monster = Get<GameObject>("Prefab:Thief")), 3, storage);
            N("Slow Thieves", "Thieves run slower", L<ThiefReduceSpeed>(), 5, thief);
            N("Raccoon", "A raccoon per level eats the trash lying around",
                L<SpawnMonster>(l => l.monster = Get<GameObject>("Prefab:Monster")), 3, storage);

            NodeData angel = N("Bubble Gum Angel", "An angel whose laser turns trash into gum",
                L<SpawnMonster>(l => l.monster = Get<GameObject>("Prefab:Angel")), 1, truck);
            NodeData angelValue = N("Angel Power", "The laser's gum is worth more", L<BBGumAngelValue>(), 5, angel);
            NodeData sweep = N("Swift Sweep", "The laser sweeps faster", L<AngelSweepSpeed>(), 5, angel);
            NodeData autoFire = N("Auto Fire", "The angel fires by itself", L<BBGumAngelAutoFire>(), 1, angelValue);
            // Two parents, Swift Sweep and Auto Fire; its depth is one past the deeper of them.
            NodeData evolved = N("Evolved Angel", "The angel evolves: its gum multiplies", L<EvolvedAngel>(), 1, sweep, autoFire);
            N("Angelic Choir", "Evolved gum multiplies more", L<EvolvedAngelMultiplier>(), 5, evolved);

            // Takes reserved id 56, the demo's last, under item 4's Expert node. Its logic
            // receives card 0, the super-pollution item's card and generator 0.
            NodeData superPollution = Popup(At(DemoLastNode, "Super Pollution", "The kids make way for something far worse",
                L<SuperPollution>(l => { l.ogData = Card(0); l.newData = Card(SuperPollutionItemId); l.generatorId = 0; }), 1, expert[4]),
                UpgradeType.Pollution);
            // Every demo id must be filled by now, so adding or removing a demo node changes which
            // ids the automatic numbering reaches and can trip this check.
            for (int id = 0; id <= DemoLastNode; id++)
                if (_nodes[id] == null) throw new InvalidOperationException("skill tree: demo node " + id + " missing");

            // ----- the full game's nodes -----
            _demoLocked = true;
            // Continues the Faster chain from item 4's Faster node.
            for (int i = 5; i <= 10; i++) ItemChain(i);
            // For each item 0..10, a Recycled node under its Expert, then a Golden node under
            // that.
            for (int i = 0; i <= 10; i++)
            {
                int item = i;
                NodeData n = N("Recycled " + Cap(Items(i)), Cap(Items(i)) + " earn 10% more per level",
                    L<AdditiveScaling>(l => l.itemId = item), 5, expert[i]);
                N("Golden " + Cap(Items(i)), "Every one of the " + Items(i) + " comes out golden", L<GoldenTrash>(l => l.itemId = item), 1, n);
            }
            // Dogs hang off the workers' speed node and super workers off the dogs'.
            WorkerChain(1, workerSpeed[0]);
            WorkerChain(2, workerSpeed[1]);
            NodeData teamwork = N("Teamwork", "Workers help each other", L<WorkerTeamwork>(), 1, pockets);
            N("Worker Throw", "Workers throw trash into the bins", L<WorkerThrow>(), 1, teamwork);
            N("Tough Workers", "Stunned workers recover faster", L<FasterStunRecovery>(), 4, teamwork);
            // Two parents, one from the aura branch and one from the worker branch.
            N("Aura Rush", "Auras make workers run", L<AuraSpeedBoost>(l => l.boostSprite = Art("AuraBoost")), 5, auraReach, workerSpeed[0]);
            NodeData lasting = N("Lasting Aura", "Auras last longer", L<ItemAuraLifetime>(l => l.auraBehavior = aura), 5, auraReach);
            N("Radiant Aura", "Auras multiply money more", L<ItemAuraMult>(l => l.auraBehavior = aura), 5, lasting);
            N("Toxic Gum", "Toxic waste gives more gum", L<SuperPollutionGumScaling>(l => l.itemId = SuperPollutionItemId), 5, superPollution);
            N("Absorption", "Super-polluters soak up more trash", L<GeneratorExtraAbsorptionItem>(), 5, superPollution);

            // Takes reserved id 142 under Super Pollution and shows its popup on the Sea tab.
            NodeData sea = Popup(At(SeaNode, "Open Sea", "Trucks throw bags into the sea, and the sea button takes you there",
                L<UnlockSeaArea>(), 1, superPollution), UpgradeType.Sea);
            NodeData fish = N("Fish", "A fish per level herds bags to the pickup",
                L<SpawnMonster>(l => l.monster = Get<GameObject>("Prefab:Fish")), 5, sea);
            N("Fast Fish", "Fish swim faster", L<FishExtraSpeed>(), 5, fish);
            NodeData radar = N("Fish Radar", "Fish find bags by themselves", L<FishAutoTargeting>(), 1, fish);
            NodeData thunder = N("Thunder Fish", "Fish electrify the bags they touch", L<FishThunder>(l =>
            {
                l.electricPrefab = Get<GameObject>("Prefab:Electric");
                l.electrifiedMaterial = Get<Material>("Material:Electrified");
            }), 1, radar);
            NodeData shark = N("Shark", "A shark sells trash bags and tires on the spot", L<FishToShark>(l =>
            {
                l.sharkSprite = Get<Sprite>("Sprite:Shark");
                l.sharkAnimator = Get<RuntimeAnimatorController>("Animator:Shark");
                // Sea item ids 0 and 1: the trash bag and the tire.
                l.instantSellSeaItemIds = new List<int> { 0, 1 };
            }), 1, thunder);
            N("Storm Cursor", "Your cursor strikes bags with lightning", L<SeaMouseLightning>(), 1, thunder);
            // The three Seabirds nodes form one chain under Open Sea. bagIndex 0, 1, 2 follows the
            // order of the seabirds' return-bag list: trash bag, toxic barrel, whale.
            NodeData bird = sea;
            string[] bags = { "trash bags", "toxic barrels", "whales" };
            for (int b = 0; b < bags.Length; b++)
            {
                int bag = b;
                bird = N("Seabirds: " + Cap(bags[b]), "Seabirds bring back " + bags[b] + " more often",
                    L<SeabirdReturnBagChance>(l => l.bagIndex = bag), 5, bird);
            }
            NodeData harpooner = N("Harpooners", "A harpooner per level hooks trash off the trucks",
                L<SpawnMonster>(l => l.monster = Get<GameObject>("Prefab:Harpooner")), 3, sea);
            N("Hook Cars", "Harpooners hook whole cars", L<HarpoonerCar>(), 1, harpooner);
            NodeData boats = N("Quick Harpoons", "Harpooners reload faster", L<HarpoonerCooldownReduction>(), 4, harpooner);
            boats = N("Fishermen", "Fishermen work faster", L<FishermanSpeed>(), 5, boats);
            boats = N("Boat Workers", "Boat workers row faster", L<BoatWorkerSpeed>(), 5, boats);
            NodeData fan = N("Fans", "A fan per level blows bags toward the pickup",
                L<SpawnMonster>(l => l.monster = Get<GameObject>("Prefab:Fan")), 3, sea);
            N("Strong Fans", "Fans blow harder", L<FanExtraSpeed>(), 5, fan);
            NodeData heavy = N("Heavy Trucks", "Trucks throw one more bag into the sea per level", L<RecycleCarAddSeaItem>(), 5, sea);
            NodeData value = heavy;
            // Sea ids 0..4 in SeaItems order; Debris (id 5) gets no nodes. The Valuable nodes
            // chain one under another from Heavy Trucks, each with a Gum node beside it.
            string[] seaItems = { "Trash Bags", "Sea Tires", "Sea Cars", "Toxic Barrels", "Whales" };
            for (int s = 0; s <= 4; s++)
            {
                int seaItem = s;
                string what = seaItems[s];
                value = N("Valuable " + what, what + " sell for 10% more per level", L<AdditiveScaling>(l => { l.itemId = seaItem; l.seaItem = true; }), 5, value);
                N("Gum " + what, what + " give more gum", L<SeaItemGumAdditiveIncome>(l => l.itemId = seaItem), 5, value);
                // Special nodes only for ids 3 and 4, the sea items with a non-zero special
                // chance.
                if (s >= 3)
                    N("Special " + what, "More " + what + " come out special", L<SpecialSeaItemProba>(l => l.seaItemId = seaItem), 5, value);
            }
            NodeData pickup = N("Extra Boats", "One more pickup boat per level",
                L<AddPickupArea>(l => l.pickupAreaPrefab = Get<GameObject>("Prefab:SeaPickupArea")), 2, heavy);

            // Takes the last id, 152, under three parents, so its depth is one past the deepest of
            // Shark, Boat Workers and Extra Boats.
            NodeData end = At(EndGameNode, "The End", "See the land and the sea shine one last time", L<EndGame>(), 1, shark, boats, pickup);
            end.upgradeData.ExecuteOnlyOnce = true;
            end.upgradeData.UnlockAchievement = Achievements.TheEnd;
            end.Reclickable = true;
            // The final check covers all 153 ids; after it passes, the returned list's index
            // equals each node's id.
            for (int id = 0; id < NodeCount; id++)
                if (_nodes[id] == null) throw new InvalidOperationException("skill tree: node " + id + " missing");
            return new List<NodeData>(_nodes);
        }
    }
}
