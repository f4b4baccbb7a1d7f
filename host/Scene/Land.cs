/*
 * Builds the land's objects and prefabs in one pass and registers each under a name in the
 * SceneContext, so later steps and other scene parts can fetch it with scene.Get. BuildLand sets
 * the order, and the order matters because each step looks up what earlier steps added. Shared
 * popups and effects come first. Then come one item prefab per LandItems entry and one generator
 * per item, which reads back "Item:<id>" and the effect prefabs. After that come the three
 * workers, the cars, the bins that look up those cars and the gain popups, the pickup area, and
 * last the dressing, whose crate spawner needs "SpecialItem".
 */
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// The land: its bin with the recycle and bubble-gum cars, the land pickup area, the dressing, and the
/// prefabs the land's scripts spawn (items, generators, workers, popups, explosions, magnets, auras,
/// shocks). The land spans x -18.5..11 (the generators' walk), items land at y -5..4, the bin waits below.
/// </summary>
public static partial class MainScene
{
    /// <summary>
    /// Seconds between throws for each generator, indexed by land item id. GeneratorPrefab reads
    /// SpawnIntervals[itemId] for every id below LandItems.Length, so this array needs at least as
    /// many entries as LandItems (13 here) or that lookup throws IndexOutOfRangeException. For
    /// example, item 0's generator gets 1.5 seconds and item 11's gets 8.
    /// </summary>
    static readonly float[] SpawnIntervals = { 1.5f, 2f, 3f, 4f, 4f, 4f, 4f, 5f, 4f, 4f, 4f, 8f, 3f };

    /// <summary>
    /// Every scene.Get here needs its name added first. Either an earlier step of this method adds
    /// it, or, for "ItemList", "WorkerList" and the "ItemBehavior:" assets, it must already be
    /// registered when BuildLand is called.
    /// </summary>
    static partial void BuildLand(SceneContext scene)
    {
        // One glitter prefab shared by every item, each of which receives it as goldenGlitter.
        GameObject glitter = Prefab(Obj("GoldenGlitter", Vector3.zero));
        SpriteChild(glitter, "Glitter", 20);
        scene.Add("GoldenGlitter", glitter);
        // Kept in a local so every item prefab can share this one waving hover text; the special
        // crate fetches the same object by its registered name.
        GameObject hoverText = scene.Add("SuperTrashHoverText", Popup("SuperTrashHoverText", false, true));
        scene.Add("GainText", Popup("GainText", false, false));
        scene.Add("GainGumText", Popup("GainGumText", true, false));
        // Must come after the hover text is registered, since BuildEffects wires
        // "SuperTrashHoverText" into the special crate. Must also come before the generators,
        // which fetch "Crack", "GeneratorDust" and "GeneratorTarget".
        BuildEffects(scene);

        ItemList list = scene.Get<ItemList>("ItemList");
        // Each item goes into the full list and into exactly one sublist: the super-trash id into
        // superItems, every other id into normalItems.
        for (int id = 0; id < LandItems.Length; id++)
        {
            GameObject item = scene.Add("Item:" + id, ItemPrefab(scene, id, glitter, hoverText));
            list.items.Add(item);
            (id == SuperTrashId ? list.superItems : list.normalItems).Add(item);
        }
        // Split bags yield item 0, so this needs the loop above to have registered "Item:0".
        scene.Get<ItemSplit>("ItemBehavior:ItemSplit").splittedItem = scene.Get<GameObject>("Item:0");
        // A second pass, because each generator fetches its own item prefab as "Item:<id>";
        // generator ids match item ids one to one.
        for (int id = 0; id < LandItems.Length; id++)
            scene.Add("Generator:" + id, GeneratorPrefab(scene, id));

        // Workers are added in id order 0, 1, 2, matching the id argument that the skill tree's
        // worker chains use. Super is the only one with a non-zero pickup radius (1.5) and the
        // only one allowed super trash.
        WorkerList workers = scene.Get<WorkerList>("WorkerList");
        workers.workers.Add(scene.Add("Worker:Normal", WorkerPrefab("Normal", 0, 3f, 0.5f, 0f, false)));
        workers.workers.Add(scene.Add("Worker:Dog", WorkerPrefab("Dog", 1, 5f, 0.3f, 0f, false)));
        workers.workers.Add(scene.Add("Worker:Super", WorkerPrefab("Super", 2, 2.5f, 0.5f, 1.5f, true)));

        // Both cars must exist before the bins are built, since BinObject looks them up by name.
        scene.Add("RecycleCar", CarPrefab("RecycleCar"));
        scene.Add("BubbleGumCar", CarPrefab("BubbleGumCar"));
        // The same builder runs twice: once at the origin to make a prefab, and once as the live
        // bin at (-4, -8) below the land. Both are wired to the same cars and gain popups.
        scene.Add("Prefab:Bin", Prefab(BinObject(scene, "Bin", Vector3.zero)));
        scene.Add("Bin", BinObject(scene, "Bin", new Vector3(-4f, -8f, 0f)));
        scene.Add("PickupArea", LandPickupArea(new Vector3(-15f, -3f, 0f)));
        BuildLandDressing(scene);
    }

    /// <summary>
    /// Builds one item prefab from LandItems[id], whose tuple holds the name, money value, gum
    /// value and optional behaviour asset name. Sprites are looked up by that name plus the
    /// suffixes Golden, Gum and GumGolden.
    /// </summary>
    static GameObject ItemPrefab(SceneContext scene, int id, GameObject glitter, GameObject hoverText)
    {
        (string name, int money, int gum, string behaviour) = LandItems[id];
        GameObject go = Obj(name, Vector3.zero);
        Item item = go.AddComponent<Item>();
        item.grabbable = go.GetComponent<Grabbable>();
        item.id = id;
        item.moneyValue = money;
        item.gumValue = gum;
        // A null behaviour leaves ItemBehaviourData unset; otherwise "ItemBehavior:<name>" must
        // already be registered.
        if (behaviour != null) item.ItemBehaviourData = scene.Get<ItemBehavior>("ItemBehavior:" + behaviour);
        go.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        SpriteRenderer sprite = SpriteChild(go, name);
        sprite.gameObject.AddComponent<Animator>();
        sprite.gameObject.AddComponent<PixelArtShadow>().offset = new Vector3(0f, -0.3f, 0f);
        item.dragFeedback = Obj("DragFeedback", Vector3.zero, go.transform).AddComponent<MMF_Player>();
        Set(item, "goldenSprite", Art(name + "Golden"));
        Set(item, "gumSprite", Art(name + "Gum"));
        Set(item, "gumGoldenSprite", Art(name + "GumGolden"));
        // Each item gets its own new Material named Diamond, not a shared one.
        Set(item, "diamondMaterial", new Material { name = "Diamond" });
        Set(item, "goldenGlitter", glitter);
        // Only the super-trash item gets ItemSizeInBin 5, the isSuperTrash flag, the shared hover
        // text and a 5-second hoverDurationSuperTrash; every other item keeps the component's
        // defaults.
        if (id == SuperTrashId)
        {
            item.ItemSizeInBin = 5;
            Set(item, "isSuperTrash", true);
            Set(item, "hoverSuperTrashText", hoverText);
            Set(item, "hoverDurationSuperTrash", 5f);
        }
        return Prefab(go);
    }

    /// <summary>
    /// One generator per land item, named after that item, holding its prefab and its entry in
    /// SpawnIntervals. All generators share the crack, dust and target prefabs from BuildEffects.
    /// </summary>
    static GameObject GeneratorPrefab(SceneContext scene, int itemId)
    {
        GameObject go = Obj("Generator" + LandItems[itemId].name, Vector3.zero);
        go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 2f);
        Generator generator = go.AddComponent<Generator>();
        generator.itemPrefab = scene.Get<GameObject>("Item:" + itemId);
        generator.spawnInterval = SpawnIntervals[itemId];
        Set(generator, "speed", 1f);
        Set(generator, "duration", 0.5f);
        SpriteRenderer sprite = SpriteChild(go, "Person");
        sprite.gameObject.AddComponent<PixelArtShadow>().offset = new Vector3(0f, -0.8f, 0f);
        Set(generator, "animatorSprite", sprite.gameObject.AddComponent<Animator>());
        Set(generator, "itemSpawnFeedback", Obj("SpawnFeedback", Vector3.zero, go.transform).AddComponent<MMF_Player>());
        Set(generator, "cracking", scene.Get<GameObject>("Crack"));
        Set(generator, "generatorParticle", scene.Get<GameObject>("GeneratorDust").GetComponent<ParticleSystem>());
        Set(generator, "generatorTarget", scene.Get<GameObject>("GeneratorTarget"));
        Set(generator, "groundSound", Sound(go, "GroundSound"));
        Set(generator, "groundSound2", Sound(go, "GroundSound2"));
        Set(generator, "wooshSound", Sound(go, "WooshSound", 0.6f));
        // Only the super-pollution item's generator gets the flag, a 2-second
        // superPollutionSpawnInterval and the magnet behaviour, which must already be registered.
        if (itemId == SuperPollutionItemId)
        {
            Set(generator, "isSuperPollution", true);
            Set(generator, "superPollutionId", 0);
            Set(generator, "superPollutionSpawnInterval", 2f);
            Set(generator, "SuperPollutionItemBehavior", scene.Get<ItemBehavior>("ItemBehavior:ItemMagnet"));
        }
        return Prefab(go);
    }

    /// <summary>
    /// The type name serves as the object name and as the art key ("Worker" + type and its Golden
    /// variant). The aura sprite starts disabled at sorting order -1, one below the worker's body
    /// at 0.
    /// </summary>
    static GameObject WorkerPrefab(string type, int id, float speed, float cooldown, float radius, bool superTrash)
    {
        GameObject go = Obj("Worker" + type, Vector3.zero);
        Worker worker = go.AddComponent<Worker>();
        worker.id = id;
        Set(worker, "speed", speed);
        Set(worker, "pickupCooldown", cooldown);
        Set(worker, "pickupRadius", radius);
        Set(worker, "CanPickupSuperTrash", superTrash);
        SpriteRenderer sprite = SpriteChild(go, "Worker" + type, 0);
        sprite.gameObject.AddComponent<Animator>();
        sprite.gameObject.AddComponent<PixelArtShadow>().offset = new Vector3(0f, -0.5f, 0f);
        SpriteRenderer aura = SpriteChild(go, "WorkerAura", -1, "Aura");
        aura.enabled = false;
        Set(worker, "workerAuraSprite", aura);
        worker.grabSound = Sound(go, "GrabSound");
        // Two looks per worker: the normal art, and the golden art with its own controller named
        // "Golden" + type, for example GoldenDog.
        worker.workerSprites = new List<WorkerSprite>
        {
            new WorkerSprite { workerType = WorkerType.Normal, Sprite = Art("Worker" + type) },
            new WorkerSprite { workerType = WorkerType.Golden, Sprite = Art("Worker" + type + "Golden"), AnimatorController = new RuntimeAnimatorController { name = "Golden" + type } },
        };
        return Prefab(go);
    }

    /// <summary>
    /// Both cars share this builder and the RecycleCar component; only the name and art differ.
    /// </summary>
    static GameObject CarPrefab(string name)
    {
        GameObject go = Obj(name, Vector3.zero);
        go.AddComponent<RecycleCar>();
        go.AddComponent<Animator>();
        go.AddComponent<BoxCollider2D>().size = new Vector2(3f, 1.5f);
        SpriteChild(go, name).gameObject.AddComponent<PixelArtShadow>().offset = new Vector3(0f, -0.6f, 0f);
        Obj("Feedback", Vector3.zero, go.transform).AddComponent<MMF_Player>();
        return Prefab(go);
    }

    /// <summary>
    /// Fetches "GainText", "GainGumText", "RecycleCar" and "BubbleGumCar", so all four must be
    /// registered before this runs. Unlike the other builders, it returns the object itself and
    /// leaves the caller to decide whether it becomes a prefab.
    /// </summary>
    static GameObject BinObject(SceneContext scene, string name, Vector3 position)
    {
        GameObject go = Obj(name, position, null, "Bin");
        go.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
        Bin bin = go.AddComponent<Bin>();
        SpriteRenderer sprite = SpriteChild(go, "Bin");
        sprite.gameObject.AddComponent<PixelArtShadow>().offset = new Vector3(0f, -1f, 0f);
        Set(bin, "_binAnimator", sprite.gameObject.AddComponent<Animator>());
        bin.openFeedback = Obj("OpenFeedback", Vector3.zero, go.transform).AddComponent<MMF_Player>();
        bin.recycledSound = Sound(go, "RecycledSound");
        bin.sellSound = Sound(go, "SellSound");
        bin.diamondSound = Sound(go, "DiamondSound");
        Set(bin, "gumSound", Sound(go, "GumSound"));
        Set(bin, "textGainFeedback", scene.Get<GameObject>("GainText"));
        Set(bin, "textGainGum", scene.Get<GameObject>("GainGumText"));
        Set(bin, "recycleCar", scene.Get<GameObject>("RecycleCar"));
        Set(bin, "bubbleGumCar", scene.Get<GameObject>("BubbleGumCar"));
        return go;
    }

    /// <summary>
    /// A 2.5-unit area that targets Items, with its own pickup and storage-full sounds.
    /// </summary>
    static PickupArea LandPickupArea(Vector3 position)
    {
        PickupArea area = PickupAreaObject("LandPickupArea", position, 2.5f, PickupTarget.Items, "PickupTruck");
        Set(area, "pickupSound", Sound(area.gameObject, "PickupSound"));
        Set(area, "storageFullSound", Sound(area.gameObject, "StorageFullSound"));
        return area;
    }

    /// <summary>A pickup area of that reach and target: its trigger circle, and an animated sprite of that art.</summary>
    static PickupArea PickupAreaObject(string name, Vector3 position, float radius, PickupTarget target, string art)
    {
        // The trigger's radius and the area's radius field take the same argument, so the two
        // always agree.
        GameObject go = Obj(name, position);
        CircleCollider2D circle = go.AddComponent<CircleCollider2D>();
        circle.radius = radius;
        circle.isTrigger = true;
        PickupArea area = go.AddComponent<PickupArea>();
        Set(area, "areaCollider", circle);
        Set(area, "target", target);
        Set(area, "radius", radius);
        Set(area, "animator", SpriteChild(go, art).gameObject.AddComponent<Animator>());
        return area;
    }

    /// <summary>A popup: two TextMeshPro children (text and its shadow), an icon for gum, a TextWave.</summary>
    static GameObject Popup(string name, bool gumIcon, bool waving)
    {
        GameObject go = Obj(name, Vector3.zero);
        // The yellow text draws at order 11 over its black shadow at order 10. The gum icon, when
        // requested, shares order 11 with the text.
        foreach ((string part, int order, Color color) in new[] { ("Text", 11, Color.yellow), ("Shadow", 10, Color.black) })
        {
            GameObject child = Obj(part, Vector3.zero, go.transform);
            MeshRenderer renderer = child.AddComponent<MeshRenderer>();
            renderer.sortingOrder = order;
            TextMeshPro text = child.AddComponent<TextMeshPro>();
            text.color = color;
            text.fontSize = 6f;
        }
        if (gumIcon) SpriteChild(go, "GumIcon", 11, "Icon");
        // Every popup carries a TextWave, but only waving popups leave it enabled; the others get
        // a GainText holding that disabled wave.
        TextWave wave = go.AddComponent<TextWave>();
        wave.enabled = waving;
        if (!waving) go.AddComponent<GainText>().Wave = wave;
        return Prefab(go);
    }

    static void BuildEffects(SceneContext scene)
    {
        // Explosion, BigExplosion and MagnetVisual are built the same way: a prefab with its
        // sprite at order 30 and a particle child, registered under its own name.
        foreach (string name in new[] { "Explosion", "BigExplosion", "MagnetVisual" })
        {
            GameObject go = Prefab(Obj(name, Vector3.zero));
            SpriteChild(go, name, 30);
            Obj("Particles", Vector3.zero, go.transform).AddComponent<ParticleSystem>();
            scene.Add(name, go);
        }
        GameObject aura = scene.Add("AuraVisual", Prefab(Obj("AuraVisual", Vector3.zero)));
        // The aura draws at order -5, far below the order-30 effects.
        SpriteChild(aura, "Aura", -5);
        GameObject shock = scene.Add("ShockVisual", Prefab(Obj("ShockVisual", Vector3.zero)));
        SpriteChild(shock, "Shock", 30);
        Obj("Light", Vector3.zero, shock.transform).AddComponent<Light2D>();
        GameObject crack = scene.Add("Crack", Prefab(Obj("Crack", Vector3.zero)));
        crack.AddComponent<SpriteRenderer>().sprite = Art("Crack");
        GameObject dust = scene.Add("GeneratorDust", Prefab(Obj("GeneratorDust", Vector3.zero)));
        dust.AddComponent<ParticleSystem>();
        GameObject target = scene.Add("GeneratorTarget", Prefab(Obj("GeneratorTarget", Vector3.zero)));
        SpriteChild(target, "Target", -1);

        // The effect prefabs now go to the behaviour assets. This must follow their creation
        // above, and each "ItemBehavior:" name must already be registered. ItemExplodes is filled
        // through Set; the others by direct assignment.
        Set(scene.Get<ItemExplodes>("ItemBehavior:ItemExplodes"), "ExplosionObj", scene.Get<GameObject>("Explosion"));
        ItemChainExplodes chain = scene.Get<ItemChainExplodes>("ItemBehavior:ItemChainExplodes");
        chain.ExplosionObj = scene.Get<GameObject>("Explosion");
        chain.BigExplosionObj = scene.Get<GameObject>("BigExplosion");
        scene.Get<ItemMagnet>("ItemBehavior:ItemMagnet").MagnetObj = scene.Get<GameObject>("MagnetVisual");
        scene.Get<ItemAura>("ItemBehavior:ItemAura").AuraObj = aura;
        scene.Get<ItemShockNearby>("ItemBehavior:ItemShockNearby").ShockEffectPrefab = shock;

        // The special crate uses a 0.6-radius circle rather than the items' box, the
        // generator-boost behaviour, a 15-second despawnDelay and a 1.5-second hoverDuration. It
        // shows the same hover text as super trash.
        GameObject special = Obj("SpecialItem", Vector3.zero);
        special.AddComponent<CircleCollider2D>().radius = 0.6f;
        SpecialItem specialItem = special.AddComponent<SpecialItem>();
        specialItem.grabbable = special.GetComponent<Grabbable>();
        specialItem.ItemBehaviourData = scene.Get<ItemBehavior>("ItemBehavior:ItemGeneratorBoost");
        specialItem.despawnDelay = 15f;
        specialItem.hoverDuration = 1.5f;
        Set(specialItem, "hoverText", scene.Get<GameObject>("SuperTrashHoverText"));
        SpriteChild(special, "SpecialCrate").gameObject.AddComponent<PixelArtShadow>().offset = new Vector3(0f, -0.4f, 0f);
        scene.Add("SpecialItem", Prefab(special));
    }

    /// <summary>Ground, trees, a sign, a floating drone (the "Player" the trees sort against), clouds, the special-crate drop, turn and teleport zones.</summary>
    static void BuildLandDressing(SceneContext scene)
    {
        // All dressing is parented under one Land object.
        GameObject land = Obj("Land", Vector3.zero);
        GameObject ground = Obj("Ground", new Vector3(-4f, -2f, 1f), land.transform);
        ground.AddComponent<SpriteRenderer>().sprite = Art("Ground");
        ground.AddComponent<GroundTexture>();
        ground.AddComponent<SeaHideable>();

        // One sprite list shared by all three trees, each tree's RandomSprite receiving the same
        // instance.
        var trees = new List<Sprite> { Art("Tree1"), Art("Tree2"), Art("Tree3") };
        foreach (Vector3 position in new[] { new Vector3(-20f, 7f, 0f), new Vector3(12f, 7.5f, 0f), new Vector3(-21f, -6f, 0f) })
        {
            GameObject tree = Obj("Tree", position, land.transform);
            SpriteRenderer sprite = tree.AddComponent<SpriteRenderer>();
            tree.AddComponent<PixelArtShadow>().offset = new Vector3(0f, -1.5f, 0f);
            Set(tree.AddComponent<RandomSprite>(), "spriteRenderer", sprite);
            Set(tree.GetComponent<RandomSprite>(), "sprites", trees);
            tree.AddComponent<RandomReverse>();
            tree.AddComponent<SpriteDepth>();
            tree.AddComponent<SeaHideable>();
        }

        GameObject sign = Obj("Sign", new Vector3(8f, 9f, 0f), land.transform);
        sign.AddComponent<MeshRenderer>();
        sign.AddComponent<TextMeshPro>().text = "RECYCLE!";
        sign.AddComponent<TextWave>();

        // The drone's bounds, x -18..10 and y -4..5, lie inside the land's span of x -18.5..11.
        GameObject drone = Obj("FloatingWorker", new Vector3(0f, 2f, 0f), land.transform, "Player");
        SpriteChild(drone, "Drone", 50);
        FloatingWorker floating = drone.AddComponent<FloatingWorker>();
        Set(floating, "boundsMin", new Vector3(-18f, -4f, 0f));
        Set(floating, "boundsMax", new Vector3(10f, 5f, 0f));

        // Prefab is called on the cloud once its components are in place; the spawner is handed
        // the cloud object itself.
        GameObject cloud = Obj("Cloud", Vector3.zero);
        SpriteChild(cloud, "Cloud", 100);
        Set(cloud.AddComponent<GoForward>(), "speed", 0.02f);
        Prefab(cloud);
        Spawner("CloudSpawner", new Vector3(-30f, 9f, 0f), cloud, 20f, 1.5f, land.transform);
        // Needs "SpecialItem" from BuildEffects. It is placed at (-4, 0) with interval 40 and
        // rangeY 3.
        Spawner("SpecialItemSpawner", new Vector3(-4f, 0f, 0f), scene.Get<GameObject>("SpecialItem"), 40f, 3f, land.transform);

        // Generators walking into the right zone turn back; into the left one reappear on the right.
        Zone<RotateGenerator>("TurnZone", new Vector3(10.5f, 0f, 0f), land.transform);
        // The teleport box spans x -18.6..-18.0. Its target, x 9, lies left of the turn zone's box
        // at 10.2..10.8, so a generator sent there is not inside the turn trigger.
        Set(Zone<TPGenerator>("TeleportZone", new Vector3(-18.3f, 0f, 0f), land.transform), "tpTo", new Vector3(9f, 0f, 0f));
    }

    /// <summary>
    /// Places a SpawnStuff under the parent with the given prefab, interval and vertical range.
    /// Clouds use 20 and 1.5, the crate 40 and 3, the sea's boats 30 and 0.5.
    /// </summary>
    static void Spawner(string name, Vector3 position, GameObject prefab, float interval, float rangeY, Transform parent)
    {
        SpawnStuff spawner = Obj(name, position, parent).AddComponent<SpawnStuff>();
        Set(spawner, "obj", prefab);
        Set(spawner, "rangeInterval", interval);
        Set(spawner, "rangeY", rangeY);
    }

    /// <summary>
    /// A thin trigger column, 0.6 wide and 40 tall, so anything crossing that x at any land height
    /// enters it. The component is returned so the caller can set its fields.
    /// </summary>
    static T Zone<T>(string name, Vector3 position, Transform parent) where T : MonoBehaviour
    {
        GameObject go = Obj(name, position, parent);
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(0.6f, 40f);
        box.isTrigger = true;
        return go.AddComponent<T>();
    }
}
