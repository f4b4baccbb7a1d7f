/*
 * Builds the sea part of the scene and registers each piece under the names listed below. The
 * pieces are the sea item prefabs and their data, the shared electric effect, the lightning spot,
 * the SeaManager, the pickup boats, the throw zone, two seabirds, the skill tree's creature
 * prefabs and the sea's dressing. BuildSea runs these in a fixed order because later steps fetch
 * earlier ones by name. Seabirds, harpooners and the drifter need "SeaItem:<id>", and the
 * SeaManager needs the lightning-spot prefab. Several assets are handed out by reference to more
 * than one owner, such as the electric prefab and material shared by GameManager and Mouse.
 */
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using UnityEngine;

// Names this part registers in SceneContext (scene.Get<T>(name)):
//   "SeaManager", "SeaPickupArea" (the sea's bag pickup, column center), "ThrowZone" (ThrowTrashBag),
//   "Seabird:0", "Seabird:1", "BackgroundDrifter", "SeaItem:<id>" (sea item prefabs, ids in MainScene.SeaItems),
//   "Prefab:SeaPickupArea" (AddPickupArea), "Prefab:LightningSpot", "Logic:LightningSpot", "Prefab:Electric",
//   "Material:Electrified" (FishThunder), "Prefab:Fish", "Sprite:Shark", "Animator:Shark" (FishToShark),
//   "Prefab:Harpooner", "Prefab:Fan", "Prefab:Angel", "Prefab:Thief", "Prefab:Monster" (SpawnMonster),
//   "Animator:EvolvedLaser", "Animator:EvolvedHit".

/// <summary>
/// The sea: SeaManager with its area, the bag pickup, the throw zone on the land's right edge, seabirds, the
/// sea items and their data, sea spots, and the prefabs the skill tree's creatures spawn (fish, harpooners,
/// fans, the bubble-gum angel, thieves and the cleaner monster), with the sea's dressing. The sea lies around
/// x 34..63, y -8..6, seen from the camera's sea position (50, 0).
/// </summary>
public static partial class MainScene
{
    /// <summary>The sea items, by id: name, weight, special chance (%), behaviour asset (or null), a seabird's bag.</summary>
    internal static readonly (string name, float weight, float special, string behaviour, bool bag)[] SeaItems =
    {
        ("TrashBag", 1f, 0f, null, true),
        ("SeaTire", 1f, 0f, null, true),
        ("SeaCar", 3f, 0f, null, true),
        ("ToxicBarrel", 2f, 5f, "SeaItemKnockback", true),
        ("Whale", 4f, 10f, "SeaItemCounterCurrent", true),
        ("Debris", 1f, 0f, null, false),
    };
    /// <summary>
    /// The sea's rectangle: SeaX holds the min and max x (34..63) and SeaY the min and max y
    /// (-8..6). Both feed SeaManager's bounds, and SeaY is also every sea item's landing range.
    /// </summary>
    public static readonly Vector2 SeaX = new Vector2(34f, 63f), SeaY = new Vector2(-8f, 6f);

    static partial void BuildSea(SceneContext scene)
    {
        // Each sea item gets a SeaItemData holding only its id, so gm.seaItemDatas is indexed the
        // same way as SeaItems.
        GameManager gm = scene.Get<GameManager>("GameManager");
        var datas = new List<SeaItemData>();
        for (int id = 0; id < SeaItems.Length; id++)
        {
            scene.Add("SeaItem:" + id, SeaItemPrefab(scene, id));
            datas.Add(new SeaItemData { id = id });
        }
        gm.seaItemDatas = datas;

        // One electric prefab and one Electrified material, given to both GameManager and Mouse,
        // so all of them refer to the same two instances.
        GameObject electric = Prefab(Obj("Electric", Vector3.zero));
        SpriteChild(electric, "Electric", 40);
        scene.Add("Prefab:Electric", electric);
        Material electrified = scene.Add("Material:Electrified", new Material { name = "Electrified" });
        gm.FishThunderElectricPrefab = electric;
        gm.FishThunderElectrifiedMaterial = electrified;
        Mouse mouse = scene.Get<Mouse>("Mouse");
        Set(mouse, "electricPrefab", electric);
        Set(mouse, "electrifiedMaterial", electrified);

        // A single LightningSpot logic instance, registered by name and referenced by the spot
        // prefab below.
        var logic = scene.Add("Logic:LightningSpot", ScriptableObject.CreateInstance<LightningSpot>());
        GameObject spot = Obj("LightningSpot", Vector3.zero);
        SpriteChild(spot, "LightningSpot", -10);
        SeaSpot seaSpot = spot.AddComponent<SeaSpot>();
        seaSpot.seaSpotLogic = logic;
        Set(seaSpot, "DestroyCooldown", 10f);
        scene.Add("Prefab:LightningSpot", Prefab(spot));

        // The manager sits at the sea's center, x 50; seaPosition is the same point at z -10.
        GameObject seaObject = Obj("SeaManager", new Vector3(50f, 0f, 0f), null, "SeaManager");
        SeaManager sea = scene.Add("SeaManager", seaObject.AddComponent<SeaManager>());
        Sound(seaObject, "ThrowSound");
        sea.seaAreaXBounds = SeaX;
        sea.seaAreaYBounds = SeaY;
        sea.seaCurrentSpeed = 0.5f;
        Set(sea, "seaPosition", new Vector3(50f, 0f, -10f));
        // The trash bag, item 0, is the manager's seaItemPrefab. The only spot kind is the
        // lightning spot, with interval 12.
        Set(sea, "seaItemPrefab", scene.Get<GameObject>("SeaItem:0"));
        Set(sea, "seaSpotInfos", new List<SeaSpotInfo> { new SeaSpotInfo { prefab = scene.Get<GameObject>("Prefab:LightningSpot"), interval = 12f } });

        // Two pickup builds. The live boat sits at (61, -1), inside the sea's right edge at 63,
        // and is flagged as column center. An origin copy without that flag becomes the prefab
        // that AddPickupArea uses for extra boats.
        scene.Add("SeaPickupArea", SeaPickupArea(new Vector3(61f, -1f, 0f), true));
        scene.Add("Prefab:SeaPickupArea", Prefab(SeaPickupArea(Vector3.zero, false).gameObject));

        // The 2-by-6 trigger spans x 13..15 and y -12..-6, just right of the land's edge at x 11.
        GameObject zone = Obj("ThrowZone", new Vector3(14f, -9f, 0f));
        BoxCollider2D box = zone.AddComponent<BoxCollider2D>();
        box.size = new Vector2(2f, 6f);
        box.isTrigger = true;
        scene.Add("ThrowZone", Set(zone.AddComponent<ThrowTrashBag>(), "seaManager", sea));

        // One list shared by both birds, so any change reaches both. Its order matters: the
        // Seabirds skill nodes use bagIndex 0, 1 and 2 for trash bags, toxic barrels and whales,
        // which are these entries (SeaItem 0, 3 and 4) with weights 10, 1 and 0.5.
        var returnBags = new List<Seabird.WeightedBag>
        {
            new Seabird.WeightedBag { prefab = scene.Get<GameObject>("SeaItem:0"), weight = 10f },
            new Seabird.WeightedBag { prefab = scene.Get<GameObject>("SeaItem:3"), weight = 1f },
            new Seabird.WeightedBag { prefab = scene.Get<GameObject>("SeaItem:4"), weight = 0.5f },
        };
        for (int i = 0; i < 2; i++)
        {
            // Bird 0 starts at (40, 6) and bird 1 at (56, 7).
            GameObject bird = Obj("Seabird", new Vector3(40f + 16f * i, 6f + i, 0f));
            SpriteChild(bird, "Seabird", 200).gameObject.AddComponent<PixelArtShadow>().offset = new Vector3(0f, -3f, 0f);
            Seabird seabird = bird.AddComponent<Seabird>();
            seabird.returnBagWeights = returnBags;
            // A bird drops its bag once within 0.6 of its target, so the bags land between 36 and 50.
            Set(seabird, "_dropBoundsXInspector", new Vector2(37f, 49f));
            Set(seabird, "_dropBoundsYInspector", new Vector2(-6f, 2f));
            Set(seabird, "_grabSound", Sound(bird, "GrabSound"));
            Set(seabird, "_dropSound", Sound(bird, "DropSound"));
            Set(seabird, "_dropDrownSound", Sound(bird, "DropDrownSound"));
            scene.Add("Seabird:" + i, seabird);
        }

        BuildCreatures(scene);
        BuildSeaDressing(scene);
    }

    /// <summary>
    /// Builds sea item &lt;id&gt; from its SeaItems tuple. Every item gets a 20-second
    /// valueDecayDuration and SeaY as its landing range, and only the trash bag (id 0) carries the
    /// Sea pickup achievement.
    /// </summary>
    static GameObject SeaItemPrefab(SceneContext scene, int id)
    {
        (string name, float weight, float special, string behaviour, bool bag) = SeaItems[id];
        GameObject go = Obj(name, Vector3.zero);
        SeaItem item = go.AddComponent<SeaItem>();
        item.id = id;
        item.trashBag = bag;
        if (behaviour != null) item.seaItemBehaviour = scene.Get<ItemBehavior>("ItemBehavior:" + behaviour);
        SpriteRenderer sprite = SpriteChild(go, name);
        Set(item, "itemRenderer", sprite);
        Set(item, "animator", sprite.gameObject.AddComponent<Animator>());
        sprite.gameObject.AddComponent<PixelArtShadow>().offset = new Vector3(0f, -0.4f, 0f);
        Set(item, "hoverCollider", Obj("Hover", Vector3.zero, go.transform).AddComponent<PolygonCollider2D>());
        Set(item, "splashSound", Sound(go, "SplashSound"));
        Set(item, "weight", weight);
        Set(item, "valueDecayDuration", 20f);
        Set(item, "fieldLandingYRange", new Vector2(SeaY.x, SeaY.y));
        if (id == 0) Set(item, "pickupAchievement", Achievements.Sea);
        // Only items with a positive special chance, the toxic barrel (5) and the whale (10), get
        // golden art, a Golden controller and the golden popup flag. Of these, only the whale
        // carries GoldenWhale.
        if (special > 0f)
        {
            Set(item, "specialProbability", special);
            Set(item, "specialSprite", Art(name + "Golden"));
            Set(item, "specialAnimator", new RuntimeAnimatorController { name = name + "Golden" });
            Set(item, "SpecialTriggerGoldenPopup", true);
            if (name == "Whale") Set(item, "specialPickupAchievement", Achievements.GoldenWhale);
        }
        return Prefab(go);
    }

    /// <summary>A pickup for drowned bags: a boat with a 3-unit reach that slides away when its storage is full.</summary>
    static PickupArea SeaPickupArea(Vector3 position, bool columnCenter)
    {
        // Reach 3 and target TrashBags. The live boat and the prefab copy both get columnSpacing
        // 4.5.
        PickupArea area = PickupAreaObject("SeaPickupArea", position, 3f, PickupTarget.TrashBags, "PickupBoat");
        Set(area, "isColumnCenter", columnCenter);
        Set(area, "columnSpacing", 4.5f);
        // Each sound object is named after the field it fills.
        foreach (string sound in new[] { "pickupSound", "pickupSound2", "sharkPickupSound", "storageFullSound" })
            Set(area, sound, Sound(area.gameObject, sound));
        return area;
    }

    /// <summary>The prefabs of the skill tree's creatures: fish and shark, harpooners, fans, the angel, thieves, the cleaner.</summary>
    static void BuildCreatures(SceneContext scene)
    {
        // The fish prefab is registered alongside the shark's sprite and controller, which the
        // skill tree's FishToShark node fetches by name.
        GameObject fish = Obj("Fish", Vector3.zero);
        SpriteChild(fish, "Fish", 5).gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "Fish" };
        Set(fish.AddComponent<Fish>(), "speedBoost", 0.5f);
        scene.Add("Prefab:Fish", Prefab(fish));
        scene.Add("Sprite:Shark", Art("Shark"));
        scene.Add("Animator:Shark", new RuntimeAnimatorController { name = "Shark" });

        // The hook draws at order 60, over the rope at 59.
        GameObject hook = Prefab(Obj("Hook", Vector3.zero));
        SpriteChild(hook, "Hook", 60);
        GameObject rope = Prefab(Obj("Rope", Vector3.zero));
        SpriteChild(rope, "Rope", 59);
        GameObject harpoonerObject = Obj("Harpooner", Vector3.zero);
        SpriteChild(harpoonerObject, "Harpooner", 0).gameObject.AddComponent<Animator>();
        Harpooner harpooner = harpoonerObject.AddComponent<Harpooner>();
        Set(harpooner, "_hookPrefab", hook);
        Set(harpooner, "_ropePrefab", rope);
        // Sea items 1 and 2, the tire and the car, are handed to the harpooner.
        Set(harpooner, "_seaItemTire", scene.Get<GameObject>("SeaItem:1"));
        Set(harpooner, "_seaItemCar", scene.Get<GameObject>("SeaItem:2"));
        Set(harpooner, "_hookStartSound", Sound(harpoonerObject, "HookStartSound"));
        Set(harpooner, "_hookReachedSound", Sound(harpoonerObject, "HookReachedSound"));
        // A row on the land's right, above the cars' road (y about -9): cars waiting at the bin (x -4) are out
        // of reach, leaving cars are hooked straight below.
        Set(harpooner, "_detectionRadius", 7f);
        Set(harpooner, "_fireDirection", Vector2.down);
        Set(harpooner, "_hookReach", 3f);
        // With both y bounds at -5.5, every harpooner stands on one line between x 6 and 12.
        // Firing down with reach 3 gets the hook to y -8.5.
        Set(harpooner, "_boundsXInspector", new Vector2(6f, 12f));
        Set(harpooner, "_boundsYInspector", new Vector2(-5.5f, -5.5f));
        scene.Add("Prefab:Harpooner", Prefab(harpoonerObject));

        GameObject wind = Prefab(Obj("Wind", Vector3.zero));
        SpriteChild(wind, "Wind", 30);
        GameObject fanObject = Obj("Fan", Vector3.zero);
        SpriteChild(fanObject, "Fan");
        Fan fan = fanObject.AddComponent<Fan>();
        Set(fan, "_windsPrefab", wind);
        // x 35..37 keeps fans just inside the sea's left edge at 34.
        Set(fan, "_boundsXInspector", new Vector2(35f, 37f));
        Set(fan, "_boundsYInspector", new Vector2(-6f, 4f));
        scene.Add("Prefab:Fan", Prefab(fanObject));

        // The laser, evolution effect and hit become prefabs and are handed down: the hit receives
        // the evolution prefab, and the angel receives the laser and the hit.
        GameObject laser = Obj("BBGumLaser", Vector3.zero);
        laser.AddComponent<SpriteRenderer>().sprite = Art("Laser");
        laser.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "Laser" };
        GameObject evo = Obj("BBGumEvolution", Vector3.zero);
        SpriteChild(evo, "GumEvolution", 30);
        evo.AddComponent<BBGumEvolution>();
        GameObject hitObject = Obj("BBGumHit", Vector3.zero);
        SpriteChild(hitObject, "LaserHit", 30).gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "LaserHit" };
        BBGumHit hit = hitObject.AddComponent<BBGumHit>();
        Set(hit, "bbGum", Art("BubbleGum"));
        Set(hit, "bbGumEvo", Prefab(evo));
        Set(hit, "gumSound", Sound(hitObject, "GumSound"));
        GameObject angelObject = Obj("BBGumAngel", Vector3.zero);
        SpriteChild(angelObject, "Angel", 300);
        BBGumAngel angel = angelObject.AddComponent<BBGumAngel>();
        Set(angel, "bbGumLaser", Prefab(laser));
        Set(angel, "bbGumHit", Prefab(hitObject));
        // scene.Add returns what it stores, so each evolved controller is registered and assigned
        // in one step.
        Set(angel, "evolvedLaserController", scene.Add("Animator:EvolvedLaser", new RuntimeAnimatorController { name = "EvolvedLaser" }));
        Set(angel, "evolvedHitController", scene.Add("Animator:EvolvedHit", new RuntimeAnimatorController { name = "EvolvedHit" }));
        // The beam's end sweeps the land's middle row, where thrown items land.
        Set(angel, "sweepMin", new Vector2(-16f, -0.5f));
        Set(angel, "sweepMax", new Vector2(8f, 3f));
        scene.Add("Prefab:Angel", Prefab(angelObject));

        GameObject thief = Obj("Thief", Vector3.zero);
        SpriteChild(thief, "Thief").gameObject.AddComponent<PixelArtShadow>().offset = new Vector3(0f, -0.5f, 0f);
        thief.AddComponent<Thief>();
        scene.Add("Prefab:Thief", Prefab(thief));

        // Registered as "Prefab:Monster", the name the skill tree's Raccoon node fetches; its
        // 0.6-radius trigger circle is named reach.
        GameObject monster = Obj("Raccoon", Vector3.zero);
        monster.AddComponent<SpriteRenderer>().sprite = Art("Raccoon");
        CircleCollider2D reach = monster.AddComponent<CircleCollider2D>();
        reach.radius = 0.6f;
        reach.isTrigger = true;
        Cleaner cleaner = monster.AddComponent<Cleaner>();
        Set(cleaner, "_animator", monster.AddComponent<Animator>());
        Set(cleaner, "speed", 3f);
        scene.Add("Prefab:Monster", Prefab(monster));
    }

    /// <summary>The water, rocks, boats drifting by, the background drifter (end game), and the dock by the
    /// throw zone, which hides at sea and in the skill tree but keeps its beacon.</summary>
    static void BuildSeaDressing(SceneContext scene)
    {
        GameObject seaDressing = Obj("Sea", Vector3.zero);
        // The water lies at z 2 and sorting order -100, behind and under the rest of the sea.
        SpriteRenderer water = Obj("Water", new Vector3(50f, 0f, 2f), seaDressing.transform).AddComponent<SpriteRenderer>();
        water.sprite = Art("Water");
        water.sortingOrder = -100;
        var rocks = new List<Sprite> { Art("Rock1"), Art("Rock2") };
        // Two rocks just outside the sea's rectangle, at (33, 8) and (66, -9), sharing one sprite
        // list.
        foreach (Vector3 position in new[] { new Vector3(33f, 8f, 0f), new Vector3(66f, -9f, 0f) })
        {
            GameObject rock = Obj("Rock", position, seaDressing.transform);
            SpriteRenderer sprite = rock.AddComponent<SpriteRenderer>();
            Set(rock.AddComponent<RandomSprite>(), "spriteRenderer", sprite);
            Set(rock.GetComponent<RandomSprite>(), "sprites", rocks);
            rock.AddComponent<RandomReverse>();
        }
        // Boats draw at order -50 and move with GoForward at speed 0.03; the spawner uses interval
        // 30 and rangeY 0.5.
        GameObject boat = Obj("Boat", Vector3.zero);
        SpriteChild(boat, "Boat", -50);
        Set(boat.AddComponent<GoForward>(), "speed", 0.03f);
        Spawner("BoatSpawner", new Vector3(28f, 9.5f, 0f), Prefab(boat), 30f, 0.5f, seaDressing.transform);

        // Given the Debris (5) and TrashBag (0) prefabs, so it must follow the item loop.
        BackgroundDrifter drifter = Obj("BackgroundDrifter", new Vector3(50f, 0f, 0f), seaDressing.transform).AddComponent<BackgroundDrifter>();
        Set(drifter, "objs", new List<GameObject> { scene.Get<GameObject>("SeaItem:5"), scene.Get<GameObject>("SeaItem:0") });
        scene.Add("BackgroundDrifter", drifter);

        // The dock sits at (15, -6), right at the top edge of the throw zone's trigger.
        GameObject dock = Obj("Dock", new Vector3(15f, -6f, 0f));
        SpriteChild(dock, "Dock", -5);
        SpriteChild(dock, "DockBeacon", 5, "Beacon").gameObject.AddComponent<SeaHideableIgnore>();
        Obj("Gull", new Vector3(0.5f, 1f, 0f), dock.transform).AddComponent<Animator>();
        dock.AddComponent<SeaHideable>();
    }
}
